// Stand-in for the Unity engine: UnityEngine.Material, which keeps its properties by name and its keywords (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		private Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		private Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
		private List<string> m_Keywords = new List<string>();

		/// <summary>The renderer that made this material as its own copy.</summary>
		internal Renderer m_Owner;

		public Material(Shader shader)
		{
		}

		/// <summary>A copy of the source's properties and keywords.</summary>
		public Material(Material source)
		{
			name = source.name;
			renderQueue = source.renderQueue;
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
			m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
			m_Keywords = new List<string>(source.m_Keywords);
		}

		/// <summary>The order it is drawn in (Geometry unless set).</summary>
		public int renderQueue { get; set; } = 2000;

		/// <summary>The _Color property.</summary>
		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		/// <summary>True once the material holds a value under the name.</summary>
		public bool HasProperty(string name)
		{
			return m_Floats.ContainsKey(name) || m_Colors.ContainsKey(name) || m_Textures.ContainsKey(name)
				|| m_Offsets.ContainsKey(name) || m_Scales.ContainsKey(name);
		}

		public void SetFloat(string name, float value)
		{
			m_Floats[name] = value;
		}

		/// <summary>Kept as a float, as the engine does.</summary>
		public void SetInt(string name, int value)
		{
			SetFloat(name, value);
		}

		public void SetColor(string name, Color value)
		{
			m_Colors[name] = value;
		}

		public Color GetColor(string name)
		{
			Color value;
			return m_Colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
		}

		public void SetTexture(string name, Texture value)
		{
			m_Textures[name] = value;
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			m_Offsets[name] = value;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			m_Scales[name] = value;
		}

		public void EnableKeyword(string keyword)
		{
			if (!m_Keywords.Contains(keyword))
			{
				m_Keywords.Add(keyword);
			}
		}

		public void DisableKeyword(string keyword)
		{
			m_Keywords.Remove(keyword);
		}

		public bool IsKeywordEnabled(string keyword)
		{
			return m_Keywords.Contains(keyword);
		}
	}
}
