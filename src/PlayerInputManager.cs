/*
 * Wraps the first Rewired player. It exposes per-action button and axis queries, picks the
 * controller the player last used, and turns an action's binding into prompt text. Initiate must
 * run first to fetch the Rewired player, fill the glyph atlas table and hook controller
 * connection. NewStage must supply a stage before any text method, since localisation goes through
 * its XMLReader. Gamepad bindings become a TextMeshPro sprite tag from the atlas matching the pad
 * family, and keyboard and mouse names become localised strings. Anything unrecognised falls back
 * to the raw element name, usually wrapped in a colour tag.
 */
using System.Collections.Generic;
using TMPro;
using Rewired;

public class PlayerInputManager : UnityEngine.MonoBehaviour
{
    //==========PUBLIC==========

    //PROPERTIES//

    public enum ActiveControllerType
    {
        Any, 
        Gamepad,
        Keyboard
    }

    /// <summary>
    /// Atlases set in the inspector. Initiate maps each one to its glyph category, and
    /// GetStrForInput hands the chosen one back so the caller can render the sprite tag.
    /// </summary>
    public TMP_SpriteAsset PlaystationGlyphAtlas;
    public TMP_SpriteAsset XboxGlyphAtlas;
    public TMP_SpriteAsset SwitchGlyphAtlas;

    //Used from Rewired to mimic a "Player" (input centric).
    public Rewired.Player RewiredPlayer { get; set; }

    //FUNCTIONS//

    public void Initiate(Persistence persistence)
    {
        Persistence = persistence;

        // Every query below goes through this player; it is null until Initiate runs.
        RewiredPlayer = ReInput.players.GetPlayer(0);

        // Unknown has no entry, but GetStrForInput checks for Unknown before indexing, so lookups
        // never miss.
        GlyphDictionary = new Dictionary<GlyphTypeCategory, TMP_SpriteAsset>();
        GlyphDictionary[GlyphTypeCategory.Playstation] = PlaystationGlyphAtlas;
        GlyphDictionary[GlyphTypeCategory.Switch] = SwitchGlyphAtlas;
        GlyphDictionary[GlyphTypeCategory.Xbox] = XboxGlyphAtlas;

        //Is called anytime a controller (xbox or a playstation) is connected / reconnected to the device, not for mouse or keyboard.
        ReInput.ControllerConnectedEvent += JoystickConnected;
    }

    /// <summary>
    /// Reloads the saved maps on each pad connection so bindings reflect the new pad.
    /// </summary>
    private void JoystickConnected(
        ControllerStatusChangedEventArgs controllerEvent)
    {
        //When a new joystick has been connected, it resets the maps to make sure it reflects that new type.
        Persistence.GameSaver.ReloadMaps();
    }

    /// <summary>
    /// Supplies the stage whose XMLReader every text lookup below uses.
    /// </summary>
    public void NewStage(Stage stage)
    {
        Stage = stage;
    }

    /// <summary>
    /// Button properties use GetButtonDown, which is true only on the frame of the press, and
    /// GetButton, which is true every frame the button stays down.
    /// </summary>
    public bool CheckpointWasPressed
    {
        get
        {
            return RewiredPlayer.GetButtonDown(
                Constants.Input.ActionId.Checkpoint);
        }
    }

    public bool PauseWasPressed
    {
        get
        {
            return RewiredPlayer.GetButtonDown(
                Constants.Input.ActionId.Pause);
        }
    }

    public bool ConfirmWasPressed
    {
        get
        {
            return RewiredPlayer.GetButtonDown(
                Constants.Input.ActionId.Confirm);
        }
    }

    public bool ConfirmIsHeld
    {
        get
        {
            return RewiredPlayer.GetButton(
                Constants.Input.ActionId.Confirm);
        }
    }

