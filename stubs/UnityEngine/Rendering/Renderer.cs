// Stand-in for the Unity engine: UnityEngine.Renderer and its kinds, which keep their materials and switches (nothing is drawn).
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_Materials = new Material[0];

		public bool enabled { get; set; } = true;

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
		}

		/// <summary>The first material, copied for this renderer on first use, as the engine does.</summary>
		public Material material
		{
			get { return m_Materials.Length > 0 ? Instance(0) : null; }
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}

		/// <summary>Every material, each copied for this renderer on first use.</summary>
		public Material[] materials
		{
			get
			{
				Material[] result = new Material[m_Materials.Length];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = Instance(i);
				}
				return result;
			}
			set { m_Materials = (Material[])value.Clone(); }
		}

		/// <summary>The material at the index, replaced by this renderer's own copy unless it is one already (a clone's renderer makes its own).</summary>
		private Material Instance(int index)
		{
			Material shared = m_Materials[index];
			if ((object)shared != null && !ReferenceEquals(shared.m_Owner, this))
			{
				m_Materials[index] = new Material(shared);
				m_Materials[index].m_Owner = this;
			}
			return m_Materials[index];
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		/// <summary>Copies the mesh into the given one (the pose is not animated).</summary>
		public void BakeMesh(Mesh mesh)
		{
			if (sharedMesh != null)
			{
				mesh.CopyFrom(sharedMesh);
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public class TrailRenderer : Renderer
	{
		public bool emitting { get; set; } = true;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}
}
