/*
 * Shows the stage's on-screen text: dialogue boxes with speaker portraits, short pop-up messages,
 * blinking messages, a blinking "hit attack repeatedly" prompt and a sliding stage-name banner. It
 * also builds description strings that embed the active controller's button glyphs. Initiate must
 * run before anything else, because it fills the speaker-to-portrait map and creates the single
 * TextBox that CreateTextBox and CancelTextBox drive. ShowMessage and ShowFlashingMessage share
 * one MessageText slot and stop each other's coroutines by name, so at most one such message is on
 * screen. Those two methods and ShowHitAttackRepeatedly do nothing while Stage.HUDOn is false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class TextManager : MonoBehaviour
{
    /// <summary>
    /// Public and set from outside; supplies element creation, XMLReader text lookup and access to
    /// the Stage and its canvas.
    /// </summary>
    public UISystem UISystem;

    /// <summary>
    /// Prefab instantiated once in Initiate to make the shared TextBox.
    /// </summary>
    [SerializeField]
    private GameObject TextBoxObj;

    [SerializeField]
    private Sprite TherionIcon;
    [SerializeField]
    private Sprite HekateIcon;
    [SerializeField]
    private Sprite JellyQueenIcon;
    [SerializeField]
    private Sprite AnvinIcon;
    [SerializeField]
    private Sprite TycridIcon;
    [SerializeField]
    private Sprite VykhamIcon;
    [SerializeField]
    private Sprite XylaIcon;
    [SerializeField]
    private Sprite AngelIcon;
    [SerializeField]
    private Sprite CarnackIcon;
    [SerializeField]
    private Sprite HerrickIcon;
    [SerializeField]
    private Sprite GarrexIcon;
    [SerializeField]
    private Sprite ZharnIcon;
    [SerializeField]
    private Sprite VrollIcon;
    [SerializeField]
    private Sprite EmptyIcon;

    /// <summary>
    /// Each array needs at least two entries. SetTextColour uses element 0 for the top edge of the
    /// text and element 1 for the bottom edge.
    /// </summary>
    [SerializeField]
    private Color[] TextColourRed;
    [SerializeField]
    private Color[] TextColourWhite;
    [SerializeField]
    private Color[] TextColourOrange;
    [SerializeField]
    private Color[] TextColourGreen;
    [SerializeField]
    private Color[] TextColourGrey;

    [SerializeField]
    public Sprite[] DifficultySpriteArray;

    /// <summary>
    /// The one dialogue box, reused by every CreateTextBox call.
    /// </summary>
    private TextBox TextBox { get; set; }
    /// <summary>
    /// The current message from ShowMessage or ShowFlashingMessage, or null when none is shown.
    /// Each new message fades out whatever is here before replacing it.
    /// </summary>
    private UIText MessageText { get; set; }

    /// <summary>
    /// These must match the coroutine method names exactly. They are started through the string
    /// overload so that StopCoroutine(string) can stop them.
    /// </summary>
    private const string ROUTINE_DISPLAY_MESSAGE = "RoutineDisplayMessage";
    private const string ROUTINE_FLASHING_MESSAGE = "RoutineFlashingMessage";

    private Dictionary<SpeakerType, Sprite> SpeakerSpriteDictionary { get; set; }
    /// <summary>
    /// Stops a second prompt from starting, and is the loop condition of
    /// RoutineHitAttackRepeatedly, so clearing it ends that routine.
    /// </summary>
    private bool HitAttackRepeatedlyIsActive { get; set; }

    /// <summary>
    /// Loop condition of RoutineFlashingMessage; either StopFlashingMessage or the routine itself
    /// clears it.
    /// </summary>
    private bool MessageActive { get; set; }

    /// <summary>
    /// A speaker missing from this map makes the dictionary lookup in CreateTextBox throw, so every
    /// speaker used in TextBoxData needs an entry here.
    /// </summary>
    public void Initiate(Stage stage)
    {
        this.SpeakerSpriteDictionary = new Dictionary<SpeakerType, Sprite>();
        this.SpeakerSpriteDictionary[SpeakerType.Hekate] = this.HekateIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Therion] = this.TherionIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Anvin] = this.AnvinIcon;
        this.SpeakerSpriteDictionary[SpeakerType.JellyQueen] = this.JellyQueenIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Tycrid] = this.TycridIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Carnack] = this.CarnackIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Vykham] = this.VykhamIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Xyla] = this.XylaIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Garrex] = this.GarrexIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Zharn] = this.ZharnIcon;
        // ResistanceFighter and None have no portrait of their own and are shown with EmptyIcon.
        this.SpeakerSpriteDictionary[SpeakerType.ResistanceFighter] = this.EmptyIcon;
        this.SpeakerSpriteDictionary[SpeakerType.None] = this.EmptyIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Vroll] = this.VrollIcon;
        this.SpeakerSpriteDictionary[SpeakerType.AngelOfDestruction] = this.AngelIcon;
        this.SpeakerSpriteDictionary[SpeakerType.Herrick] = this.HerrickIcon;
        // VrollComs shares Vroll's portrait; CreateTextBox tells the two apart only by turning
        // faceLeft on.
        this.SpeakerSpriteDictionary[SpeakerType.VrollComs] = this.VrollIcon;

        // The box is anchored at the canvas centre (0.5, 0.5) with zero offset. CreateTextBox
        // later passes a position offset to place it.
        this.TextBox = this.UISystem.CreateUIElement(this.TextBoxObj, stage.StageCanvas.transform, Vector2.zero, new Vector2(0.5f, 0.5f)).GetComponent<TextBox>();
    }

    /// <summary>
    /// Red is the starting value, so TextColourType.Red and any type without a case here both get
    /// the red pair.
    /// </summary>
    public void SetTextColour(TextColourType textColourType, UIText uiText)
    {
        Color topLeftColour = this.TextColourRed[0];
        Color topRightColour = this.TextColourRed[1];

        switch (textColourType)
        {
            case TextColourType.White:
                topLeftColour = this.TextColourWhite[0];
                topRightColour = this.TextColourWhite[1];
                break;
            case TextColourType.Orange:
                topLeftColour = this.TextColourOrange[0];
                topRightColour = this.TextColourOrange[1];
                break;
            case TextColourType.Green:
                topLeftColour = this.TextColourGreen[0];
                topRightColour = this.TextColourGreen[1];
                break;
            case TextColourType.Grey:
                topLeftColour = this.TextColourGrey[0];
                topRightColour = this.TextColourGrey[1];
                break;
        }

        // VertexGradient takes top-left, top-right, bottom-left, bottom-right. Passing element 0
        // twice and then element 1 twice gives a vertical gradient: element 0 across the top,
        // element 1 across the bottom.
        VertexGradient vertexGradient = new VertexGradient(topLeftColour, topLeftColour, topRightColour, topRightColour);
        uiText.TextMesh.colorGradient = vertexGradient;
    }

    /// <summary>
    /// Five speakers get speakerOnLeft = false; every other speaker gets true. The finish callback
    /// goes straight to the TextBox.
    /// </summary>
    public void CreateTextBox(TextBoxData textBoxData, Function finishFunction)
    {
        bool speakerOnLeft = true;
        bool faceLeft = false;

        if ((textBoxData.Speaker == SpeakerType.Therion)
            || (textBoxData.Speaker == SpeakerType.None)
            || (textBoxData.Speaker == SpeakerType.Xyla)
            || (textBoxData.Speaker == SpeakerType.ResistanceFighter)
            || (textBoxData.Speaker == SpeakerType.AngelOfDestruction))
        {
            speakerOnLeft = false;
        }

        if (textBoxData.Speaker == SpeakerType.VrollComs)
        {
            faceLeft = true;
        }

        this.TextBox.TextBoxGo(this.SpeakerSpriteDictionary[textBoxData.Speaker], speakerOnLeft, textBoxData.TextCode, textBoxData.UsesTextCode, textBoxData.SpriteAsset, this.GetPostionOffset(textBoxData.TextAnchor), textBoxData.Time, textBoxData.IsSkippable, textBoxData.AllCaps, faceLeft, finishFunction);
    }

    /// <summary>
    /// Returns an offset from the canvas centre for one of nine anchors. For example, UpperLeft
    /// with the HUD on gives (-155, 190). With the HUD off, the top and bottom rows move to ±2000
    /// while the middle row stays put. An anchor not handled by the switch returns zero.
    /// </summary>
    private Vector2 GetPostionOffset(TextAnchor textAnchor)
    {
        float horizontalOffset = 155f;
        float verticalOffsetTop = 190f;
        float verticalOffsetBottom = -240f;
        if (Stage.HUDOn == false)
        {
            verticalOffsetTop = 2000f;
            verticalOffsetBottom = -2000f;
        }

        switch (textAnchor)
        {
            case TextAnchor.LowerCenter:
                return new Vector2(0f, verticalOffsetBottom);
            case TextAnchor.LowerLeft:
                return new Vector2(-horizontalOffset, verticalOffsetBottom);
            case TextAnchor.LowerRight:
                return new Vector2(horizontalOffset, verticalOffsetBottom);
            case TextAnchor.MiddleCenter:
                return Vector2.zero;
            case TextAnchor.MiddleLeft:
                return new Vector2(-horizontalOffset, 0f);
            case TextAnchor.MiddleRight:
                return new Vector2(horizontalOffset, 0f);
            case TextAnchor.UpperCenter:
                return new Vector2(0f, verticalOffsetTop);
            case TextAnchor.UpperLeft:
                return new Vector2(-horizontalOffset, verticalOffsetTop);
            case TextAnchor.UpperRight:
                return new Vector2(horizontalOffset, verticalOffsetTop);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Delegates straight to the box; the box itself decides whether to call the finish function.
    /// </summary>
    public void CancelTextBox()
    {
        this.TextBox.ForceClose();
    }

    /// <summary>
    /// Shows a large orange message that pops in, stays for 2.5 s and then fades. A message already
    /// shown, even a flashing one, is faded over 0.15 s and destroyed first. Stopping the flashing
    /// routine here means its own Destroy never runs.
    /// </summary>
    public void ShowMessage(string str, bool useTextCode = true, TextAnchor textAnchor = TextAnchor.UpperCenter)
    {
        if(Stage.HUDOn)
        {
            if(this.MessageText != null)
            {
                // Arguments are duration, destroy on fade-out, and scaled time.
                this.MessageText.FadeOut(0.15f, true, true);
                this.MessageText = null;
            }

            StopCoroutine(ROUTINE_DISPLAY_MESSAGE);
            StopCoroutine(ROUTINE_FLASHING_MESSAGE);
            string messageStr = str;
            if(useTextCode)
            {
                messageStr = this.UISystem.XMLReader.GetText(str);
            }

            this.MessageText = this.UISystem.CreateText("", this.UISystem.Stage.StageCanvas.transform, this.GetPostionOffset(textAnchor), new Vector2(0.5f, 0.5f), TextColourType.Orange);
            this.MessageText.SetFontSize(FontSizeType.Large);
            this.MessageText.TextMesh.text = messageStr;
            this.MessageText.TextMesh.fontStyle = FontStyles.SmallCaps;

            // Scales from (5, 3.5) down to normal size over 0.15 s, so the text squashes in from
            // wide.
            this.MessageText.Grow(new Vector2(5f, 3.5f), new Vector2(1f, 1f), 0.15f, EaseType.Linear);

            // Started with the string overload so the next ShowMessage or ShowFlashingMessage can
            // stop it by name.
            StartCoroutine(ROUTINE_DISPLAY_MESSAGE);
        }
    }

    /// <summary>
    /// WaitForSeconds counts scaled time. After it, the message fades over 0.3 s, is destroyed, and
    /// the slot is cleared.
    /// </summary>
    private IEnumerator RoutineDisplayMessage()
    {
        yield return new WaitForSeconds(2.5f);

        if (this.MessageText != null)
        {
            this.MessageText.FadeOut(0.3f, true, true);
            this.MessageText = null;
        }
    }

    /// <summary>
    /// Blinks the message until StopFlashingMessage is called or, when duration is above zero,
    /// until duration seconds of updating time have passed. A duration of 0 means it blinks until
    /// stopped. spriteAsset lets button glyphs in the text render.
    /// </summary>
    public void ShowFlashingMessage(string str, bool useTextCode, TextAnchor textAnchor, TMP_SpriteAsset spriteAsset, float duration = 0f)
    {
        if(Stage.HUDOn)
        {
            if (this.MessageText != null)
            {
                this.MessageText.FadeOut(0.15f, true, true);
                this.MessageText = null;
            }

            // Set before the routine starts, because the routine loops only while this stays true.
            this.MessageActive = true;
            StopCoroutine(ROUTINE_DISPLAY_MESSAGE);
            StopCoroutine(ROUTINE_FLASHING_MESSAGE);
            string messageStr = str;
            if (useTextCode)
            {
                messageStr = this.UISystem.XMLReader.GetText(str);
            }

            this.MessageText = this.UISystem.CreateText("", this.UISystem.Stage.StageCanvas.transform, this.GetPostionOffset(textAnchor), new Vector2(0.5f, 0.5f), TextColourType.Orange);

            FontSizeType fontSizeType = FontSizeType.Large;
            // These two languages get a smaller size than Large.
            if((this.UISystem.Stage.CurrentGameData.LanguageCurrent == LanguageType.Polish) || (this.UISystem.Stage.CurrentGameData.LanguageCurrent == LanguageType.Russian))
            {
                fontSizeType = FontSizeType.BetweenNormalAndLarge;
            }
            this.MessageText.SetFontSize(fontSizeType);
            this.MessageText.TextMesh.spriteAsset = spriteAsset;
            this.MessageText.TextMesh.text = messageStr;
            this.MessageText.TextMesh.fontStyle = FontStyles.SmallCaps;

            // The string overload passes duration as the routine's single argument.
            StartCoroutine(ROUTINE_FLASHING_MESSAGE, duration);
        }
    }

    /// <summary>
    /// Only clears the flag. The routine sees it on its next frame and destroys the text.
    /// </summary>
    public void StopFlashingMessage()
    {
        if (this.MessageActive)
        {
            this.MessageActive = false;
        }
    }

    /// <summary>
    /// Cycles 0.3 s visible and 0.125 s hidden, with all timers paused while Stage.CanUpdate is
    /// false. Once the duration has passed, it stops only on a hidden-phase frame. For example,
    /// with duration 1.0 the time runs out during the visible spell from 0.85 to 1.15; the text
    /// hides at 1.15 and the next frame ends the loop.
    /// </summary>
    private IEnumerator RoutineFlashingMessage(float duration)
    {
        bool isVisible = true;
        float flashTimer = 0f;

        float overallTimer = 0f;
        bool timeOver = false;

        while(this.MessageActive)
        {
            if(Stage.CanUpdate)
            {
                if(duration > 0f)
                {

                    if (timeOver == false)
                    {
                        overallTimer += Time.deltaTime;

                        if (overallTimer >= duration)
                        {
                            timeOver = true;
                        }
                    }
                }
                

                flashTimer += Time.deltaTime;
                if (isVisible)
                {
                    if (flashTimer >= 0.3f)
                    {
                        flashTimer = 0f;
                        this.MessageText.IsVisible = false;
                        isVisible = false;
                    }
                }
                else
                {
                    if (flashTimer >= 0.125f)
                    {
                        flashTimer = 0f;
                        this.MessageText.IsVisible = true;
                        isVisible = true;
                    }
                    else
                    {
                        if (timeOver == true)
                        {
                            this.MessageActive = false;
                        }
                    }
                }
            }

            yield return null;
        }

        // Removed at once with no fade, leaving the text hidden if the duration ran out.
        Destroy(this.MessageText.gameObject);
        this.MessageText = null;
    }

    /// <summary>
    /// This builds a line of the form "hold label: button - description". The button text and
    /// spriteAsset come from the active controller's Boost input.
    /// </summary>
    public string GetBoostToBreakThroughStr(out TMP_SpriteAsset spriteAsset)
    {
        XMLReader xmlReader = this.UISystem.XMLReader;

        spriteAsset = null;
        string boostString = this.UISystem.Stage.InputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Boost, out spriteAsset);

        return xmlReader.GetText("INPUT_HOLD") + ": " + boostString + " - " + xmlReader.GetText("TUT_BoostBreakThrough");
    }

    /// <summary>
    /// Starts the prompt only when none is running and the HUD is on.
    /// </summary>
    public void ShowHitAttackRepeatedly()
    {
        if(this.HitAttackRepeatedlyIsActive == false)
        {
            if (Stage.HUDOn)
            {
                StartCoroutine(RoutineHitAttackRepeatedly());
            }
        }
    }

    private IEnumerator RoutineHitAttackRepeatedly()
    {
        // StartCoroutine runs this synchronously up to the first yield, so the flag is already set
        // when ShowHitAttackRepeatedly returns.
        this.HitAttackRepeatedlyIsActive = true;
        
        TMP_SpriteAsset spriteAsset = null;
        // The Melee input's sprite asset is needed to render controller button glyphs embedded
        // in the string.
        string represseStr = this.UISystem.XMLReader.GetText("SWD_LK_SPAM_0") + " " + this.UISystem.Stage.InputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Melee, out spriteAsset) + " " + this.UISystem.XMLReader.GetText("SWD_LK_SPAM_1");

        // Placed 120 units below the canvas centre.
        UIText hitAttackText = this.UISystem.CreateText(null, this.UISystem.Stage.StageCanvas.transform, new Vector2(0f, -120f), new Vector2(0.5f, 0.5f), TextColourType.White);
        hitAttackText.SetFontSize(FontSizeType.Huge);
        hitAttackText.TextMesh.fontStyle = FontStyles.SmallCaps;
        hitAttackText.TextMesh.spriteAsset = spriteAsset;
        hitAttackText.TextMesh.text = represseStr;
        float growTime = 0.2f;
        // Shake takes the current position as its centre; the Grow below changes scale, not
        // position.
        hitAttackText.Shake(new ShakeInstruction(25f, 0.22f));

        hitAttackText.Grow(new Vector2(3f, 1.5f), new Vector2(1f, 1f), growTime, EaseType.Linear);

        // States: 0 waits for the grow to finish, 1 is visible for 0.3 s, and 2 is hidden for 0.1
        // s. After state 0, the routine alternates between 1 and 2 until it is cancelled.
        int state = 0;
        float timer = 0f;
        while (this.HitAttackRepeatedlyIsActive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= growTime)
                        {
                            // Setting 10 makes state 1's 0.3 s test pass on the next update frame,
                            // so the text hides right after growing.
                            timer = 10f;
                            state++;
                        }
                        break;
                    case 1:
                        if (timer >= 0.3f)
                        {
                            hitAttackText.IsVisible = false;
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 2:
                        if (timer >= 0.1f)
                        {
                            hitAttackText.IsVisible = true;
                            timer = 0f;
                            state--;
                        }
                        break;
                }
            }
            yield return null;
        }

        // Reached only after CancelHitAttackRepeatedly clears the flag.
        Destroy(hitAttackText.gameObject);
    }

    public void CancelHitAttackRepeatedly()
    {
        if(this.HitAttackRepeatedlyIsActive == true)
        {
            this.HitAttackRepeatedlyIsActive = false;
        }
    }

    /// <summary>
    /// Not gated on Stage.HUDOn, unlike the message methods.
    /// </summary>
    public void ShowStageName(StageType stageType)
    {
        StartCoroutine(RoutineShowStageName(stageType));
    }

    /// <summary>
    /// Slides the name from x = -400 to x = -100 at y = 220 over 6 s while fading in over 1 s.
    /// After 3 s of updating time, it fades out over 2 s and is destroyed. With no pauses, the text
    /// is gone at about 5 s, before the slide reaches endPos.
    /// </summary>
    private IEnumerator RoutineShowStageName(StageType stageType)
    {
        float positionOffset = 220f;
        Vector2 startPos = new Vector2(-400f, positionOffset);
        Vector2 endPos = new Vector2(-100f, positionOffset);

        UIText stageNameText = this.UISystem.CreateText(Constants.Scenes.GetTextCodeForStage(stageType), this.UISystem.Stage.StageCanvas.transform, startPos, new Vector2(0.5f, 0.5f), TextColourType.White);
        stageNameText.TextMesh.fontStyle = FontStyles.SmallCaps;
        stageNameText.TextMesh.alignment = TextAlignmentOptions.MidlineLeft;
        float duration = 3f;
        stageNameText.SetFontSize(FontSizeType.Huge);
        stageNameText.FadeIn(1f, true);
        // Arguments are start, end, duration, ease, and scaled time (true).
        stageNameText.MovePosition(startPos, endPos, 6f, EaseType.Linear, true);

        float timer = 0f;
        while(timer < duration)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
            }

            yield return null;
        }
        stageNameText.FadeOut(2f, true, true);
    }

    /// <summary>
    /// Adds the prefix "hold label: Auxiliary button - " only for auxiliary weapons of three types.
    /// In C#, concatenating null with a string yields the string, so += on the null descriptionStr
    /// is valid. spriteAsset stays null unless the prefix is built.
    /// </summary>
    public string GetWeaponDescriptionStr(WeaponData weaponData, out TMP_SpriteAsset spriteAsset)
    {
        spriteAsset = null;

        XMLReader xmlReader = this.UISystem.XMLReader;
        PlayerInputManager inputManager = this.UISystem.Stage.InputManager;

        string descriptionStr = null;
        if(weaponData.BaseWeaponType == BaseWeaponType.Auxiliary)
        {
            AuxiliaryType auxiliaryType = weaponData.AuxiliaryType;
            if((auxiliaryType == AuxiliaryType.HomingSwords) || (auxiliaryType == AuxiliaryType.Electroburst) || (auxiliaryType == AuxiliaryType.WrathOfKykris))
            {
                descriptionStr += xmlReader.GetText("INPUT_HOLD") + ": " + inputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Auxiliary, out spriteAsset) + " - ";
            }
        }
        descriptionStr += xmlReader.GetText(weaponData.DescriptionCode);

        return descriptionStr;
    }

    /// <summary>
    /// Follows the same pattern as GetWeaponDescriptionStr, but uses the Melee input instead of
    /// Auxiliary.
    /// </summary>
    public string GetModuleDescriptionStr(ModuleData moduleData, out TMP_SpriteAsset spriteAsset)
    {
        spriteAsset = null;
        XMLReader xmlReader = this.UISystem.XMLReader;
        PlayerInputManager inputManager = this.UISystem.Stage.InputManager;

        string descriptionStr = null;
        // Only Reaper gets the hold prefix with the Melee input. For other modules, spriteAsset
        // stays null.
        if(moduleData.ModuleType == ModuleType.Reaper)
        {
            descriptionStr += xmlReader.GetText("INPUT_HOLD") + ": " + inputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Melee, out spriteAsset) + " - ";
        }
        descriptionStr += xmlReader.GetText(moduleData.DescriptionCode);

        return descriptionStr;
    }
}
