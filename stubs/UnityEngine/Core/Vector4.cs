// Stand-in for the Unity engine: UnityEngine.Vector4, a 4D vector.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public float magnitude
		{
			get { return (float)Math.Sqrt(x * x + y * y + z * z + w * w); }
		}

		public Vector4 normalized
		{
			get
			{
				float m = magnitude;
				return m > 1E-05f ? new Vector4(x / m, y / m, z / m, w / m) : new Vector4(0f, 0f, 0f, 0f);
			}
		}
	}
}
