/*
 * A menu option drawn as a bordered panel with a scrolling background and two icons, each swapping
 * to a highlighted sprite while the option is highlighted. Highlighting starts a coroutine that
 * cycles the upper icon through its frames every quarter second of real time, and reports the
 * attached module data to an optional callback. ConvertToArrowOption turns the option into a value
 * picker, moving the label up and adding an arrow text line below it with left and right arrows.
 * SetSize keeps the border and scrolling background matched to the option's size.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PanelOption : MenuOption
{
    [SerializeField] private RectTransform BorderRect;
    [SerializeField] private RectTransform BackgroundFill;

    [SerializeField] private Image BorderRenderer;
    [SerializeField] private Image UpperIconRenderer;
    [SerializeField] private Image LowerIconRenderer;

    [SerializeField] private Sprite UpperIconSprite;
    [SerializeField] private Sprite[] UpperIconHLSpriteArray;

    [SerializeField] private Sprite LowerIconSprite;
    [SerializeField] private Sprite LowerIconHLSprite;

    [SerializeField] private Sprite BorderSprite;
    [SerializeField] private Sprite BorderHLSprite;

    [SerializeField] private PanelBackgroundScroll BackgroundScroll;

    public SoundData[] SpecialSoundArray;

    public ModuleDataFunction ModuleHighlightedFunction { get; set; }
    public ModuleData ModuleData { get; set; }

    private const float BackgroundFillSizeOffset = -2.0f;

    /// <summary>
    /// The coroutine is started and stopped by this name, so it must match the iterator method's
    /// name exactly.
    /// </summary>
    private const string ROUTINE_ANIMATE_UPPER_ICON = "RoutineAnimateUpperIcon";

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        BackgroundScroll.Initiate();
        BackgroundScroll.Activate(true);
    }

    protected override void SetVisibilty(bool com)
    {
        Text.IsVisible = com;
        BorderRenderer.enabled = com;
        LowerIconRenderer.enabled = com;
        UpperIconRenderer.enabled = com;
        BackgroundScroll.SetVisibility(com);

        SetAdditionalElementVisibility(com);
    }

    public override void Highlight(bool com)
    {
        IsHighlighted = com;

        if (com)
        {
            StartCoroutine(ROUTINE_ANIMATE_UPPER_ICON);
            LowerIconRenderer.sprite = LowerIconHLSprite;
            BorderRenderer.sprite = BorderHLSprite;
            BackgroundScroll.Highlight(true,Text);

            if (ModuleHighlightedFunction != null)
            {
                ModuleHighlightedFunction(ModuleData);
            }
        }
        else
        {
            StopCoroutine(ROUTINE_ANIMATE_UPPER_ICON);
            // Stopping the coroutine leaves whichever frame it last showed, so the resting sprite
            // is restored here.
            UpperIconRenderer.sprite = UpperIconSprite;
            LowerIconRenderer.sprite = LowerIconSprite;
            BorderRenderer.sprite = BorderSprite;
            BackgroundScroll.Highlight(false,Text);
        }
    }

    private IEnumerator RoutineAnimateUpperIcon()
    {
        int frame = 0;
        // Shows the first frame at once; this needs the frame array to hold at least one sprite.
        UpperIconRenderer.sprite = UpperIconHLSpriteArray[0];

        // The loop also ends on its own once IsHighlighted is false, checked after each wait.
        while (IsHighlighted)
        {
            yield return new WaitForSecondsRealtime(0.25f);

            frame++;
            // Wraps the frame index, e.g. with 4 frames it runs 0, 1, 2, 3, 0.
            if (frame == UpperIconHLSpriteArray.Length) frame = 0;

            UpperIconRenderer.sprite = UpperIconHLSpriteArray[frame];
        }
    }

    public override void ConvertToArrowOption(float arrowSpacing, bool shiftBelowOption, bool canBePushed = false, FunctionInt arrowOptionSelectedFunction = null, bool arrowsCanWrapAround = true, float arrowOffsetX = 0.0f)
    {
        IsArrowOption = true;
        ArrowsCanWrapAround = arrowsCanWrapAround;
        // Sideways input on this option is routed to ShiftOptionAlong.
        SidewaysFunction = ShiftOptionAlong;
        InnerOptionList = new System.Collections.Generic.List<InnerOptionData>();

        CanBePressed = canBePushed;
        ArrowOptionSelectedFunction = arrowOptionSelectedFunction;

        Text.TextMesh.alignment = TMPro.TextAlignmentOptions.Midline;

        // The label moves 20 up and the arrow text sits 20 below the centre, so the two lines sit
        // either side of the middle.
        Text.SetPosition(new Vector2(0.0f, 20.0f));

        Vector2 pivot = new Vector2(0.5f, 0.5f);
        float posY = -20.0f;
        ArrowText = UISystem.CreateText("", transform, new Vector2(0.0f, posY), pivot, TextColourType.White);

        ArrowText.TextMesh.alignment = TMPro.TextAlignmentOptions.Midline;

        // Index 0 gives the left arrow at minus arrowSpacing and index 1 the right arrow at plus
        // arrowSpacing; both are children of the arrow text, so they move with it.
        int[] arrowDirArray = new[] { -1, 1 };
        for (int i = 0; i < 2; i++)
        {
            OptionArrow optionArrow = UISystem.CreateUIElement(UISystem.OptionArrowObj, ArrowText.transform, new Vector2((float)arrowDirArray[i] * arrowSpacing, 0.0f), pivot).GetComponent<OptionArrow>();
            if (i == 0) ArrowLeft = optionArrow;
            else        ArrowRight = optionArrow;

            optionArrow.SetArrowDir(arrowDirArray[i]);
        }
    }

    public override void SetSize(Vector2 size)
    {
        base.SetSize(size);

        BackgroundScroll.SetSize(size);
        BorderRect.sizeDelta = size;
    }
}
