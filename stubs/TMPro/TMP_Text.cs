// Stand-in for TextMesh Pro: TMP_Text, the base of the text components; keeps what it is told and draws nothing.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		[SerializeField] private string m_text = string.Empty;
		[SerializeField] private Color m_fontColor = new Color(1f, 1f, 1f, 1f);
		[SerializeField] private TMP_FontAsset m_fontAsset;
		[SerializeField] private float m_fontSize = 36f;
		[SerializeField] private FontStyles m_fontStyle = FontStyles.Normal;
		[SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
		[SerializeField] private TMP_SpriteAsset m_spriteAsset;
		[SerializeField] private bool m_enableWordWrapping = true;
		[SerializeField] private float m_lineSpacing;
		[SerializeField] private int m_maxVisibleCharacters = 99999;
		[SerializeField] private VertexGradient m_fontColorGradient = new VertexGradient(new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f));
		[SerializeField] private TextRenderFlags m_renderMode = TextRenderFlags.Render;

		public string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		/// <summary>The alpha of the colour.</summary>
		public float alpha
		{
			get { return m_fontColor.a; }
			set { m_fontColor.a = value; }
		}

		public TMP_FontAsset font
		{
			get { return m_fontAsset; }
			set { m_fontAsset = value; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		public FontStyles fontStyle
		{
			get { return m_fontStyle; }
			set { m_fontStyle = value; }
		}

		public TextAlignmentOptions alignment
		{
			get { return m_textAlignment; }
			set { m_textAlignment = value; }
		}

		/// <summary>The atlas the text's sprite tags are drawn from.</summary>
		public TMP_SpriteAsset spriteAsset
		{
			get { return m_spriteAsset; }
			set { m_spriteAsset = value; }
		}

		public bool enableWordWrapping
		{
			get { return m_enableWordWrapping; }
			set { m_enableWordWrapping = value; }
		}

		public float lineSpacing
		{
			get { return m_lineSpacing; }
			set { m_lineSpacing = value; }
		}

		public int maxVisibleCharacters
		{
			get { return m_maxVisibleCharacters; }
			set { m_maxVisibleCharacters = value; }
		}

		public VertexGradient colorGradient
		{
			get { return m_fontColorGradient; }
			set { m_fontColorGradient = value; }
		}

		public TextRenderFlags renderMode
		{
			get { return m_renderMode; }
			set { m_renderMode = value; }
		}

		/// <summary>Nothing is laid out, so the bounds are empty, centred on the object.</summary>
		public Bounds textBounds
		{
			get { return new Bounds(Vector3.zero, Vector3.zero); }
		}

		public void SetText(string sourceText)
		{
			text = sourceText;
		}

		public void SetText(string sourceText, bool syncTextInputBox)
		{
			text = sourceText;
		}

		/// <summary>No mesh is built: a no-op.</summary>
		public void ForceMeshUpdate()
		{
		}

		/// <summary>No mesh is built: a no-op.</summary>
		public void ComputeMarginSize()
		{
		}

		/// <summary>No mesh is built: a no-op.</summary>
		public void UpdateMeshPadding()
		{
		}

		/// <summary>No mesh is built: a no-op.</summary>
		public void UpdateVertexData()
		{
		}
	}
}