    /// <summary>
    /// A press of checkpoint, any attack button, confirm or turn skips text; cancel and pause do
    /// not.
    /// </summary>
    public bool SkipTextPressed
    {
        get
        {
            return
                CheckpointWasPressed ||
                AttackWasPressed ||
                ConfirmWasPressed ||
                TurnWasPressed;

        }
    }

    public bool CancelWasPressed
    {
        get
        {
            return RewiredPlayer.GetButtonDown(
                Constants.Input.ActionId.Cancel);
        }
    }

    public bool CancelIsHeld
    {
        get
        {
            return RewiredPlayer.GetButton(
                Constants.Input.ActionId.Cancel);
        }
    }

    public bool BoostWasPressed
    {
        get
        {
            return RewiredPlayer.GetButtonDown(
                Constants.Input.ActionId.Boost);
        }
    }

    public bool BoostIsHeld
    {
        get
        {
            return RewiredPlayer.GetButton(
                Constants.Input.ActionId.Boost);
        }
    }

    public bool DestroyerWasPressed
    {
        get
        {
            return RewiredPlayer.GetButtonDown(
                Constants.Input.ActionId.Destroyer);
        }
    }

    public bool MeleeWasPressed
    {
        get
        {
            return RewiredPlayer.GetButtonDown(
                Constants.Input.ActionId.Melee);
        }
    }

    public bool AuxiliaryWasPressed
    {
        get
        {
            return RewiredPlayer.GetButtonDown(
                Constants.Input.ActionId.Auxiliary);
        }
    }

    public bool AuxiliaryIsHeld
    {
        get
        {
            return RewiredPlayer.GetButton(
                Constants.Input.ActionId.Auxiliary);
        }
    }

    public bool TurnWasPressed
    {
        get
        {
            return RewiredPlayer.GetButtonDown(
                Constants.Input.ActionId.Turn);
        }
    }

    /// <summary>
    /// Boost counts as an attack here, alongside the three weapon buttons.
    /// </summary>
    public bool AttackWasPressed
    {
        get
        {
            return DestroyerWasPressed ||
                AuxiliaryWasPressed ||
                BoostWasPressed ||
                MeleeWasPressed;
        }
    }

    /// <summary>
    /// Covers the attack buttons plus confirm, cancel and pause, but not checkpoint or turn.
    /// </summary>
    public bool AnyButtonWasPressed
    {
        get
        {
            return DestroyerWasPressed ||
                AuxiliaryWasPressed ||
                BoostWasPressed ||
                MeleeWasPressed ||
                ConfirmWasPressed ||
                CancelWasPressed ||
                PauseWasPressed;
        }
    }

    /// <summary>
    /// Axis values come straight from the movement actions as Rewired reports them.
    /// </summary>
    public float GetAxisX()
    {
        return RewiredPlayer.GetAxis(
            Constants.Input.ActionId.MoveHorizontal);
    }

    public float GetAxisY()
    {
        return RewiredPlayer.GetAxis(
            Constants.Input.ActionId.MoveVertical);
    }

