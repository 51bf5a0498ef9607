// Stand-in for the Unity engine: UnityEngine.Mesh, which keeps its vertex data and works out its bounds and normals.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector2[] m_Uv = new Vector2[0];
		private readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

		/// <summary>Takes a copy of the source's vertex data (a baked mesh).</summary>
		internal void CopyFrom(Mesh source)
		{
			m_Vertices = (Vector3[])source.m_Vertices.Clone();
			m_Normals = (Vector3[])source.m_Normals.Clone();
			m_Uv = (Vector2[])source.m_Uv.Clone();
			m_SubMeshes.Clear();
			foreach (int[] triangles in source.m_SubMeshes)
			{
				m_SubMeshes.Add((int[])triangles.Clone());
			}
			bounds = source.bounds;
		}

		public Bounds bounds { get; set; }

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = (Vector3[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_Uv.Clone(); }
			set { m_Uv = (Vector2[])value.Clone(); }
		}

		/// <summary>The triangles of every sub-mesh, one after the other; setting them leaves one sub-mesh.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] sub in m_SubMeshes)
				{
					all.AddRange(sub);
				}
				return all.ToArray();
			}
			set
			{
				m_SubMeshes.Clear();
				m_SubMeshes.Add((int[])value.Clone());
			}
		}

		public int subMeshCount
		{
			get { return m_SubMeshes.Count; }
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])m_SubMeshes[submesh].Clone();
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			m_SubMeshes[submesh] = (int[])triangles.Clone();
		}

		/// <summary>The box round every vertex.</summary>
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_Vertices[0];
			Vector3 max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>Each vertex normal is the normalised sum of the faces it belongs to, weighted by their area.</summary>
		public void RecalculateNormals()
		{
			Vector3[] normals = new Vector3[m_Vertices.Length];
			foreach (int[] sub in m_SubMeshes)
			{
				for (int i = 0; i + 2 < sub.Length; i += 3)
				{
					Vector3 a = m_Vertices[sub[i]];
					Vector3 face = Vector3.Cross(m_Vertices[sub[i + 1]] - a, m_Vertices[sub[i + 2]] - a);
					normals[sub[i]] += face;
					normals[sub[i + 1]] += face;
					normals[sub[i + 2]] += face;
				}
			}
			for (int i = 0; i < normals.Length; i++)
			{
				normals[i] = normals[i].normalized;
			}
			m_Normals = normals;
		}
	}
}
