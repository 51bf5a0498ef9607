using UnityEngine;
using System.Collections;
using TMPro;

public class UIText : UIElement
{
	public TextMeshProUGUI TextMesh;

	/// <summary>
	/// Indexed by FontSizeType, whose values are not in size order.
	/// </summary>
	[SerializeField]
	private float[] FontSizeArray = new float[] { 36f, 24f, 48f, 64f, 96f, 30f, 42f };

	/// <summary>
	/// The colour RestoreColour returns to after SetGreyedOut.
	/// </summary>
	private TextColourType ColourTypeDefault { get; set; }

	private const string ROUTINE_TYPE_TEXT = "RoutineTypeText";
	/// <summary>
	/// One typing tick; the characters per tick and the delay are counted in these.
	/// </summary>
	private const float TypeTickDuration = 1f / 60f;
	private const int MaxVisibleCharactersAll = 99999;

	public override void Initiate(UISystem uiSystem)
	{
		base.Initiate(uiSystem);

		// Texts start in the current language's font; SetToLatinFont swaps it back for numbers.
		TextMesh.font = UISystem.XMLReader.FontCurrent;
	}

	protected override void SetVisibilty(bool com)
	{
		TextMesh.enabled = com;
	}

	protected override void UpdateAlpha()
	{
		TextMesh.alpha = Alpha;
	}

	/// <summary>
	/// The colours come from TextManager. With isDefault set, RestoreColour returns to this colour.
	/// </summary>
	public void SetColour(TextColourType textColourType, bool isDefault = false)
	{
		if(isDefault)
		{
			ColourTypeDefault = textColourType;
		}

		UISystem.TextManager.SetTextColour(textColourType, this);
	}

	/// <summary>
	/// Sets the left to right gradient directly, the same way TextManager does for the colour types.
	/// </summary>
	public void SetColour(Color leftColour, Color rightColour)
	{
		TextMesh.colorGradient = new VertexGradient(leftColour, leftColour, rightColour, rightColour);
	}

	public void SetGreyedOut()
	{
		SetColour(TextColourType.Grey);
	}

	public void RestoreColour()
	{
		SetColour(ColourTypeDefault);
	}

	public void SetFontSize(FontSizeType fontSizeType)
	{
		TextMesh.fontSize = FontSizeArray[(int)fontSizeType];
	}

	public void SetToLatinFont()
	{
		TextMesh.font = UISystem.XMLReader.GetBasicFont;
	}

	/// <summary>
	/// A single struct is used because the string StartCoroutine overload can pass only one
	/// argument.
	/// </summary>
	private struct TypeTextData
	{
		public bool UseScaledTime;
		public Function FinishFunction;
		public int CharactersPerTick;
		public int Delay;

		public TypeTextData(bool useScaledTime, Function finishFunction, int charactersPerTick, int delay)
		{
			UseScaledTime = useScaledTime;
			FinishFunction = finishFunction;
			CharactersPerTick = charactersPerTick;
			Delay = delay;
		}
	}

	/// <summary>
	/// Reveals the current text charactersPerTick characters at a time, one step every delay + 1
	/// ticks, then calls finishFunction. A new call restarts the typing from the first character.
	/// </summary>
	public void TypeText(bool useScaledTime, Function finishFunction = null, int charactersPerTick = 1, int delay = 0)
	{
		StopCoroutine(ROUTINE_TYPE_TEXT);
		TextMesh.maxVisibleCharacters = 0;
		StartCoroutine(ROUTINE_TYPE_TEXT, new TypeTextData(useScaledTime, finishFunction, charactersPerTick, delay));
	}

	/// <summary>
	/// Stops typing and shows the whole text; the finish function is not called.
	/// </summary>
	public void StopTyping()
	{
		StopCoroutine(ROUTINE_TYPE_TEXT);
		TextMesh.maxVisibleCharacters = MaxVisibleCharactersAll;
	}

	/// <summary>
	/// Scaled typing freezes while Stage.CanUpdate is false, like the scaled fades.
	/// </summary>
	private IEnumerator RoutineTypeText(TypeTextData typeTextData)
	{
		float timer = 0f;
		float stepDuration = TypeTickDuration * (typeTextData.Delay + 1);
		int characterTotal = TextMesh.text.Length;
		int visibleCharacters = 0;

		while (visibleCharacters < characterTotal)
		{
			yield return null;

			if(typeTextData.UseScaledTime == false)
			{
				timer += Time.unscaledDeltaTime;
			}
			else if(Stage.CanUpdate)
			{
				timer += Time.deltaTime;
			}

			visibleCharacters = Mathf.Min((int)(timer / stepDuration) * typeTextData.CharactersPerTick, characterTotal);
			TextMesh.maxVisibleCharacters = visibleCharacters;
		}

		TextMesh.maxVisibleCharacters = MaxVisibleCharactersAll;

		if(typeTextData.FinishFunction != null)
		{
			typeTextData.FinishFunction();
		}
	}
}