    public bool GamepadConnected
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Chooses, in order: the last active controller (filtered by type when useControllerType is
    /// true), then the first joystick, then the keyboard if present, else null. For example, if the
    /// keyboard was used last while a pad is attached, the keyboard is returned.
    /// </summary>
    public Rewired.Controller GetActiveController(
        ControllerType controllerType = ControllerType.Custom,
        bool useControllerType = false)
    {
        Rewired.Controller controller = null;
        Rewired.Controller lastActiveController = null;

        if (useControllerType)
        {
            lastActiveController = RewiredPlayer.controllers.GetLastActiveController(controllerType);
        }
        else
        {
            lastActiveController = RewiredPlayer.controllers.GetLastActiveController();
        }

        // The first joystick is only a fallback; a non-null last active controller overrides it
        // below.
        if (RewiredPlayer.controllers.Joysticks != null &&
            RewiredPlayer.controllers.Joysticks.Count > 0)
        {
            controller = RewiredPlayer.controllers.Joysticks[0];
        }

        if (lastActiveController != null)
        {
            //Assign active controller based on if not null. This may be a keyboard.
            controller = lastActiveController;
        }
        else
        {
            // The keyboard is tried only when there is neither a last active controller nor any
            // joystick.
            if (controller == null)
            {
                if (RewiredPlayer.controllers.hasKeyboard)
                {
                    controller = RewiredPlayer.controllers.Keyboard;
                }
            }
        }

        return controller;
    }

    /// <summary>
    /// Keyboard gets its left/right keys from the bindings. Other controllers get stick and D-pad
    /// prompts followed by the localised Left / Right labels in brackets.
    /// </summary>
    public string GetStrForDirectionalLeftRightInput(out TMP_SpriteAsset spriteAsset, bool withInputColour = true)
    {
        Rewired.Controller controller = GetActiveController(ControllerType.Custom, false);

        spriteAsset = null;
        // Only keyboard takes this branch; mouse and joystick controllers go on to the glyph path.
        if (controller.type == ControllerType.Keyboard)
        {
            if (withInputColour)
                return "<color=#ffe71c>" + GetKeyboardDirectionalStrInternal(true) + "</color>";
            else
                return GetKeyboardDirectionalStrInternal(true);
        }

        // Both calls pass the same controller, so the spriteAsset left by the second matches what
        // the first set.
        string leftStickStr = GetStrForInput("Left Stick", controller, out spriteAsset);
        string dPadStr = GetStrForInput("D-Pad", controller, out spriteAsset);

        return leftStickStr + " / " + dPadStr + " (" + Stage.XMLReader.GetText("INPUT_Left") + " / " + Stage.XMLReader.GetText("INPUT_Right") + ")";
    }

    /// <summary>
    /// Same as the left/right version but for all four directions, without the Left / Right labels,
    /// and with the stick listed before the D-pad.
    /// </summary>
    public string GetStrForDirectionalInput(out TMP_SpriteAsset spriteAsset, bool withInputColour = true)
    {
        Rewired.Controller controller = GetActiveController(ControllerType.Custom, false);

        spriteAsset = null;
        if (controller.type == ControllerType.Keyboard)
        {
            if (withInputColour)
                return "<color=#ffe71c>" + GetKeyboardDirectionalStrInternal() + "</color>";
            else
                return GetKeyboardDirectionalStrInternal();
        }

        string dPadStr = GetStrForInput("D-Pad", controller, out spriteAsset);
        string leftStickStr = GetStrForInput("Left Stick", controller, out spriteAsset);

        return leftStickStr + " / " + dPadStr;
    }

    /// <summary>
    /// Builds the keyboard movement prompt from the current bindings. In four-way mode, if every
    /// bound key is a plain arrow key, the single localised arrow-keys text is returned; if any is
    /// rebound, each bound key is listed. Left/right mode always lists the horizontal bindings.
    /// </summary>
    private string GetKeyboardDirectionalStrInternal(bool leftAndRightOnly = false)
    {
        List<ActionElementMap> keyboardArrowsHorizontal = new List<ActionElementMap>();
        RewiredPlayer.controllers.maps.GetElementMapsWithAction(ControllerType.Keyboard, Constants.Input.ActionId.MoveHorizontal, true, keyboardArrowsHorizontal);

        List<ActionElementMap> keyboardArrowsVertical = new List<ActionElementMap>();
        RewiredPlayer.controllers.maps.GetElementMapsWithAction(ControllerType.Keyboard, Constants.Input.ActionId.MoveVertical, true, keyboardArrowsVertical);

        List<ActionElementMap> mergedElementMaps = new List<ActionElementMap>();

        // doMerge means list each key instead of using the arrow-keys summary.
        bool doMerge = false;
        List<string> indexes = new List<string>();

        if (!leftAndRightOnly)
        {
            indexes.AddMultiple(new string[] { "Up Arrow", "Down Arrow", "Left Arrow", "Right Arrow" });
        }
        else
        {
            indexes.AddMultiple(new string[] { "Left Arrow", "Right Arrow" });
        }

        // Vertical bindings are listed before horizontal ones. For example, W and S on vertical
        // with arrows on horizontal puts W outside the arrow names, so the result lists W, S and
        // the two localised arrow names, separated by commas.
        if (!leftAndRightOnly)
        {
            foreach (ActionElementMap element in keyboardArrowsVertical)
            {
                mergedElementMaps.Add(element);
                if (element.elementIdentifierName != null && !indexes.Contains(element.elementIdentifierName))
                    doMerge = true;
            }

            foreach (ActionElementMap element in keyboardArrowsHorizontal)
            {
                mergedElementMaps.Add(element);
                if (element.elementIdentifierName != null && !indexes.Contains(element.elementIdentifierName))
                    doMerge = true;
            }
        }
        else
        {
            foreach (ActionElementMap element in keyboardArrowsHorizontal)
            {
                mergedElementMaps.Add(element);
            }
            // Left/right mode skips the arrow-name test and always lists keys.
            doMerge = true;
        }

        if (doMerge)
        {
            //Merge all inputs.
            int count = 0;
            // Starts null, which C# concatenation treats as empty; with no bindings, the loop
            // never runs and null is returned.
            string str = null;
            foreach (ActionElementMap element in mergedElementMaps)
            {
                str += GetStrForKeyboardInput(element.elementIdentifierName);

                // The separator goes between items only, never after the last: a comma in four-way
                // mode, a slash in left/right mode.
                if (count < mergedElementMaps.Count - 1)
                {
                    if (!leftAndRightOnly)
                        str += ", ";
                    else
                        str += " / ";
                }
                count++;
            }
            return str;
        }
        else
        {
            return Stage.XMLReader.GetText("PC_BUTTON_ArrowKeys");
        }
    }

    /// <summary>
    /// Finds the first element on the given controller bound to the action and formats its name.
    /// Returns null, with a null spriteAsset, when there is no controller or no binding.
    /// </summary>
    public string GetStrForInput(int actionId, Rewired.Controller activeController, out TMP_SpriteAsset spriteAsset, bool withInputColour = true)
    {
        if (activeController != null)
        {
            ActionElementMap keyMap = RewiredPlayer.controllers.maps.GetFirstElementMapWithAction(activeController, actionId, true);
            if (keyMap != null)
            {
                string inputStr = keyMap.elementIdentifierName;
                return GetStrForInput(inputStr, activeController, out spriteAsset, withInputColour);
            }
        }

        spriteAsset = null;
        return null;
    }

    /// <summary>
    /// Returns null only for a null controller. A known-family joystick element with a sprite index
    /// returns a bare sprite tag with no colour; other joystick elements keep their raw name.
    /// Keyboard and mouse names are localised, and every non-sprite result gets the colour tag when
    /// withInputColour is true.
    /// </summary>
    public string GetStrForInput(string inputStr, Rewired.Controller activeController, out TMP_SpriteAsset spriteAsset, bool withInputColour = true)
    {
        spriteAsset = null;
        if (activeController != null)
        {
            if (activeController.type == ControllerType.Joystick)
            {
                GlyphTypeCategory glyphType = GetGlyphCategory(activeController.name);
                // spriteAsset is set even if the element then has no sprite index, so a caller may
                // receive an atlas alongside plain text.
                if (glyphType != GlyphTypeCategory.Unknown)
                {
                    spriteAsset = GlyphDictionary[glyphType];
                    int spriteInt = GetSpriteInt(glyphType, inputStr);
                    if (spriteInt >= 0)
                    {
                        inputStr = @"<sprite index=" + spriteInt + ">";

                        return inputStr;
                    }
                }
            }
            else if (activeController.type == ControllerType.Keyboard || activeController.type == ControllerType.Mouse)
            {
                // Other controller types keep the raw element name.
                inputStr = GetStrForKeyboardInput(inputStr);
            }

            if (withInputColour)
                return "<color=#ffe71c>" + inputStr + "</color>";
            else
                return inputStr;
        }
        return null;
    }

    /// <summary>
    /// Maps Rewired element names for common keys and mouse buttons to localisation keys. Mouse
    /// buttons 3 to 7 share one key with the number appended, and unlisted names such as letter
    /// keys come back unchanged.
    /// </summary>
    private string GetStrForKeyboardInput(string inputStr)
    {
        string fixedStr = inputStr;

        switch (inputStr)
        {
            case "Up Arrow":
                return Stage.XMLReader.GetText("PC_BUTTON_UpArrow");
            case "Down Arrow":
                return Stage.XMLReader.GetText("PC_BUTTON_DownArrow");
            case "Left Arrow":
                return Stage.XMLReader.GetText("PC_BUTTON_LeftArrow");
            case "Right Arrow":
                return Stage.XMLReader.GetText("PC_BUTTON_RightArrow");
            case "Space":
                return Stage.XMLReader.GetText("PC_BUTTON_Space");
            case "Backspace":
                return Stage.XMLReader.GetText("PC_BUTTON_Backspace");
            case "Enter":
                return Stage.XMLReader.GetText("PC_BUTTON_Enter");
            case "Tab":
                return Stage.XMLReader.GetText("PC_BUTTON_Tab");
            case "Left Control":
                return Stage.XMLReader.GetText("PC_BUTTON_LeftCtrl");
            case "Right Control":
                return Stage.XMLReader.GetText("PC_BUTTON_RightCtrl");
            case "Left Shift":
                return Stage.XMLReader.GetText("PC_BUTTON_LeftShift");
            case "Right Shift":
                return Stage.XMLReader.GetText("PC_BUTTON_RightShift");
            case "Left Alt":
                return Stage.XMLReader.GetText("PC_BUTTON_LeftAlt");
            case "Right Alt":
                return Stage.XMLReader.GetText("PC_BUTTON_RightAlt");
            case "ESC":
                return Stage.XMLReader.GetText("PC_BUTTON_ESC");
            case "Left Mouse Button":
                return Stage.XMLReader.GetText("PC_MOUSE_LeftClick");
            case "Right Mouse Button":
                return Stage.XMLReader.GetText("PC_MOUSE_RightClick");
            case "Mouse Wheel":
                return Stage.XMLReader.GetText("PC_MOUSE_Wheel");
            case "Mouse Button 3":
                return Stage.XMLReader.GetText("PC_MOUSE_MouseButton") + " 3";
            case "Mouse Button 4":
                return Stage.XMLReader.GetText("PC_MOUSE_MouseButton") + " 4";
            case "Mouse Button 5":
                return Stage.XMLReader.GetText("PC_MOUSE_MouseButton") + " 5";
            case "Mouse Button 6":
                return Stage.XMLReader.GetText("PC_MOUSE_MouseButton") + " 6";
            case "Mouse Button 7":
                return Stage.XMLReader.GetText("PC_MOUSE_MouseButton") + " 7";
            default:
                return fixedStr;
        }
    }

    /// <summary>
    /// Formats an action's binding on whichever controller GetActiveController picks.
    /// </summary>
    public string GetStrForInputOnActiveController(int actionId, out TMP_SpriteAsset spriteAsset, bool withInputColour = true)
    {
        Rewired.Controller activeController = GetActiveController(ControllerType.Custom, false);

        return GetStrForInput(actionId, activeController, out spriteAsset, withInputColour);
    }


    //==========PRIVATE==========

    //PROPERTIES//

    private Stage Stage { get; set; }

    /// <summary>
    /// Filled in Initiate with one atlas per known pad family.
    /// </summary>
    private Dictionary<GlyphTypeCategory, TMP_SpriteAsset> GlyphDictionary { get; set; }

    /// <summary>
    /// Kept from Initiate so connection events can reach GameSaver.
    /// </summary>
    private Persistence Persistence { get; set; }

    //FUNCTIONS//

    private GlyphTypeCategory GetGlyphCategory(string controllerName)
    {
        // Matches the controller name exactly; any other name, including unlisted pads, gives
        // Unknown and therefore text instead of glyphs.
        switch (controllerName)
        {
            case "Sony DualShock 2":
            case "Sony DualShock 3":
            case "Sony DualShock 4":
            case "Sony DualSense":
                return GlyphTypeCategory.Playstation;

            case "Pro Controller":
            case "Nintendo Switch Console™":
            case "Joy-Con™ (Dual)":
            case "Joy-Con™ (R)":
            case "Joy-Con™ (L)":
                return GlyphTypeCategory.Switch;

            case "Xbox 360 Controller":
            case "Xbox One Controller":
            case "XInput Gamepad 1":
                return GlyphTypeCategory.Xbox;

            default:
                return GlyphTypeCategory.Unknown;
        }    
    }

    /// <summary>
    /// Returns the sprite index within the family's atlas for an element name, or -1 when the
    /// family or element is not listed. Pairs such as L and SL, Menu and Start, or View and Back
    /// share an index. For example, Xbox Right Trigger gives 7, so the prompt becomes a sprite tag
    /// with index 7.
    /// </summary>
    private int GetSpriteInt(
        GlyphTypeCategory glyphCategory,
        string elementName)
    {
        switch (glyphCategory)
        {
            case GlyphTypeCategory.Playstation:
                switch (elementName)
                {
                    case "Left Stick":
                        return 9;
                    case "D-Pad":
                        return 11;
                    case "L1":
                        return 4;
                    case "L2":
                        return 6;
                    case "R1":
                        return 5;
                    case "R2":
                        return 7;
                    case "Left Stick Button":
                        return 12;
                    case "Right Stick Button":
                        return 13;
                    case "Cross":
                        return 0;
                    case "Circle":
                        return 1;
                    case "Square":
                        return 2;
                    case "Triangle":
                        return 3;
                    case "Options":
                        return 8;
                    default:
                        break;
                }
                break;

            //Nintendo Switch
            case GlyphTypeCategory.Switch:
                switch (elementName)
                {
                    case "Left Stick":
                        return 8;
                    case "D-Pad":
                        return 14;
                    case "A":
                        return 0;
                    case "B":
                        return 1;
                    case "X":
                        return 2;
                    case "Y":
                        return 3;
                    case "L":
                        return 4;
                    case "SL":
                        return 4;
                    case "R":
                        return 5;
                    case "SR":
                        return 5;
                    case "ZL":
                        return 6;
                    case "ZR":
                        return 7;
                    case "+ Button":
                        return 10;
                    case "- Button":
                        return 11;
                    case "Left Stick Button":
                        return 12;
                    case "Right Stick Button":
                        return 13;
                    default:
                        break;
                }
                break;

            //Xbox
            case GlyphTypeCategory.Xbox:
                switch (elementName)
                {
                    case "Left Stick":
                        return 8;
                    case "D-Pad":
                        return 14;
                    case "A":
                        return 0;
                    case "B":
                        return 1;
                    case "X":
                        return 2;
                    case "Y":
                        return 3;
                    case "Left Shoulder":
                        return 4;
                    case "Right Shoulder":
                        return 5;
                    case "Left Trigger":
                        return 6;
                    case "Right Trigger":
                        return 7;
                    case "Menu":
                        return 10;
                    case "Start":
                        return 10;
                    case "View":
                        return 11;
                    case "Back":
                        return 11;
                    case "Left Stick Button":
                        return 12;
                    case "Right Stick Button":
                        return 13;
                    default:
                        break;
                }
                break;

            default:
                break;
        }

        // A result of -1 makes GetStrForInput fall back to the element's name.
        return -1;
    }
}
