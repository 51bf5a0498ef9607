// Stand-in for the Unity engine: UnityEngine.Matrix4x4, a 4x4 transform matrix (row m[row,column]).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		private float[] m_Values;

		private float this[int row, int column]
		{
			// A matrix with no array reads as the identity, so new Matrix4x4() is the identity
			// here, while Unity's default matrix is all zeros.
			get { return m_Values == null ? (row == column ? 1f : 0f) : m_Values[row * 4 + column]; }
			set
			{
				if (m_Values == null)
				{
					m_Values = new float[16];
					m_Values[0] = m_Values[5] = m_Values[10] = m_Values[15] = 1f;
				}
				m_Values[row * 4 + column] = value;
			}
		}

		/// <summary>Translation, then rotation, then scale, as one matrix.</summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Matrix4x4 m = new Matrix4x4();
			Vector3 right = q * Vector3.right * s.x;
			Vector3 up = q * Vector3.up * s.y;
			Vector3 forward = q * Vector3.forward * s.z;
			for (int row = 0; row < 3; row++)
			{
				m[row, 0] = right[row];
				m[row, 1] = up[row];
				m[row, 2] = forward[row];
				m[row, 3] = pos[row];
			}
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 m = new Matrix4x4();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++)
					{
						sum += a[row, k] * b[k, column];
					}
					m[row, column] = sum;
				}
			}
			return m;
		}
	}
}
