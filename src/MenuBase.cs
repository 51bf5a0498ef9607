/*
 * The shared base for menus. It holds references to the stage and UI system, exposes shortcuts to
 * the services reached through them, and provides factory helpers that create and configure
 * options and panels. Initiate must run before CreateMenu or any shortcut property, because those
 * properties read Stage and UISystem. CreateMenu marks the menu active and starts a fresh
 * MenuPanelList, and Close marks it inactive and closes every panel in that list.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;


public class MenuBase : MonoBehaviour
{
    public UISystem UISystem { get; set; }
    protected Stage Stage { get; set; }
    protected RunnerStage RunnerStage { get; set; }
    protected SoundPlayer SoundPlayer { get { return Stage.SoundPlayer; } }
    protected TextManager TextManager { get { return UISystem.TextManager; } }
    protected ReleaseModeData ReleaseModeData { get { return Stage.ReleaseModeData; } }
    protected GameSaver GameSaver { get { return Stage.GameSaver; } }
    protected CommonSounds CommonSounds { get { return SoundPlayer.CommonSounds; } }
    public XMLReader XMLReader { get { return Stage.XMLReader; } }

    /// <summary>
    /// CreateMenu replaces this list; Close walks it to shut every panel down.
    /// </summary>
    public List<MenuPanel> MenuPanelList { get; set; }

    /// <summary>
    /// The main panel that subclasses create, and the one RestoreMenuControl acts on.
    /// </summary>
    protected MenuPanel BasePanel { get; set; }
    protected int OptionCurrentMemory { get; set; }
    public MenuPanel PanelCurrent { get; set; }

    /// <summary>
    /// Normalized Unity anchors: x runs 0 to 1 from left to right and y runs 0 to 1 from bottom to
    /// top. They are set in Initiate.
    /// </summary>
    protected Vector2 AnchorMiddle { get; set; }
    protected Vector2 AnchorTopLeft { get; set; }
    protected Vector2 AnchorTop { get; set; }
    protected Vector2 AnchorBottom { get; set; }

    protected bool IsActive { get; set; }
    protected const float MenuPanelDefaultWidth = 400;

    protected CurrentGameData CurrentGameData { get { return UISystem.Stage.CurrentGameData; } }
    /// <summary>
    /// Reads and writes pass straight through to CurrentGameData, so assigning a new array replaces
    /// the saved equipped-module set.
    /// </summary>
    protected ModuleType[] EquippedModuleArray
    {
        get { return CurrentGameData.EquippedModules; }
        set { CurrentGameData.EquippedModules = value; }
    }

    /// <summary>
    /// Builds one animated stat row: an orange label right-aligned at x -30 and a white value
    /// left-aligned at x +30, so both sides meet at a centre gap. The row starts at x -1000 and
    /// slides to pos over 0.2 seconds with ease-out.
    /// </summary>
    protected struct StatEntryData
    {
        private UISystem UISystem { get; set; }
        private UIElement Panel { get; set; }
  
        public StatEntryData(UISystem uiSystem, Transform parent, Vector2 pos, Vector2 anchorMiddle, string labelCode, string statStr, float timeSeconds, bool forceStatToLatin)
        {
            UISystem = uiSystem;
            Vector2 startPos = new Vector2(-1000, pos.y);
            Panel = uiSystem.CreateInvisiblePanel(parent, startPos, anchorMiddle);

            UIText label = uiSystem.CreateText(labelCode, Panel.transform, new Vector2(-30, 0), anchorMiddle, TextColourType.Orange);
            label.TextMesh.alignment = TextAlignmentOptions.Right;

            // A non-null statStr shows it as plain text; a null statStr shows a formatted time
            // from timeSeconds instead, so timeSeconds is ignored whenever a string is given.
            if (statStr != null)
            {
                UIText statText = uiSystem.CreateText(null, Panel.transform, new Vector2(30, 0), anchorMiddle, TextColourType.White);
                statText.TextMesh.text = statStr;
                statText.TextMesh.alignment = TextAlignmentOptions.Left;
                if (forceStatToLatin)
                    statText.SetToLatinFont();
            }
            else
            {
                UITime timeText = uiSystem.CreateUIElement(UISystem.TimeDisplayObj, Panel.transform, new Vector2(30, 0), anchorMiddle).GetComponent<UITime>();
                timeText.InitiateUITime(TextColourType.White, TimeDisplayAlignment.Left);
                timeText.SetTime(timeSeconds);
            }

            Panel.MovePosition(startPos, pos, 0.2f, EaseType.EaseOutQuad);
        }
    }

    /// <summary>
    /// Stores the stage, its RunnerStage component and the UI system, and sets the anchor
    /// constants. Subclasses that override this should call it first.
    /// </summary>
    public virtual void Initiate(UISystem uiSystem, Stage stage)
    {
        Stage = stage;
        RunnerStage = stage.GetComponent<RunnerStage>();
        UISystem = uiSystem;

        AnchorMiddle = new Vector2(0.5f, 0.5f);
        AnchorTopLeft = new Vector2(0, 1);
        AnchorTop = new Vector2(0.5f, 1);
        AnchorBottom = new Vector2(0.5f, 0);
    }

    public virtual void CreateMenu(bool useOptionCurrentMemory)
    {     
        IsActive = true;

        MenuPanelList = new List<MenuPanel>();        
    }

    protected MenuOption CreateMenuOption(string textCode, Transform parent, Vector2 pos, Function function = null)
    {
        // Options are anchored top-left. The text code is resolved through XMLReader, and the
        // callback may be null.
        MenuOption menuOption = UISystem.CreateUIElement(UISystem.MenuOptionObj, parent, pos, AnchorTopLeft).GetComponent<MenuOption>();
        menuOption.Text.TextMesh.SetText(XMLReader.GetText(textCode));
        menuOption.SelectedFunction = function;
        return menuOption;
    }

    protected WeaponMenuOption CreateWeaponMenuOption(WeaponData weaponData, Transform parent, Vector2 pos, WeaponDataFunction highlightedFunction, WeaponDataFunction selectedFunction)
    {
        WeaponMenuOption menuOption = UISystem.CreateUIElement(UISystem.WeaponMenuOptionObj, parent, pos, AnchorTopLeft).GetComponent<WeaponMenuOption>();
        menuOption.SetWeapon(weaponData, highlightedFunction, selectedFunction);
        return menuOption;
    }

    protected WeaponMenuOption CreateModuleMenuOption(ModuleData moduleData, Transform parent, Vector2 pos, ModuleDataFunction highlightedFunction, ModuleDataFunction selectedFunction)
    {
        WeaponMenuOption menuOption = UISystem.CreateUIElement(UISystem.ModuleMenuOptionObj, parent, pos, AnchorTopLeft).GetComponent<WeaponMenuOption>();
        menuOption.SetModule(moduleData, highlightedFunction, selectedFunction);
        return menuOption;
    }

    public PanelOption CreatePanelOption(string textCode, Transform parent, Vector2 pos, Vector2 size, Function function = null)
    {
        PanelOption menuOption = UISystem.CreateUIElement(UISystem.PanelOptionObj, parent, pos, AnchorMiddle).GetComponent<PanelOption>();
        menuOption.Text.TextMesh.SetText(XMLReader.GetText(textCode));
        menuOption.SelectedFunction = function;
        menuOption.SetSize(size);
        return menuOption;
    }

    /// <summary>
    /// A panel built here lays out standard options. CreateWeaponMenuPanel differs only in using
    /// custom options with the given spacing.
    /// </summary>
    protected MenuPanel CreateMenuPanel(Transform parent, Vector2 pos, Vector2 anchor, bool becomeActive, Function backFunction, float width = MenuPanelDefaultWidth)
    {
        MenuPanel panel = UISystem.CreateMenuPanel(parent, pos, anchor);
        panel.SetupMenuPanel(this, becomeActive, backFunction, width);
        panel.SetupForStandardOptions();
        return panel;
    }

    protected InfoPanel CreateInfoPanel(Transform parent, Vector2 pos, Vector2 anchor)
    {
        InfoPanel infoPanel = UISystem.CreateInfoPanel(parent, pos, anchor);
        return infoPanel;
    }

    protected MenuPanel CreateWeaponMenuPanel(Transform parent, float optionSpacing, Vector2 pos, Vector2 anchor, bool becomeActive, Function backFunction, float width = MenuPanelDefaultWidth)
    {
        MenuPanel panel = UISystem.CreateMenuPanel(parent, pos, anchor);
        panel.SetupMenuPanel(this, becomeActive, backFunction, width);
        panel.SetupForCustomOptions(optionSpacing);
        return panel;
    }

    protected void RestoreMenuControl(float afterTime = 0)
    {
        BasePanel.RestoreControl(afterTime);
    }

    protected void UnpausePressedPrivate() // avoid rewired controls doing a heap of continuous loops on this and destroying everything
    {
        UnpausePressed();
    }

    /// <summary>
    /// The base version does nothing and reports false; menus that handle unpausing override it.
    /// </summary>
    public virtual bool UnpausePressed()
    {       
        return false;
    }

    protected void SteamWishlistPressed()
    {
        Application.OpenURL("https://store.steampowered.com/app/1647920/Valfaris_Mecha_Therion/");
        // Control comes back after 0.2 seconds instead of at once.
        RestoreMenuControl(0.2f);
    }

    public virtual void Close()
    {     
        IsActive = false;
        // The loop runs over a copy, so it stays valid even if closing a panel changes
        // MenuPanelList.
        foreach (var menuPanel in new List<MenuPanel>(MenuPanelList))
        {
            menuPanel.Close();
        }
    }

    protected virtual void BackButtonPressed()
    {
        SoundPlayer.PlayUISound(CommonSounds.UIBackSound);
    }
}
