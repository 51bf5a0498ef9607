/*
 * Runs the landing-pad loadout menu. From it the player views and swaps the three equipped weapons
 * and the module slots, upgrades a weapon, and converts Blood of Valfaris into Blood Metal before
 * launching. CreateMenu builds the description panels that are shared across screens, then
 * CreateChangeLoadoutMenu shows a 3x3 grid. Pressing a weapon opens either the change-or-upgrade
 * list or the weapon inventory, and pressing a module opens the module inventory. Each screen is
 * its own MenuPanel whose back or closed callback rebuilds the screen it came from; MenuState,
 * plus the previous value its setter keeps, tells the back and close handlers where they are.
 * Choices go through the player's weapon and module managers and set
 * RunnerStage.LandingPadExitTaggedForSaving.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuLandingPad : MenuBase
{
	/// <summary>
	/// Marks which screen is in front. BackButtonPressed switches on it, and the loadout line
	/// routine keeps drawing only while it is Loadout.
	/// </summary>
	private enum LandingPadMenuState
	{
		None,
		Loadout,
		ChangeOrUpgrade,
		WeaponInventory,
		ModuleInventory
    }

    /// <summary>
    /// Tells CreateChangeOrUpgradeMenu where to put the cursor when the list is rebuilt. Default
    /// keeps the panel's own choice, FromUpgradeMenu aims at the Upgrade option, and
    /// FromBloodShatterMenu aims at the shatter option.
    /// </summary>
    private enum ReturnToWeaponOptionType
    {
        Default,
        FromUpgradeMenu,
        FromBloodShatterMenu
    }

    /// <summary>
    /// Backing field for MenuState. Assign through the property so that the previous state is
    /// recorded.
    /// </summary>
    private LandingPadMenuState _MenuState;

    /// <summary>
    /// Holds the value MenuState had before its last assignment. WeaponInventoryClosed reads it to
    /// return to the screen the inventory was opened from.
    /// </summary>
    private LandingPadMenuState MenuStatePrevious { get; set; }

    private LandingPadMenuState MenuState
    {
        get { return _MenuState; }
        // Every assignment moves the old value into MenuStatePrevious, even when the new value is
        // the same. Assigning the same state twice therefore overwrites the earlier previous
        // value.
        set
        {
            MenuStatePrevious = _MenuState;
            _MenuState = value;
        }
    }

    private MenuPanel ChangeOrUpgradePanel { get; set; }
    private MenuPanel WeaponInventoryPanel { get; set; }
    private MenuPanel ModuleInventoryPanel { get; set; }
    private MenuPanel ConfirmationPanel { get; set; }
    private MenuPanel UpgradeRequirementPanel { get; set; }
    private MenuPanel BloodShatterPanel { get; set; }

    private InfoPanel UpgradeEffectPanel { get; set; }
    private InfoPanel BloodShatterInfoPanel { get; set; }
    private InfoPanel BloodShatterConfirmInfoPanel { get; set; }
    private TutorialTextSet EnhancementExplanationText { get; set; }

    /// <summary>
    /// The two vertical positions the weapon description panel slides between. The panel is created
    /// at the Off value, and EnableWeaponDescriptionPanel moves it between Off and On.
    /// </summary>
    private const float WeaponDescriptionPanelOnY = -240;
	private const float WeaponDescriptionPanelOffY = -580;
    private InfoPanel WeaponDescriptionPanel { get; set; }
    public const float WeaponDescriptionPanelWidth = 800;
    public const float WeaponDescriptionPanelHeight = 128;
    private OptionArrow WeaponDescriptionArrowLeft { get; set; }
    private OptionArrow WeaponDescriptionArrowRight { get; set; }
    /// <summary>
    /// Destroyer description page. 0 shows the base weapon text and 1 shows the power-up
    /// enhancement text; the sideways handler wraps it so that only these two values occur.
    /// </summary>
    private int WeaponDescriptionPageCurrent { get; set; }
    private const float WeaponInventoryPanelWidth = 500;

    private const float ModuleDescriptionPanelX = -160f;
    private const float ModuleDescriptionPanelOnY = -210f;
    private const float ModuleDescriptionPanelOffY = -580;
    public InfoPanel ModuleDescriptionPanel { get; set; }
    public const float ModuleDescriptionPanelWidth = 700;
    public const float ModuleDescriptionPanelHeight = 128;

    /// <summary>
    /// Row counts the inventory lists are padded to with spacing when fewer items are owned. The
    /// module count includes the empty-slot option at the top.
    /// </summary>
    private const int ItemsPerWeaponInventoryPage = 6;
    private const int ItemsPerModuleInventoryPage = 7;

    /// <summary>
    /// One panel option per weapon category. The dictionary is rebuilt every time the loadout
    /// screen is created, so entries belong to the current BasePanel only.
    /// </summary>
    private Dictionary<BaseWeaponType, WeaponPanelOption> WeaponPanelDictionary { get; set; }
    private List<ModulePanelOption> ModulePanelList { get; set; }

    /// <summary>
    /// These properties read and write CurrentGameData directly; this menu keeps no copy of the
    /// equipped values.
    /// </summary>
    private DestroyerType EquippedDestroyer { get { return CurrentGameData.EquippedDestroyer; } set { CurrentGameData.EquippedDestroyer = value; } }
    private MeleeType EquippedMelee { get { return CurrentGameData.EquippedMelee; } set { CurrentGameData.EquippedMelee = value; } }
    private AuxiliaryType EquippedAuxiliary { get { return CurrentGameData.EquippedAuxiliary; } set { CurrentGameData.EquippedAuxiliary = value; } }

    private BaseWeaponType _WeaponTypeChosen;
    /// <summary>
    /// Setting the category also sets the vertical offsets used by the change-or-upgrade panel and
    /// the weapon inventory. Destroyer raises them by 35 and 50, and the other categories use 0.
    /// Assign this before either panel is built.
    /// </summary>
    private BaseWeaponType WeaponTypeChosen
    {
        get { return _WeaponTypeChosen; }
        set
        {
            _WeaponTypeChosen = value;
            if (value == BaseWeaponType.Destroyer)
            {
                ChangeOrUpgradeMenuOffsetY = 35;
                InventoryOffsetY = 50;
            }
            else
            {
                ChangeOrUpgradeMenuOffsetY = 0f;
                InventoryOffsetY = 0f;
            }
        }
    }

    private float ChangeOrUpgradeMenuOffsetY { get; set; }
    private float InventoryOffsetY { get; set; }
    
    /// <summary>
    /// CreateMenu sets this to (-300, -15). CreateUpgradeRequirementPanel mirrors its x, so the
    /// requirement panel sits at x +300.
    /// </summary>
    private Vector2 ChangeOrUpgradeMenuPosition { get; set; }

    private MenuOption LaunchOption { get; set; }
    private Vector2 LaunchOptionPos { get; set; }

    /// <summary>
    /// The weapon that the upgrade, requirement and sideways-paging code act on. It is taken from
    /// the focused equipped weapon and replaced whenever a row in the weapon inventory is
    /// highlighted.
    /// </summary>
    private WeaponData ChosenWeaponData { get; set; }
    private WeaponData ViewingWeaponData { get; set; }

    private UIText ModuleHeaderText { get; set; }
    private ModuleData ChosenModuleData { get; set; }
    /// <summary>
    /// Index of the module slot being edited. ModuleSelectedFromInventory writes the chosen module
    /// into this slot.
    /// </summary>
    private int ChosenModuleSlot { get; set; }

    public StartOfLevelEquipmentScreen StartOfLevelEquipmentScreen { get; set; }

    /// <summary>
    /// Selects between two flows. True sends weapon presses to the change-or-upgrade screen and
    /// Launch to take-off. False skips straight to the inventory and hands Launch to
    /// StartOfLevelEquipmentScreen. CreateMenu forces it to true, so a false value only takes
    /// effect if it is assigned after that call.
    /// </summary>
    public bool IsAtCheckpoint { get; set; }

    /// <summary>
    /// Set once the player pages the destroyer description sideways. It is copied into
    /// CurrentGameData only in Close.
    /// </summary>
    private bool HasSeenPowerUpWindowDescriptionPrivate { get; set; }

    private UIText BloodMetalResultTotalText { get; set; }
    /// <summary>
    /// Number of Blood of Valfaris units chosen for shattering. It is kept from ShatterSelected
    /// until ConvertBloodOfValfarisConfirm passes it to the sequence.
    /// </summary>
    private int BloodOfValfarisQuantity { get; set; }

    /// <summary>
    /// Builds the pieces that outlive individual screens: three line slots, the weapon and module
    /// description panels parked at their Off positions, and the two page arrows. It then opens the
    /// first loadout screen with the cursor on Launch.
    /// </summary>
    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);
        MenuState = LandingPadMenuState.None;
        MenuStatePrevious = LandingPadMenuState.None;
        IsAtCheckpoint = true; // Always reset
        ChangeOrUpgradeMenuPosition = new Vector2(-300f, -15f);
        // Goes through the setter so the Destroyer offsets are set before any screen reads them.
        WeaponTypeChosen = BaseWeaponType.Destroyer;

        // One slot per weapon line drawn by RoutineUpdateLoadoutScreen, indices 0 to 2.
        UISystem.CreateUILineSet(3);

        WeaponDescriptionPanel = CreateInfoPanel(UISystem.transform, new Vector2(0f, WeaponDescriptionPanelOffY), AnchorMiddle);
        WeaponDescriptionPanel.SetupInfoPanel(WeaponDescriptionPanelWidth, WeaponDescriptionPanelHeight, null, null, true);
        WeaponDescriptionPanel.gameObject.name = "Weapon Description Panel";
        WeaponDescriptionPanel.TypeCharactersPerTick = 5;
        WeaponDescriptionPanel.Open();

        // The arrows sit at x -375 and +375 inside the 800-wide panel. They stay hidden until a
        // destroyer description is shown.
        int[] arrowXSign = new int[2] { -1, 1};
        for (int i = 0; i < 2; i++)
        {
            OptionArrow arrow = UISystem.CreateUIElement(UISystem.OptionArrowObj, WeaponDescriptionPanel.transform, new Vector2(arrowXSign[i] * 375f, 0f), AnchorMiddle).GetComponent<OptionArrow>();
            if (i == 0)
            {
                WeaponDescriptionArrowLeft = arrow;
            }
            else
            {
                WeaponDescriptionArrowRight = arrow;
            }
            arrow.SetArrowDir(arrowXSign[i]);
        }
        EnableArrows(false);

        ModuleDescriptionPanel = CreateInfoPanel(UISystem.transform, new Vector2(ModuleDescriptionPanelX, ModuleDescriptionPanelOffY), AnchorMiddle);
        ModuleDescriptionPanel.SetupInfoPanel(ModuleDescriptionPanelWidth, ModuleDescriptionPanelHeight, null, null, true);
        ModuleDescriptionPanel.gameObject.name = "Module Description Panel";
        ModuleDescriptionPanel.Open();

        CreateChangeLoadoutMenu(true);
    }

    /// <summary>
    /// The closing callback is assigned before Close so that it runs when the base panel finishes
    /// closing. At a checkpoint it is the player's take-off; otherwise it is
    /// StartOfLevelEquipmentScreen's handler.
    /// </summary>
    private void ContinuePressed()
    {
        BasePanel.ExitAllElements(true);
        if (IsAtCheckpoint)
        {
            BasePanel.ClosedFunction = RunnerStage.Player.PlayerControl.TakeOffFromLandingPad;
        }
        else
        {
            BasePanel.ClosedFunction = StartOfLevelEquipmentScreen.MenuClosed;
        }
        Close();
    }

    /// <summary>
    /// Builds a new BasePanel on a 3x3 grid. Column 0 holds the weapons (Destroyer in row 2, Melee
    /// in row 1, Auxiliary in row 0), column 1 holds Launch and column 2 holds the modules.
    /// firstTime puts the cursor on Launch; otherwise the cursor returns to the row of
    /// WeaponTypeChosen.
    /// </summary>
    private void CreateChangeLoadoutMenu(bool firstTime = false)
    {
        RunnerStage.CamStage.SetLandingPadFocusState(LandingPadFocusState.Centralised);
        WeaponPanelDictionary = new Dictionary<BaseWeaponType, WeaponPanelOption>();
        MenuState = LandingPadMenuState.Loadout;
        BasePanel = CreateMenuPanel(UISystem.transform, Vector2.zero, AnchorMiddle, true, BackButtonPressed);
        BasePanel.SetTo2D(new Vector2Int(3, 3));
        //First we create the player change menu screen
        //Destroyer
        WeaponPanelDictionary[BaseWeaponType.Destroyer] = new WeaponPanelOption(this, BasePanel, new Vector2(-350f, 220f), -45f, DestroyerWeaponPressed);
        WeaponPanelDictionary[BaseWeaponType.Destroyer].SetWeapon(EquippedDestroyer);
        BasePanel.AddMenuOptionToPanel2D(WeaponPanelDictionary[BaseWeaponType.Destroyer].PanelOption, new Vector2Int(0, 2));
        //Melee
        WeaponPanelDictionary[BaseWeaponType.Melee] = new WeaponPanelOption(this, BasePanel, new Vector2(-420f, 0f), -90f, MeleeWeaponPressed);
        WeaponPanelDictionary[BaseWeaponType.Melee].SetWeapon(EquippedMelee);
        BasePanel.AddMenuOptionToPanel2D(WeaponPanelDictionary[BaseWeaponType.Melee].PanelOption, new Vector2Int(0, 1));
        //Auxiliary
        WeaponPanelDictionary[BaseWeaponType.Auxiliary] = new WeaponPanelOption(this, BasePanel, new Vector2(-350f, -220f), -135f, AuxiliaryWeaponPressed);
        WeaponPanelDictionary[BaseWeaponType.Auxiliary].SetWeapon(EquippedAuxiliary);
        BasePanel.AddMenuOptionToPanel2D(WeaponPanelDictionary[BaseWeaponType.Auxiliary].PanelOption, new Vector2Int(0, 0));
        //============================================================================================================
        //Then the module screen
        ModulePanelList = new List<ModulePanelOption>();

        Vector2[] modulePosArray = null;
        float[] moduleRotArray = null;
        // One array of grid rows per module, so a module option could occupy several rows. With
        // the layouts below, each module fills exactly one row.
        int[][] optionXPos2DArray = new int[CurrentGameData.ModuleTotal][];

        // Positions, rotations and rows are set here only for module totals of 2 and 3. With 3
        // modules the rows run 2, 1, 0 from the top, mirroring the weapon column; with 2 modules
        // they take rows 2 and 1.
        switch (CurrentGameData.ModuleTotal)
        {
            case 2:
                optionXPos2DArray[0] = new int[1] { 2 };
                optionXPos2DArray[1] = new int[1] { 1 };
                modulePosArray = new Vector2[2] { new Vector2(420f, 105f), new Vector2(370f, -105f)};
                moduleRotArray = new float[2] { 45f, 90f};
                break;
            case 3:
                optionXPos2DArray[0] = new int[1] { 2 };
                optionXPos2DArray[1] = new int[1] { 1 };
                optionXPos2DArray[2] = new int[1] { 0 };
                // ModuleDescriptionPanelOnY (-210) also serves as the lowest module's y position.
                modulePosArray = new Vector2[3] { new Vector2(370f, 210f), new Vector2(420f, 0f), new Vector2(370f, ModuleDescriptionPanelOnY) };
                moduleRotArray = new float[3] { 45f, 90f, 135f };
                break;
            default:
                break;
        }

        for (int i = 0; i < CurrentGameData.ModuleTotal; i++)
        {
            ModulePanelOption option = new ModulePanelOption(this, BasePanel, modulePosArray[i], moduleRotArray[i], i, ModulePressed);
            // Each option shows the module held in the matching index of EquippedModuleArray.
            option.SetModule(EquippedModuleArray[i]);
            ModulePanelList.Add(option);
            for (int j = 0; j < optionXPos2DArray[i].Length; j++)
            {
                BasePanel.AddMenuOptionToPanel2D(option.PanelOption, new Vector2Int(2, optionXPos2DArray[i][j]));
            }
        }

        //Finally the space elevator option
        LaunchOptionPos = new Vector2(0f, -150f);
        LaunchOption = UISystem.CreateUIElement(UISystem.CircularOptionObj, BasePanel.transform, LaunchOptionPos, AnchorMiddle).GetComponent<MenuOption>();
        LaunchOption.Text.TextMesh.SetText(XMLReader.GetText("OP_Launch"), true);
        LaunchOption.SelectedFunction = ContinuePressed;
        LaunchOption.name = "Launch Option";
        LaunchOption.EntryDir = Vector2.up;
        // Some languages get a larger font or a fixed size for the Launch label so that it stays
        // on one line.
        switch (CurrentGameData.LanguageCurrent)
        {
            case (LanguageType.French):
                LaunchOption.Text.SetFontSize(FontSizeType.Large);
                break;
            case (LanguageType.Polish):
                LaunchOption.Text.TextMesh.fontSize = 52;
                //THis is needed to make the text stay in one line (just do what the change looks like when german)
                break;
            case (LanguageType.Portuguese):
            case (LanguageType.Russian):
            case (LanguageType.Ukrainian):
                LaunchOption.Text.SetFontSize(FontSizeType.Large); //THis is needed to make the text stay in one line (just do what the change looks like when german)
                break;
        }
        // Launch is added to all three rows of column 1, so moving sideways from any weapon or
        // module row lands on it.
        BasePanel.AddMenuOptionToPanel2D(LaunchOption, new Vector2Int(1, 0));
        BasePanel.AddMenuOptionToPanel2D(LaunchOption, new Vector2Int(1, 1));
        BasePanel.AddMenuOptionToPanel2D(LaunchOption, new Vector2Int(1, 2));

        if (!firstTime)
        {
            switch (WeaponTypeChosen)
            {
                case BaseWeaponType.Destroyer:
                    BasePanel.OptionCurrentSlot2D = new Vector2Int(0, 2);
                    break;
                case BaseWeaponType.Melee:
                    BasePanel.OptionCurrentSlot2D = new Vector2Int(0, 1);
                    break;
                case BaseWeaponType.Auxiliary:
                    BasePanel.OptionCurrentSlot2D = new Vector2Int(0, 0);
                    break;
                default:
                    //Do nothing
                    break;
            }
        }
        else
        {
            BasePanel.OptionCurrentSlot2D = new Vector2Int(1, 0);
        }

        BasePanel.EnterAllElements();
        // The line routine stops by itself once MenuState leaves Loadout or the menu becomes
        // inactive.
        StartCoroutine(RoutineUpdateLoadoutScreen());
    }

    /// <summary>
    /// Each frame draws three lines. Each starts 150 units right of a weapon panel's anchored
    /// position and ends at that weapon's transform on the player, converted from world space to
    /// canvas space. When the loop ends, all lines are removed.
    /// </summary>
    private IEnumerator RoutineUpdateLoadoutScreen()
    {
        Player player = RunnerStage.Player;
        Vector2 panelLineOffset = new Vector2(150f, 0f);
        while (MenuState == LandingPadMenuState.Loadout && IsActive)
        {
            UISystem.DrawLineBetween2Points(0, WeaponPanelDictionary[BaseWeaponType.Destroyer].PanelOption.RectTransform.anchoredPosition + panelLineOffset, GetScreenPointFromPlayer(player.WeaponManager.DestroyerWeapon.CentralPointTrans), false);
            UISystem.DrawLineBetween2Points(1, WeaponPanelDictionary[BaseWeaponType.Melee].PanelOption.RectTransform.anchoredPosition + panelLineOffset, GetScreenPointFromPlayer(player.WeaponManager.MeleeWeapon.CentralPointTrans), true);
            UISystem.DrawLineBetween2Points(2, WeaponPanelDictionary[BaseWeaponType.Auxiliary].PanelOption.RectTransform.anchoredPosition + panelLineOffset, GetScreenPointFromPlayer(player.WeaponManager.AuxiliaryAction.GetFocusTransForLandingPadInfoLines()), false);
            yield return null;
        }
        UISystem.RemoveAllLines(false);
    }

    /// <summary>
    /// Converts the world position of the given transform into a point on the UI canvas.
    /// </summary>
    private Vector2 GetScreenPointFromPlayer(Transform playerTransform)
    {
        return UISystem.WorldToCanvasPoint(playerTransform.transform.position);
    }

    /// <summary>
    /// WeaponTypeChosen is set first so that the panel offsets and the later category switches use
    /// this weapon.
    /// </summary>
    private void DestroyerWeaponPressed()
    {
        WeaponTypeChosen = BaseWeaponType.Destroyer;
        if (IsAtCheckpoint)
        {
            CreateChangeOrUpgradeMenuBasic();
        }
        else
        {
            CreateInventoryMenu();
        }
    }

    private void MeleeWeaponPressed()
    {
        WeaponTypeChosen = BaseWeaponType.Melee;
        if (IsAtCheckpoint)
        {
            CreateChangeOrUpgradeMenuBasic();
        }
        else
        {
            CreateInventoryMenu();

        }
    }

    private void AuxiliaryWeaponPressed()
    {
        WeaponTypeChosen = BaseWeaponType.Auxiliary;
        if (IsAtCheckpoint)
        {
            CreateChangeOrUpgradeMenuBasic();
        }
        else
        {
            CreateInventoryMenu();
        }
    }

    /// <summary>
    /// Runs as the weapon inventory panel's ClosedFunction. CreateInventoryMenu set MenuState to
    /// WeaponInventory, so MenuStatePrevious is the screen the inventory came from. That is Loadout
    /// when not at a checkpoint and ChangeOrUpgrade otherwise; any other value does nothing.
    /// </summary>
    public void WeaponInventoryClosed()
    {
        switch(MenuStatePrevious)
        { 
            case (LandingPadMenuState.Loadout):
                EnableWeaponDescriptionPanel(false);
                CreateChangeLoadoutMenu(false);
                break;
            case (LandingPadMenuState.ChangeOrUpgrade):
                CreateChangeOrUpgradeMenuBasic();
                break;
            default:
                break;
        }
    }

    private void CreateChangeOrUpgradeMenuBasic()
    {
        CreateChangeOrUpgradeMenu(ReturnToWeaponOptionType.Default);
    }

    private void CreateChangeOrUpgradeMenuFromUpgrade()
    {
        CreateChangeOrUpgradeMenu(ReturnToWeaponOptionType.FromUpgradeMenu);
    }
    
    /// <summary>
    /// Builds the list for WeaponTypeChosen in this order: a focused copy of the equipped weapon at
    /// the top, then Change Weapon, Upgrade (if possible), Blood Shatter (if available) and Back.
    /// The base panel is exited only when coming from the loadout. Every other caller has already
    /// closed or exited its own panels.
    /// </summary>
    private void CreateChangeOrUpgradeMenu(ReturnToWeaponOptionType returnType)
    {
        // Slides the description panel in and allows the enhancement hint. This runs while
        // MenuState still holds the screen being left.
        EnableWeaponDescriptionPanel(true, true);
        RunnerStage.CamStage.SetLandingPadFocusState(LandingPadFocusState.Centralised);
        if (MenuState == LandingPadMenuState.Loadout)
        {
            BasePanel.ExitAllElements();
        }
        MenuState = LandingPadMenuState.ChangeOrUpgrade;
        ChangeOrUpgradePanel = CreateMenuPanel(UISystem.transform, (ChangeOrUpgradeMenuPosition + new Vector2(0f, ChangeOrUpgradeMenuOffsetY)), AnchorMiddle, true, BackButtonPressed);
        ChangeOrUpgradePanel.gameObject.name = "Change Or Upgrade Panel";

        // The top option moves from 155 to 177 when the shatter option adds a row to the list.
        float addonOffsetY = 155f;
        if (CurrentGameData.BloodShatterAvailable)
        {
            addonOffsetY = 177f;
        }
        WeaponPanelOption FocusedPanelOption = new WeaponPanelOption(this, ChangeOrUpgradePanel, new Vector2(0f, addonOffsetY), 0f, null);
        // Only Destroyer registers sideways paging on this panel. Every category then starts on
        // page 0, the base text.
        switch (WeaponTypeChosen)
        {
            case BaseWeaponType.Destroyer:
                FocusedPanelOption.SetWeapon(EquippedDestroyer);
                SetupDestroyerDescriptionPages(ChangeOrUpgradePanel);
                break;
            case BaseWeaponType.Melee:
                FocusedPanelOption.SetWeapon(EquippedMelee);
                break;
            case BaseWeaponType.Auxiliary:
                FocusedPanelOption.SetWeapon(EquippedAuxiliary);
                break;
            default:
                break;
        }
        WeaponDescriptionPageCurrent = 0;
        TMP_SpriteAsset spriteAsset = null;
        string key = GetWeaponDescriptionText(FocusedPanelOption.WeaponData, out spriteAsset);
        WeaponDescriptionPanel.SetText(key, spriteAsset);
        ChosenWeaponData = FocusedPanelOption.WeaponData;

        bool upgradePossible = false;
        // Upgrade is offered only while Rank is below both the weapon's current rank cap and
        // CurrentGameData.MaxUpgradeLevel. For example, rank 2 with a cap of 3 and a max level of
        // 2 gives no Upgrade option.
        if (ChosenWeaponData.Rank < ChosenWeaponData.RankMaxCurrent(CurrentGameData) && ChosenWeaponData.Rank < CurrentGameData.MaxUpgradeLevel)
        {
            upgradePossible = true;
        }

        MenuOption changeWeaponOption = CreateMenuOption("OP_ChangeWeapon", ChangeOrUpgradePanel.transform, Vector2.zero, CreateInventoryMenu);
        ChangeOrUpgradePanel.AddMenuOptionToPanelAsList(changeWeaponOption);
        if (upgradePossible)
        {
            ChangeOrUpgradePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Upgrade", ChangeOrUpgradePanel.transform, Vector2.zero, UpgradeSelected));
        }

        if (CurrentGameData.BloodShatterAvailable)
        {
            MenuOption bloodShatterOption = CreateMenuOption("OP_BloodShatter", ChangeOrUpgradePanel.transform, Vector2.zero, BloodShatterSelected);
            ChangeOrUpgradePanel.AddMenuOptionToPanelAsList(bloodShatterOption);
            // With zero Blood of Valfaris the option stays visible but cannot be selected.
            // BloodShatterSelected is therefore reached from here only when there is at least one
            // unit.
            if (CurrentGameData.BloodOfValfaris == 0)
            {
                bloodShatterOption.IsSelectable = false;
            }
            if (CurrentGameData.LanguageCurrent == LanguageType.BrazilianPortuguese)
            {
                bloodShatterOption.Text.SetFontSize(FontSizeType.BetweenSmallAndNormal);
            }
        }
        
        ChangeOrUpgradePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", ChangeOrUpgradePanel.transform, Vector2.zero, BackButtonPressed));

        ChangeOrUpgradePanel.EnterPanel(Vector2.right);

        // Index 1 is Upgrade because Change Weapon is index 0. If the upgrade raised the rank to
        // its limit, no Upgrade option exists and the panel's default slot is kept.
        if (upgradePossible && returnType == ReturnToWeaponOptionType.FromUpgradeMenu)
        {
            ChangeOrUpgradePanel.OptionCurrentSlot1D = 1;
        }

        // The shatter option is at index 2 when Upgrade is present and at index 1 otherwise. When
        // the player has no units, the option is unselectable and the cursor is not moved to it.
        if (CurrentGameData.BloodShatterAvailable && CurrentGameData.BloodOfValfaris > 0 && returnType == ReturnToWeaponOptionType.FromBloodShatterMenu)
        {
            if (upgradePossible)
            {
                ChangeOrUpgradePanel.OptionCurrentSlot1D = 2;
            }
            else
            {
                ChangeOrUpgradePanel.OptionCurrentSlot1D = 1;
            }
        }

        // The requirement panel is shown only alongside the Upgrade option.
        if (upgradePossible)
        {
            CreateUpgradeRequirementPanel();
        }
    }

    /// <summary>
    /// Lists each resource needed for the next rank, taken from UpgradeCostArray[Rank], as a label,
    /// the held amount, a slash and the required amount. Held amounts are clamped for display:
    /// Blood Metal to 0..TrueBloodMetalLimit and Blood of Valfaris to 0..999. The held figure is
    /// orange when it covers the cost and grey otherwise; for example, 12 held against 20 required
    /// is grey.
    /// </summary>
    private void CreateUpgradeRequirementPanel()
    {
        Vector2 UpgradeReqPos = new Vector2(-ChangeOrUpgradeMenuPosition.x, 80f);
        UpgradeRequirementPanel = CreateMenuPanel(UISystem.transform, UpgradeReqPos, AnchorMiddle, false, null);
        UpgradeRequirementPanel.gameObject.name = "Upgrade Requirement Panel";
        UpgradeRequirementPanel.EnterPanel(Vector2.left);
        UpgradeRequirementPanel.AddTextToPanel(UISystem.CreateText("LABEL_RESOURCE_REQUIRED", UpgradeRequirementPanel.transform, Vector2.zero, AnchorTop, TextColourType.Red), -35f);
        UpgradeRequirementPanel.AddOptionSpacing(0.5f);
        foreach(UpgradeCostData cost in ChosenWeaponData.UpgradeCostArray[ChosenWeaponData.Rank])
        {
            string resourceStr = null;
            int resourceTotal = 0;
            switch (cost.ResourceItemType)
            {
                case (ResourceItemType.BloodMetal):
                    resourceStr = "ITEM_BloodMetal";
                    resourceTotal = Mathf.Clamp(CurrentGameData.TrueBloodMetal, 0, Constants.Upgrade.TrueBloodMetalLimit);
                    break;
                case (ResourceItemType.BloodOfValfaris):
                    resourceStr = "ITEM_BloodOfValfaris";
                    resourceTotal = Mathf.Clamp(CurrentGameData.BloodOfValfaris, 0, 999);
                    break;
            }

            TextColourType textColourType = TextColourType.Grey;
            if (resourceTotal >= cost.Amount)
            {
                textColourType = TextColourType.Orange;
            }
            UIText title = UISystem.CreateText(resourceStr, UpgradeRequirementPanel.transform, new Vector2(ModuleDescriptionPanelX, 0f), AnchorTop, TextColourType.Orange);
            title.TextMesh.alignment = TextAlignmentOptions.MidlineLeft;
            title.SetFontSize(FontSizeType.BetweenSmallAndNormal);
            // Columns are measured from SeperatorPosX = 160. The held amount is right-aligned at
            // 110, the slash sits at 120, the cost is right-aligned at 160 and the label is
            // left-aligned at -160.
            float SeperatorPosX = 160;
            Vector2 seperatorPos = new Vector2(SeperatorPosX - 50, 0f);
            Vector2 springDemand = new Vector2(SeperatorPosX, 0f);
            UIText totalEnough = UISystem.CreateText(null, UpgradeRequirementPanel.transform, seperatorPos, AnchorTop, textColourType);
            totalEnough.TextMesh.text = Calculations.GetDoubleDigitValue(resourceTotal);
            totalEnough.TextMesh.alignment = TextAlignmentOptions.MidlineRight;
            totalEnough.SetToLatinFont();
            UIText divider = UISystem.CreateText(null, UpgradeRequirementPanel.transform, new Vector2(SeperatorPosX - 40, 0f), AnchorTop, TextColourType.Orange);
            divider.TextMesh.text = "/";
            divider.SetToLatinFont();
            UIText springCost = UISystem.CreateText(null, UpgradeRequirementPanel.transform, springDemand, AnchorTop, TextColourType.Orange);
            springCost.TextMesh.text = Calculations.GetDoubleDigitValue(cost.Amount);
            springCost.TextMesh.alignment = TextAlignmentOptions.MidlineRight;
            springCost.SetToLatinFont();
            // The first three texts pass 0f and only the fourth passes -35f, the same value passed
            // after the header line.
            UpgradeRequirementPanel.AddTextToPanel(title, 0f);
            UpgradeRequirementPanel.AddTextToPanel(springCost, 0f);
            UpgradeRequirementPanel.AddTextToPanel(divider, 0f);
            UpgradeRequirementPanel.AddTextToPanel(totalEnough, -35f);
        }
        UpgradeRequirementPanel.AddOptionSpacing(0.5f);
        UpgradeRequirementPanel.Open();
    }

    /// <summary>
    /// Page 0 returns the TextManager's base description together with its sprite asset. Any other
    /// page builds the power-up text from EnhancementNameCode and EnhancementDescriptionCode, and
    /// leaves spriteAsset null.
    /// </summary>
    private string GetWeaponDescriptionText(WeaponData weaponData, out TMP_SpriteAsset spriteAsset)
    {
        spriteAsset = null;
        if (WeaponDescriptionPageCurrent == 0) //Base Weapon Effect
        {
            return UISystem.TextManager.GetWeaponDescriptionStr(weaponData, out spriteAsset);
        }
        else //Power up Window Message
        {
            bool addNewLine = true;
            // For Bringer Of Mayhem in Japanese, Simplified Chinese, Traditional Chinese, Polish
            // and Russian, the name and description are joined by " - " instead of a line break.
            // Every other weapon and language uses the line break.
            if (weaponData.BaseWeaponType == BaseWeaponType.Destroyer && weaponData.DestroyerType == DestroyerType.BringerOfMayhem)
            {
                LanguageType language = CurrentGameData.LanguageCurrent;
                if (language == LanguageType.Japanese || language == LanguageType.SimplifiedChinese || language == LanguageType.TraditionalChinese || language == LanguageType.Polish || language == LanguageType.Russian)
                {
                    addNewLine = false;
                }
            }

            string result = null;
            if (addNewLine)
            {
                result = "<smallcaps>" + XMLReader.GetText("DESTROYER_PowerUpEffect") + ":  </smallcaps>" + "<color=#ffe71c>" + XMLReader.GetText(weaponData.EnhancementNameCode) + "</color>" + "\n" + XMLReader.GetText(weaponData.EnhancementDescriptionCode);
            }
            else
            {
                result = "<smallcaps>" + XMLReader.GetText("DESTROYER_PowerUpEffect") + ":  </smallcaps>" + "<color=#ffe71c>" + XMLReader.GetText(weaponData.EnhancementNameCode) + "</color>" + " - " + XMLReader.GetText(weaponData.EnhancementDescriptionCode);
            }
            return result;
        }
    }

    /// <summary>
    /// Opens the owned-weapon list for WeaponTypeChosen, either from the loadout (away from a
    /// checkpoint) or from Change Weapon. It clears the hint and the lines, exits whichever earlier
    /// panels exist, moves the camera to its inventory focus, and puts the equipped weapon under
    /// the cursor.
    /// </summary>
    private void CreateInventoryMenu()
    {
        UISystem.RemoveTutorialText(EnhancementExplanationText);
        UISystem.RemoveAllLines(false);

        if (MenuState == LandingPadMenuState.Loadout)
        {
            BasePanel.ExitAllElements();
            EnableWeaponDescriptionPanel(true);

            //Resets the description panel to show the current loadout - Avoids exploit
            WeaponDescriptionPageCurrent = 0;
            TMP_SpriteAsset finalSpriteAsset = null;
            string key = null;
            switch (WeaponTypeChosen)
            {
                case BaseWeaponType.Destroyer:
                    key = GetWeaponDescriptionText(CurrentGameData.DestroyerWeapons[EquippedDestroyer], out finalSpriteAsset);
                    break;
                case BaseWeaponType.Melee:
                    key = GetWeaponDescriptionText(CurrentGameData.MeleeWeapons[EquippedMelee], out finalSpriteAsset);
                    break;
                case BaseWeaponType.Auxiliary:
                    key = GetWeaponDescriptionText(CurrentGameData.AuxiliaryWeapons[EquippedAuxiliary], out finalSpriteAsset);
                    break;
                default:
                    break;
            }

            WeaponDescriptionPanel.SetText(key, finalSpriteAsset);
        }

        // These panels exist only after the change-or-upgrade screen has been built. The upgrade
        // requirement panel also needs an upgradeable weapon.
        if (ChangeOrUpgradePanel != null)
        {
            ChangeOrUpgradePanel.ExitPanel(Vector2.left);
        }
        if (UpgradeRequirementPanel != null)
        {
            UpgradeRequirementPanel.ExitPanel(Vector2.right);
        }

        RunnerStage.CamStage.SetLandingPadFocusState(LandingPadFocusState.WeaponInventory);

        MenuState = LandingPadMenuState.WeaponInventory;
        Vector2 WeaponInventoryStartPos = new Vector2(300f, InventoryOffsetY);
        WeaponInventoryPanel = CreateMenuPanel(UISystem.transform, WeaponInventoryStartPos, AnchorMiddle, true, BackButtonPressed, WeaponInventoryPanelWidth);
        WeaponInventoryPanel.gameObject.name = "Inventory Panel";

        // Selecting a weapon and pressing back both just exit this panel. Returning to the earlier
        // screen is left to WeaponInventoryClosed.
        WeaponInventoryPanel.ClosedFunction = WeaponInventoryClosed;
        CurrentGameData data = Stage.CurrentGameData;
        List<WeaponData> weaponDataList = new List<WeaponData>();
        int loopTotal = 0;
        // Position among owned weapons only, in the collection's enumeration order. For example,
        // owned A, B and C with B equipped gives 1. It stays 0 if the equipped weapon is not found
        // among the owned ones.
        int equippedWeaponPos = 0;
        switch (WeaponTypeChosen)
        {
            case BaseWeaponType.Destroyer:
                SetupDestroyerDescriptionPages(WeaponInventoryPanel);
                foreach (WeaponData weaponData in data.DestroyerWeapons.Values)
                {
                    if (weaponData.Owned)
                    {
                        weaponDataList.Add(weaponData);
                        if (EquippedDestroyer == weaponData.DestroyerType)
                        {
                            equippedWeaponPos = loopTotal;
                        }

                        loopTotal++;
                    }
                }
                break;
            case BaseWeaponType.Melee:
                foreach (WeaponData weaponData in data.MeleeWeapons.Values)
                {
                    if (weaponData.Owned)
                    {
                        weaponDataList.Add(weaponData);
                        if (EquippedMelee == weaponData.MeleeType)
                        {
                            equippedWeaponPos = loopTotal;
                        }

                        loopTotal++;
                    }
                }
                break;
            case BaseWeaponType.Auxiliary:
                foreach (WeaponData weaponData in data.AuxiliaryWeapons.Values)
                {
                    if (weaponData.Owned)
                    {
                        weaponDataList.Add(weaponData);
                        if (EquippedAuxiliary == weaponData.AuxiliaryType)
                        {
                            equippedWeaponPos = loopTotal;
                        }

                        loopTotal++;
                    }
                }
                break;
        }
        

        // Pads the list to six rows. For example, 2 owned weapons add 4 spacings, while 6 or more
        // add none.
        int remainder = ItemsPerWeaponInventoryPage;
        foreach (WeaponData weaponData in weaponDataList)
        {
            WeaponMenuOption weaponOption = CreateWeaponMenuOption(weaponData, WeaponInventoryPanel.transform, Vector2.zero, WeaponHighlightedFromInventory, WeaponSelectedFromInventory);
            weaponOption.SelectedSound = CommonSounds.UIWeaponEquipped;
            WeaponInventoryPanel.AddMenuOptionToPanelAsList(weaponOption);
            remainder--;
        }
        while (remainder > 0)
        {
            remainder--;
            WeaponInventoryPanel.AddOptionSpacing();
        }

        WeaponInventoryPanel.OptionCurrentSlot1D = equippedWeaponPos;
        WeaponInventoryPanel.EnterPanel(Vector2.left);
    }

    /// <summary>
    /// Equips the weapon through the weapon manager, flags the stage to save on leaving the pad,
    /// and exits the inventory.
    /// </summary>
    private void WeaponSelectedFromInventory(WeaponData weaponData)
    {
        PlayerWeaponManager weaponManager = RunnerStage.Player.WeaponManager;
        switch (weaponData.BaseWeaponType)
        {
            case (BaseWeaponType.Destroyer):
                weaponManager.SetDestroyer(weaponData.DestroyerType);
                break;
            case (BaseWeaponType.Melee):
                weaponManager.SetMelee(weaponData.MeleeType);
                break;
            case (BaseWeaponType.Auxiliary):
                weaponManager.SetAuxiliary(weaponData.AuxiliaryType);
                break;
            default:
                break;
        }
        RunnerStage.LandingPadExitTaggedForSaving = true;
        WeaponInventoryPanel.ExitPanel(Vector2.right);
    }

    /// <summary>
    /// Highlighting also replaces ChosenWeaponData, so destroyer sideways paging then shows the
    /// highlighted weapon's enhancement. Each new highlight starts back on page 0.
    /// </summary>
    private void WeaponHighlightedFromInventory(WeaponData weaponData)
    {
        ChosenWeaponData = weaponData;
        WeaponDescriptionPageCurrent = 0;
        TMP_SpriteAsset finalSpriteAsset = null;
        string key = GetWeaponDescriptionText(weaponData, out finalSpriteAsset);
        WeaponDescriptionPanel.SetText(key, finalSpriteAsset);
    }

    /// <summary>
    /// A slot holding ModuleType.None gives a null ChosenModuleData. No owned module can then
    /// match, so the cursor starts on the empty-slot option.
    /// </summary>
    private void ModulePressed(int id)
    {
        if (CurrentGameData.EquippedModules[id] != ModuleType.None)
        {
            ChosenModuleData = CurrentGameData.Modules[CurrentGameData.EquippedModules[id]];
        }
        else
        {
            ChosenModuleData = null;
        }
        ChosenModuleSlot = id;
        CreateModuleInventoryMenu();
    }

    /// <summary>
    /// Only the weapon options and Launch are exited, not the base panel, so the module options
    /// stay on screen. RestoreLoadoutMenuFromModuleInventory re-enters the exited ones.
    /// </summary>
    private void CreateModuleInventoryMenu()
    {
        EnableModuleDescriptionPanel(true);

        MenuState = LandingPadMenuState.ModuleInventory;
        foreach (WeaponPanelOption option in WeaponPanelDictionary.Values)
        {
            option.PanelOption.Exit();
        }
        LaunchOption.Exit();
        
        Vector2 newPosition = new Vector2(-350f, 100f);
        ModuleInventoryPanel = CreateMenuPanel(UISystem.transform, newPosition, AnchorMiddle, true, BackButtonPressed);
        ModuleInventoryPanel.gameObject.name = "Module Inventory Panel";
        ModuleInventoryPanel.ClosedFunction = RestoreLoadoutMenuFromModuleInventory;
        ModuleInventoryPanel.SetItemsPerPageLimit(ItemsPerModuleInventoryPage);

        int equippedModulePos = 0;
        int loopTotal = 0;
        // Row 0 is always the empty-slot option. Selecting it passes null, which clears the slot.
        WeaponMenuOption emptySlotOption = CreateModuleMenuOption(null, ModuleInventoryPanel.transform, Vector2.zero, ModuleHighlightedFromInventory, ModuleSelectedFromInventory);
        emptySlotOption.SelectedSound = CommonSounds.UIBackSound;
        ModuleInventoryPanel.AddMenuOptionToPanelAsList(emptySlotOption);
        int remainder = ItemsPerModuleInventoryPage;

        foreach (ModuleData module in CurrentGameData.Modules.Values)
        {
            if (module.Owned)
            {
                WeaponMenuOption moduleOption = CreateModuleMenuOption(module, ModuleInventoryPanel.transform, Vector2.zero, ModuleHighlightedFromInventory, ModuleSelectedFromInventory);
                moduleOption.SelectedSound = CommonSounds.UIWeaponEquipped;
                ModuleInventoryPanel.AddMenuOptionToPanelAsList(moduleOption);
                if (ChosenModuleData != null && module.ModuleType == ChosenModuleData.ModuleType)
                {
                    equippedModulePos = loopTotal + 1; //+ for empty slot option
                }
                loopTotal++;
                remainder--;
            }
        }
        // Padding stops at one remaining rather than zero because the empty-slot option already
        // used a row. For example, 3 owned modules leave remainder 4, three spacings are added,
        // and 1 + 3 + 3 gives seven rows.
        while (remainder > 1)
        {
            remainder--;
            ModuleInventoryPanel.AddOptionSpacing();
        }
        ModuleInventoryPanel.OptionCurrentSlot1D = equippedModulePos;
        ModuleInventoryPanel.SetPageFromCurrentSlot();
        ModuleInventoryPanel.EnterPanel(Vector2.right);
    }

    /// <summary>
    /// Null comes from the empty-slot option and clears the description text.
    /// </summary>
    private void ModuleHighlightedFromInventory(ModuleData moduleData)
    {
        if (moduleData != null)
        {
            TMP_SpriteAsset spriteAsset = null;
            string description = TextManager.GetModuleDescriptionStr(moduleData, out spriteAsset);
            ModuleDescriptionPanel.SetText(description, spriteAsset);
        }
        else
        {
            ModuleDescriptionPanel.SetText(null, null);
        }
    }

    /// <summary>
    /// Writes the chosen module, or ModuleType.None, into ChosenModuleSlot. It then refreshes every
    /// slot's panel from EquippedModules, not only the edited one, before reapplying module
    /// effects. The module inventory is then exited, and the stage is flagged for saving.
    /// </summary>
    private void ModuleSelectedFromInventory(ModuleData moduleData)
    {
        PlayerModuleManager playerModuleManager = RunnerStage.Player.ModuleManager;
        if (moduleData != null)
        {
            playerModuleManager.SetModule(moduleData.ModuleType, ChosenModuleSlot);
        }
        else
        {
            playerModuleManager.SetModule(ModuleType.None, ChosenModuleSlot);
        }
        for (int i = 0; i < ModulePanelList.Count; i++)
        {
            ModulePanelList[i].SetModule(CurrentGameData.EquippedModules[i]);
        }
        playerModuleManager.UpdateModuleEffects();
        EnableModuleDescriptionPanel(false);
        ModuleInventoryPanel.ExitPanel(Vector2.left);
        RunnerStage.LandingPadExitTaggedForSaving = true;
    }

    /// <summary>
    /// Runs as the module inventory panel's ClosedFunction. It brings the weapon options and Launch
    /// back to the positions they left.
    /// </summary>
    private void RestoreLoadoutMenuFromModuleInventory()
    {
        foreach(WeaponPanelOption option in WeaponPanelDictionary.Values)
        {
            option.ReEnter();
        }
        LaunchOption.SetPosition(LaunchOptionPos);
        LaunchOption.Enter();
        StartCoroutine(RoutineUpdateLoadoutScreen());
        // RoutineUpdateLoadoutScreen loops only while MenuState is Loadout, so the state must be
        // set before starting it.
        MenuState = LandingPadMenuState.Loadout;
        StartCoroutine(RoutineUpdateLoadoutScreen());
        RestoreMenuControl(0f);
    }

	/// <summary>
	/// Slides the weapon description panel in or out over 0.15 seconds. Coming in, it shows the
	/// page arrows only for Destroyer and may start the enhancement hint. Going out, it hides the
	/// arrows and removes the hint text and all lines.
	/// </summary>
	private void EnableWeaponDescriptionPanel(bool com, bool canShowWeaponEnhancementDescription = false)
	{
		float WeaponDescriptionPanelInSpeed = 0.15f;
		if (com)
		{
            float yPos = WeaponDescriptionPanelOnY;
			WeaponDescriptionPanel.MovePosition(WeaponDescriptionPanel.Position, new Vector2(0f, yPos), WeaponDescriptionPanelInSpeed);

            if (WeaponTypeChosen == BaseWeaponType.Destroyer)
            {
                EnableArrows(true);
                // The hint appears only on the first playthrough (NewGameCurrent 0), in a Space
                // stage, and only while the power-up description has not been recorded as seen.
                if (canShowWeaponEnhancementDescription && !CurrentGameData.HasSeenPowerUpWindowDescription && CurrentGameData.NewGameCurrent == 0 && RunnerStage.StageType == StageType.Space)
                {
                    StartCoroutine(RoutineShowEnhancementExplanation());
                }
            }
            else
            {
                EnableArrows(false);
            }
            
        }
		else
		{
            EnableArrows(false);
			WeaponDescriptionPanel.MovePosition(WeaponDescriptionPanel.Position, new Vector2(0f, WeaponDescriptionPanelOffY), WeaponDescriptionPanelInSpeed, EaseType.EaseInSine);
            UISystem.RemoveTutorialText(EnhancementExplanationText);
            UISystem.RemoveAllLines(false);
        }
	}

    /// <summary>
    /// After 0.125 seconds it checks again that the menu is active and the description is still
    /// unseen. It then shows the left/right input prompt with two hint lines, and draws a pointer
    /// in line slot 0.
    /// </summary>
    private IEnumerator RoutineShowEnhancementExplanation()
    {
        yield return new WaitForSeconds(0.125f);
        if (IsActive && !CurrentGameData.HasSeenPowerUpWindowDescription)
        {
            TMP_SpriteAsset spriteAsset = null;
            string tutorialText = XMLReader.GetText("INPUT_PRESS") + ": " + RunnerStage.InputManager.GetStrForDirectionalLeftRightInput(out spriteAsset) + "\n" + XMLReader.GetText("TUT_Enhancement_0") + "\n" + XMLReader.GetText("TUT_Enhancement_1");
            EnhancementExplanationText = UISystem.CreateTutorialText(tutorialText, new Vector2(50f, -50), AnchorMiddle, spriteAsset, 1000f, TextAlignmentOptions.TopRight, true, Vector2.zero, Vector2.zero, FontSizeType.Small, true);
            EnhancementExplanationText.Text.gameObject.name = "Enhancement Explanation";
            UISystem.DrawLineBetween2Points(0, new Vector2(520f, -125f), new Vector2(MenuPanelDefaultWidth, -200f), true);
        }
    }

	/// <summary>
	/// Same slide as the weapon description panel, but at the fixed x of -160 and between the
	/// module On and Off heights.
	/// </summary>
	private void EnableModuleDescriptionPanel(bool com)
	{
		float ModuleDescriptionPanelInSpeed = 0.15f;
		if (com)
		{
			ModuleDescriptionPanel.MovePosition(ModuleDescriptionPanel.Position, new Vector2(ModuleDescriptionPanelX, ModuleDescriptionPanelOnY), ModuleDescriptionPanelInSpeed);
        }
		else
		{
            ModuleDescriptionPanel.MovePosition(ModuleDescriptionPanel.Position, new Vector2(ModuleDescriptionPanelX, ModuleDescriptionPanelOffY), ModuleDescriptionPanelInSpeed, EaseType.EaseInSine);
        }
	}

    /// <summary>
    /// Routes sideways input on the given panel to destroyer description paging.
    /// </summary>
    private void SetupDestroyerDescriptionPages(MenuPanel menuPanel)
    {
        menuPanel.SetSidewaysFunction(DestroyerDescriptionSidewaysFunction);
    }

    /// <summary>
    /// Keeps the page within 0 and 1. Right from page 1 gives 2, which wraps to 0; left from page 0
    /// gives -1, which wraps to 1. Any other dirX leaves the page as it is and only redraws. A left
    /// or right press animates the matching arrow and marks the description as seen, which Close
    /// later saves.
    /// </summary>
    private void DestroyerDescriptionSidewaysFunction(int dirX)
    {
        WeaponDescriptionPageCurrent += dirX;
        bool isArrowInteraction = false;
        if (dirX == 1)
        {
            if (WeaponDescriptionPageCurrent > 1)
            {
                WeaponDescriptionPageCurrent = 0;
            }
            WeaponDescriptionArrowRight.Press();
            isArrowInteraction = true;
        }
        else if (dirX == -1)
        {
            if (WeaponDescriptionPageCurrent < 0)
            {
                WeaponDescriptionPageCurrent = 1;
            }
            WeaponDescriptionArrowLeft.Press();
            isArrowInteraction = true;
        }

        if (!HasSeenPowerUpWindowDescriptionPrivate & isArrowInteraction)
        {
            HasSeenPowerUpWindowDescriptionPrivate = true;
        }

        TMP_SpriteAsset spriteAsset = null;
        string key = GetWeaponDescriptionText(ChosenWeaponData, out spriteAsset);
        WeaponDescriptionPanel.SetText(key, spriteAsset);
    }

    /// <summary>
    /// Shows or hides both description page arrows together.
    /// </summary>
    public void EnableArrows(bool com)
    {
        WeaponDescriptionArrowLeft.IsVisible = com;
        WeaponDescriptionArrowRight.IsVisible = com;
    }
    
    /// <summary>
    /// Exits the change-or-upgrade screen and shows what the next rank adds. Ranks 0, 1 and 2 read
    /// UpgradeEffectArray1, 2 and 3, and each entry becomes a "- " line of the localised "UPGRADE_"
    /// text.
    /// </summary>
    private void UpgradeSelected()
    {
        ChangeOrUpgradePanel.ExitPanel(Vector2.left);
        UpgradeRequirementPanel.ExitPanel(Vector2.right);
        EnableWeaponDescriptionPanel(false);
        //Create Panel to show the Upgrade Effect
        string UpgradeEffect = XMLReader.GetText("LABEL_UpgradeEffect") + ":";
        string[] effectArray = null;
        switch (ChosenWeaponData.Rank)
        {
            case (0):
                effectArray = ChosenWeaponData.BaseData.UpgradeEffectArray1;
                break;
            case (1):
                effectArray = ChosenWeaponData.BaseData.UpgradeEffectArray2;
                break;
            case (2):
                effectArray = ChosenWeaponData.BaseData.UpgradeEffectArray3;
                break;
            default:
                break;
        }

        foreach (string effect in effectArray)
        {
            UpgradeEffect = UpgradeEffect + "\n- " + XMLReader.GetText("UPGRADE_" + effect);
        }

        UpgradeEffectPanel = CreateInfoPanel(UISystem.transform, new Vector2(0f, 190f), AnchorMiddle);
        UpgradeEffectPanel.SetupInfoPanel(550f, 160f, null, null, true);
        UpgradeEffectPanel.SetText(UpgradeEffect);
        UpgradeEffectPanel.Open();
        UpgradeEffectPanel.gameObject.name = "Upgrade Effect Panel";

        // With enough materials the panel offers Yes and No; without them it offers only OK. Back,
        // No and OK all lead to CancelUpgradeConfirm.
        bool hasMaterials = HasUpgradeMaterials;
        ConfirmationPanel = CreateMenuPanel(UISystem.transform, new Vector2(0f, -180f), AnchorMiddle, true, CancelUpgradeConfirm, ModuleDescriptionPanelWidth);
        // Create Are you sure you want to upgrade? text
        if (hasMaterials)
        {
            ConfirmationPanel.AddTextToPanel(UISystem.CreateText("LABEL_UPGRADE_CONFIRM", ConfirmationPanel.transform, Vector2.zero, AnchorTop, TextColourType.Red), -35f);
            // Create confirm button
            ConfirmationPanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Yes", ConfirmationPanel.transform, Vector2.zero, SelectUpgradeConfirm));
            // Create cancel button
            ConfirmationPanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_No", ConfirmationPanel.transform, Vector2.zero, CancelUpgradeConfirm));
        }
        else
        {
            ConfirmationPanel.AddTextToPanel(UISystem.CreateText("LABEL_UPGRADE_FAIL", ConfirmationPanel.transform, Vector2.zero, AnchorTop, TextColourType.Red), -35f);
            // Create cancel button
            ConfirmationPanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_OK", ConfirmationPanel.transform, Vector2.zero, CancelUpgradeConfirm));
        }
        ConfirmationPanel.Open();
    }

    /// <summary>
    /// Uses the held amounts without the clamping the requirement panel applies for display. It
    /// returns false at the first resource that falls short of its cost, and true when every cost
    /// is met or the cost list is empty.
    /// </summary>
    private bool HasUpgradeMaterials
    {
        get
        {
            foreach (UpgradeCostData cost in ChosenWeaponData.UpgradeCostArray[ChosenWeaponData.Rank])
            {
                int heldAmount = 0;
                switch (cost.ResourceItemType)
                {
                    case (ResourceItemType.BloodMetal):
                        heldAmount = CurrentGameData.TrueBloodMetal;
                        break;
                    case (ResourceItemType.BloodOfValfaris):
                        heldAmount = CurrentGameData.BloodOfValfaris;
                        break;
                }

                if (heldAmount < cost.Amount)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Passes ChosenWeaponData to a new UpgradeSequence. The change-or-upgrade menu is rebuilt only
    /// when the sequence calls UpgradeSequenceFinishedFunction.
    /// </summary>
    private void SelectUpgradeConfirm()
    {
        ConfirmationPanel.Close();
        UpgradeEffectPanel.Close();
        GameObject upgradeSequenceObj = Instantiate(Stage.ReferenceHolder.UpgradeSequenceObj);
        UpgradeSequence upgradeSequence = upgradeSequenceObj.GetComponent<UpgradeSequence>();
        upgradeSequence.Go(RunnerStage, UpgradeSequenceFinishedFunction, ChosenWeaponData);
    }

    private void UpgradeSequenceFinishedFunction()
    {
        CreateChangeOrUpgradeMenu(ReturnToWeaponOptionType.FromUpgradeMenu);
    }

    /// <summary>
    /// Closes both panels and rebuilds the change-or-upgrade list with the cursor back on Upgrade.
    /// </summary>
    private void CancelUpgradeConfirm()
    {
        ConfirmationPanel.Close();
        UpgradeEffectPanel.Close();
        CreateChangeOrUpgradeMenu(ReturnToWeaponOptionType.FromUpgradeMenu);
    }

    /// <summary>
    /// Builds a quantity picker with one inner option per Blood of Valfaris unit, labelled 1 to N.
    /// A "/ N" text sits beside the value, and a strip below shows the Blood Metal the choice
    /// yields. Back and cancel both lead to CancelBloodShatterSelection.
    /// </summary>
    private void BloodShatterSelected()
    {
        ChangeOrUpgradePanel.ExitPanel(Vector2.left);
        if (UpgradeRequirementPanel != null)
        {
            UpgradeRequirementPanel.ExitPanel(Vector2.right);
        }
        EnableWeaponDescriptionPanel(false);
        float leftRightOffset = WeaponInventoryPanelWidth;
        float backOptionHeightY = 230f;
        BloodShatterPanel = CreateMenuPanel(UISystem.transform, new Vector2(0f, 0), AnchorMiddle, true, CancelBloodShatterSelection, WeaponInventoryPanelWidth);
        BloodShatterPanel.gameObject.name = "Blood Shatter Panel";
        float oldTextPosSidewaysOffset = 70f;
        PanelOption arrowOption = CreatePanelOption("OP_ShatterBoV", BloodShatterPanel.transform, Vector2.zero, new Vector2(leftRightOffset, 110f));
        arrowOption.ConvertToArrowOption(oldTextPosSidewaysOffset, true, true, ShatterSelected, true);
        BloodShatterPanel.AddMenuOptionToPanelAsList(arrowOption);
        arrowOption.SetPosition(new Vector2(0f, backOptionHeightY));

        // Labels start at 1 while the option indices start at 0. ShatterTotalSelected and
        // ShatterSelected both add 1 to the index they receive.
        for (int i = 0; i < CurrentGameData.BloodOfValfaris; i++)
        {
            string quantityStr = (i + 1).ToString();
            arrowOption.AddArrowOption(new InnerOptionData(quantityStr, FontSizeType.Large, ShatterTotalSelected));
        }
        arrowOption.ArrowText.SetColour(TextColourType.Orange);
        arrowOption.ArrowText.TextMesh.alignment = TextAlignmentOptions.MidlineRight;
        string totalString = "/ " + CurrentGameData.BloodOfValfaris.ToString();
        UIText bovCapacityText = UISystem.CreateText(null, arrowOption.transform, new Vector2(arrowOption.ArrowText.Position.x + 12f, arrowOption.ArrowText.Position.y), AnchorMiddle, TextColourType.Red);
        bovCapacityText.TextMesh.text = totalString;
        bovCapacityText.TextMesh.alignment = TextAlignmentOptions.MidlineLeft;

        float yPos = backOptionHeightY - 90f;
        BloodShatterInfoPanel = CreateInfoPanel(BloodShatterPanel.transform.transform, new Vector2(0f, yPos), AnchorMiddle);
        BloodShatterInfoPanel.SetSize( new Vector2(WeaponInventoryPanelWidth, 70f));
        BloodShatterInfoPanel.SetText(null, null);
        BloodShatterInfoPanel.gameObject.name = "Resultant Blood Metal Panel";

        BloodShatterPanel.EntryDir = Vector2.down;
        BloodShatterPanel.Enter();

        BloodShatterInfoPanel.EntryDir = Vector2.down;
        BloodShatterInfoPanel.Enter();

        string resultantBloodMetalStr = XMLReader.GetText("BSHATTER_ResultantBM") + ":";
        UIText resultantBloodMetal = UISystem.CreateText(null, BloodShatterInfoPanel.transform, new Vector2(-200f, 0f), AnchorMiddle, TextColourType.Red);
        resultantBloodMetal.TextMesh.text = resultantBloodMetalStr;
        resultantBloodMetal.TextMesh.alignment = TextAlignmentOptions.MidlineLeft;

        switch (CurrentGameData.LanguageCurrent)
        {
            case (LanguageType.Spanish):
            case (LanguageType.Japanese):
            case (LanguageType.Portuguese):
            case (LanguageType.BrazilianPortuguese):
                resultantBloodMetal.SetFontSize(FontSizeType.BetweenSmallAndNormal);
                break;
            case (LanguageType.Russian):
            case (LanguageType.Ukrainian):
                resultantBloodMetal.TextMesh.fontSize = 26;
                break;
        }

        BloodMetalResultTotalText = UISystem.CreateText(null, BloodShatterInfoPanel.transform, new Vector2(200f, 0f), AnchorMiddle, TextColourType.Orange);
        BloodMetalResultTotalText.TextMesh.alignment = TextAlignmentOptions.MidlineRight;
        BloodMetalResultTotalText.SetFontSize(FontSizeType.Large);

        // Starts on the first entry, a quantity of 1.
        arrowOption.SetOptionArrowCurrent(0);

        PanelOption backOption = CreatePanelOption("OP_Back", BloodShatterPanel.transform, Vector2.zero, new Vector2(250f, 65f), CancelBloodShatterSelection);
        backOption.name = "Go Back Panel Option";
        backOption.Text.TextMesh.alignment = TextAlignmentOptions.Midline;
        backOption.Text.SetPosition(Vector2.zero);

        BloodShatterPanel.AddMenuOptionToPanelAsList(backOption);
        backOption.SetPosition(new Vector2(0f, ModuleDescriptionPanelOnY));
        backOption.EntryDir = Vector2.up;
        backOption.Enter();

        BloodShatterPanel.Open(false);
    }

    /// <summary>
    /// Treats its argument as a zero-based index. For example, index 2 means 3 units, so the total
    /// shown is the conversion rate times 3.
    /// </summary>
    private void ShatterTotalSelected(int quantity)
    {
        quantity++;
        BloodMetalResultTotalText.TextMesh.text = (Constants.Upgrade.BloodOfValfarisToBloodMetalConversionRate * quantity).ToString();
    }

    private void CancelBloodShatterSelection()
    {
        BloodShatterPanel.Close();
        BloodShatterInfoPanel.Exit();
        CreateChangeOrUpgradeMenu(ReturnToWeaponOptionType.FromBloodShatterMenu);
    }

    /// <summary>
    /// i is zero-based like the label list. The quantity is stored for
    /// ConvertBloodOfValfarisConfirm, and the confirm text lists both the units spent and the Blood
    /// Metal gained, for example 3 units giving 3 times the conversion rate.
    /// </summary>
    private void ShatterSelected(int i)
    {
        int bloodOfValfarisQuantity = i + 1;
        BloodOfValfarisQuantity = bloodOfValfarisQuantity;
        int resultantBloodMetal = bloodOfValfarisQuantity * Constants.Upgrade.BloodOfValfarisToBloodMetalConversionRate;
        BloodShatterPanel.Close();
        BloodShatterInfoPanel.Exit();

        BloodShatterConfirmInfoPanel = CreateInfoPanel(UISystem.transform, new Vector2(0f, 210f), AnchorMiddle);
        BloodShatterConfirmInfoPanel.SetSize(new Vector2(WeaponInventoryPanelWidth, 160f));
        BloodShatterConfirmInfoPanel.SetText(null, null);
        BloodShatterConfirmInfoPanel.gameObject.name = "Confirm Shattering Panel";

        BloodShatterConfirmInfoPanel.EntryDir = Vector2.down;
        UIText resultantBloodMetalText = UISystem.CreateText(null, BloodShatterConfirmInfoPanel.transform, new Vector2(0f, 0f), AnchorMiddle, TextColourType.White);
        string displayMessage = "<color=#ffe71c>" + bloodOfValfarisQuantity.ToString() + "</color>" + " x " + XMLReader.GetText("ITEM_BloodOfValfaris") + "\n" + XMLReader.GetText("BSHATTER_Shatter") + "\n" + "<color=#ffe71c>" + resultantBloodMetal.ToString() + "</color>" + " x " + XMLReader.GetText("ITEM_BloodMetal");
        resultantBloodMetalText.TextMesh.text = displayMessage;
        BloodShatterConfirmInfoPanel.UIElementList.Add(resultantBloodMetalText);

        ConfirmationPanel = CreateMenuPanel(UISystem.transform, new Vector2(0f, -180f), AnchorMiddle, true, CancelBloodShatterConfirm, 440f);
        ConfirmationPanel.AddTextToPanel(UISystem.CreateText("BSHATTER_Confirm", ConfirmationPanel.transform, Vector2.zero, AnchorTop, TextColourType.Red), -35f);
        // Create confirm button
        ConfirmationPanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Yes", ConfirmationPanel.transform, Vector2.zero, ConvertBloodOfValfarisConfirm));
        // Create cancel button
        ConfirmationPanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_No", ConfirmationPanel.transform, Vector2.zero, CancelBloodShatterConfirm));
        ConfirmationPanel.Open();
        BloodShatterConfirmInfoPanel.Enter();
    }

    /// <summary>
    /// Returns to the change-or-upgrade list with the cursor on the shatter option.
    /// </summary>
    private void CancelBloodShatterConfirm()
    {
        ConfirmationPanel.Close();
        BloodShatterConfirmInfoPanel.Exit();
        CreateChangeOrUpgradeMenu(ReturnToWeaponOptionType.FromBloodShatterMenu);
    }

    /// <summary>
    /// Runs the BloodShatterSequence with the stored quantity. The menu is rebuilt only when the
    /// sequence calls BloodShatterFinishedFunction.
    /// </summary>
    private void ConvertBloodOfValfarisConfirm()
    {
        ConfirmationPanel.Close();
        BloodShatterConfirmInfoPanel.Exit();
        GameObject bloodShatterSequenceObj = Instantiate(Stage.ReferenceHolder.BloodShatterSequenceObj);
        BloodShatterSequence bloodShatterSequence = bloodShatterSequenceObj.GetComponent<BloodShatterSequence>();
        bloodShatterSequence.Go(RunnerStage, BloodShatterFinishedFunction, BloodOfValfarisQuantity);
    }

    private void BloodShatterFinishedFunction()
    {
        CreateChangeOrUpgradeMenu(ReturnToWeaponOptionType.FromBloodShatterMenu);
    }

    /// <summary>
    /// Copies the seen flag only when it is true, so this never clears a flag that was already
    /// saved. It also destroys the weapon description panel's object and removes all lines.
    /// </summary>
    public override void Close()
    {
        base.Close();
        UISystem.MenuCurrent = null;
        UISystem.MenuBusy = false;
        if (HasSeenPowerUpWindowDescriptionPrivate)
        {
            CurrentGameData.HasSeenPowerUpWindowDescription = true;
        }
        Destroy(WeaponDescriptionPanel.gameObject);
        UISystem.RemoveAllLines();
    }

    /// <summary>
    /// Back behaviour depends on MenuState; the None state does nothing.
    /// </summary>
    protected override void BackButtonPressed()
    {
        switch (MenuState)
        {
            case (LandingPadMenuState.Loadout):
                // On the loadout screen, back does not leave. It moves the cursor to Launch, and
                // does nothing if Launch is already highlighted.
                if (LaunchOption != null && !LaunchOption.IsHighlighted)
                {
                    BasePanel.SetOptionSlot2D(new Vector2Int(1, 1));
                }
                break;
            case (LandingPadMenuState.ChangeOrUpgrade):
                ChangeOrUpgradePanel.ExitPanel(Vector2.left);
                if (UpgradeRequirementPanel != null)
                {
                    UpgradeRequirementPanel.ExitPanel(Vector2.right);
                }
                EnableWeaponDescriptionPanel(false);
                // firstTime defaults to false, so the cursor returns to the weapon that was
                // chosen.
                CreateChangeLoadoutMenu();
                break;
            case (LandingPadMenuState.WeaponInventory):
                // The panel's ClosedFunction, WeaponInventoryClosed, rebuilds the earlier screen.
                WeaponInventoryPanel.ExitPanel(Vector2.right);
                break;
            case (LandingPadMenuState.ModuleInventory):
                // The panel's ClosedFunction, RestoreLoadoutMenuFromModuleInventory, brings the
                // loadout options back.
                ModuleInventoryPanel.ExitPanel(Vector2.left);
                EnableModuleDescriptionPanel(false);
                break;
            default:
                break;
        }
    }
}
