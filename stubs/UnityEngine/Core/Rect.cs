// Stand-in for the Unity engine: UnityEngine.Rect, a 2D rectangle from its corner and size.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		private float m_X;
		private float m_Y;
		private float m_Width;
		private float m_Height;

		public Rect(float x, float y, float width, float height)
		{
			m_X = x;
			m_Y = y;
			m_Width = width;
			m_Height = height;
		}

		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
		{
		}

		public float x
		{
			get { return m_X; }
			set { m_X = value; }
		}

		public float y
		{
			get { return m_Y; }
			set { m_Y = value; }
		}

		public float width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public float height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		/// <summary>The left edge; setting it keeps the right edge where it is.</summary>
		public float xMin
		{
			get { return m_X; }
			set
			{
				float max = xMax;
				m_X = value;
				m_Width = max - value;
			}
		}

		/// <summary>The bottom edge; setting it keeps the top edge where it is.</summary>
		public float yMin
		{
			get { return m_Y; }
			set
			{
				float max = yMax;
				m_Y = value;
				m_Height = max - value;
			}
		}

		public float xMax
		{
			get { return m_X + m_Width; }
			set { m_Width = value - m_X; }
		}

		public float yMax
		{
			get { return m_Y + m_Height; }
			set { m_Height = value - m_Y; }
		}

		/// <summary>The point is inside: min edges included, max edges excluded.</summary>
		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		/// <summary>The two rectangles share some area.</summary>
		public bool Overlaps(Rect other)
		{
			return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
		}
	}
}
