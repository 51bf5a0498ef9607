// Stand-in for the Unity engine: UnityEngine.Vector2Int, a 2D vector of ints.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2Int
	{
		public int x;
		public int y;

		public Vector2Int(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2Int zero
		{
			get { return new Vector2Int(0, 0); }
		}

		public static bool operator ==(Vector2Int a, Vector2Int b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Vector2Int a, Vector2Int b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Vector2Int v && this == v;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(x, y);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}
}
