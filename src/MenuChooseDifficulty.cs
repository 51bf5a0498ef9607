/*
 * Offers Easy, Normal and Hard, plus a one-hit option when available, and describes the
 * highlighted choice in an info panel with an icon. Choosing hands the save slot and difficulty to
 * MenuStartTutorial and closes both panels. The panel's ClosedFunction, swapped before closing,
 * decides what follows. Difficulties below Hard lead to the intro scene or the start tutorial
 * depending on release mode. Hard and one-hit jump to the intro scene, and Back returns to the
 * menu that fits the release mode.
 */
using UnityEngine;

public class MenuChooseDifficulty : MenuBase
{
    /// <summary>
    /// Set from outside before this menu opens, and passed on to MenuStartTutorial when a
    /// difficulty is chosen.
    /// </summary>
    public int SaveSlot { get; set; }

    private DifficultyType ChosenDifficulty { get; set; }
    private InfoPanel DifficultyInfoPanel { get; set; }
    /// <summary>
    /// Indexed by option id, so its order must match difficultyCodeArr and the sprite array used on
    /// highlight.
    /// </summary>
    private string[] DifficultyDesStr { get; set; }
    private UIImage DifficultyIcon { get; set; }

    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);

        //Define Des
        DifficultyDesStr = new string[]
        {
            "<smallcaps>"+ XMLReader.GetText("LABEL_Easy_TYPE") +"</smallcaps>" + "\n" + XMLReader.GetText("LABEL_Easy_DES"),
            "<smallcaps>" + XMLReader.GetText("LABEL_Normal_TYPE") + "</smallcaps>" + "\n" + XMLReader.GetText("LABEL_Normal_DES"),
            "<smallcaps>" + XMLReader.GetText("LABEL_Hard_TYPE") + "</smallcaps>" + "\n" + XMLReader.GetText("LABEL_Hard_DES"),
            "<smallcaps>" + XMLReader.GetText("LABEL_OneHit_TYPE") + "</smallcaps>" + "\n" + XMLReader.GetText("LABEL_OneHit_DES"),
        };

        //Create Menu
        DifficultyType difficulty = DifficultyType.Normal;
        // When returning to this menu, the previously chosen difficulty is preselected instead of
        // Normal.
        if (useOptionCurrentMemory)
        {
            difficulty = ChosenDifficulty;
        }

        // Panel
        Vector2 panelPos = new Vector2(0f, 70f);
        BasePanel = CreateMenuPanel(UISystem.transform, panelPos, AnchorMiddle, true, BackButtonPressed, MenuPanelDefaultWidth);

        // Title
        BasePanel.AddTitleToPanel("HE_ChooseDifficulty", false, 485f);
        // Space
        BasePanel.AddOptionSpacing();
        string[] difficultyCodeArr = new string[]
        {
            "LABEL_Easy",
            "LABEL_Normal",
            "LABEL_Hard",
            "LABEL_OneHit",
        };
        int maxIndex = 3;
        // Without one-shot mode only ids 0 to 2 are created, so the one-hit label and description
        // are never used.
        if (CurrentGameData.OneShotModeAvailable)
            maxIndex = 4;

        for (int i = 0; i < maxIndex; i++)
        {
            MenuOption option = CreateMenuOption(difficultyCodeArr[i], BasePanel.transform, Vector2.zero);
            option.Id = i;
            option.SelectedFunctionInt = DifficultyChosen;
            option.HighlightedFunctionInt = DifficultyHighlighted;
            BasePanel.AddMenuOptionToPanelAsList(option);
        }
        // The same value also picks the description shown first in the info panel below.
        BasePanel.OptionCurrentSlot1D = (int)difficulty;

        BasePanel.AddOptionSpacing();
        // Back
        MenuOption back = CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed);
        back.HighlightedFunctionInt = BackOptionHighlighted;
        BasePanel.AddMenuOptionToPanelAsList(back);

        // Associate
        BasePanel.ClosedFunction = FinishedClosingToGoBack;

        // ClosedFunction defaults to going back. DifficultyChosen replaces it before closing, so
        // the same Close call leads elsewhere.
        BasePanel.Open(true);

        // Info Panel
        // Panel
        DifficultyInfoPanel = CreateInfoPanel(UISystem.transform.transform, new Vector2(0f, -180f), AnchorMiddle);
        DifficultyInfoPanel.SetupInfoPanel(600f, 120f, DifficultyDesStr[(int)difficulty]);

        // Icon
        DifficultyIcon = UISystem.CreateUISprite(null, DifficultyInfoPanel.transform, new Vector2(-230f, 0f), AnchorMiddle);
        DifficultyIcon.SetSize(new Vector2(128f, 128f));
        DifficultyIcon.IsVisible = false;
        DifficultyInfoPanel.UIElementList.Add(DifficultyIcon);

        DifficultyInfoPanel.name = "Difficulty Info Panel";
        DifficultyInfoPanel.PanelFinishedOpeningFunction = DifficultyInfoOpened;
        DifficultyInfoPanel.Open(true);
    }

    void DifficultyInfoOpened()
    {
        // Runs after the info panel opens, shifting and narrowing the text to leave room for the
        // icon at x = -230.
        DifficultyInfoPanel.Text.SetPosition(new Vector2(60f, -18f));
        DifficultyInfoPanel.Text.SetSize(new Vector2(435f, 0f));
    }

    protected override void BackButtonPressed()
    {
        // Closes both panels. Only BasePanel has a ClosedFunction set here, and that is what opens
        // the previous menu.
        DifficultyInfoPanel.Close();
        BasePanel.Close();
    }

    #region Menu Functions
    void DifficultyChosen(int id)
    {
        // Cleared first so that only the one-hit option (id 3) leaves it set. That option
        // otherwise plays as Hard.
        CurrentGameData.IsOneHitMode = false;
        switch (id)
        {
            case 0:
                ChosenDifficulty = DifficultyType.Easy;
                break;
            case 1:
                ChosenDifficulty = DifficultyType.Normal;
                break;
            case 2:
                ChosenDifficulty = DifficultyType.Hard;
                break;
            case 3:
                ChosenDifficulty = DifficultyType.Hard;
                CurrentGameData.IsOneHitMode = true;
                break;
        }
        MenuStartTutorial.SaveSlot = SaveSlot;
        MenuStartTutorial.ChosenDifficulty = ChosenDifficulty;

        // Difficulties below Hard go through the tutorial path, while Hard and the one-hit option
        // start the game directly.
        if (ChosenDifficulty < DifficultyType.Hard)
        {
            BasePanel.ClosedFunction = FinishedClosingGoToTutorial;
        }
        else
            BasePanel.ClosedFunction = FinishedClosingStartNewGame;

        DifficultyInfoPanel.Close();
        BasePanel.Close();
    }

    void DifficultyHighlighted(int id)
    {
        DifficultyIcon.IsVisible = true;
        // The id indexes the sprite and description arrays directly, which is why Back has its own
        // handler.
        DifficultyIcon.Image.sprite = UISystem.TextManager.DifficultySpriteArray[id];
        DifficultyInfoPanel.SetText(DifficultyDesStr[id]);
    }

    void BackOptionHighlighted(int id)
    {
        // Called with no argument when Back is highlighted, and the icon is hidden.
        DifficultyInfoPanel.SetText();
        DifficultyIcon.IsVisible = false;
    }
    #endregion

    void FinishedClosingToGoBack()
    {
        // The Back target follows the limited-stage mode: the full new-game menu, the demo stage
        // list, or the title screen.
        switch (Stage.ReleaseModeData.LimitedStageMode)
        {
            case LimitedStageType.Off:
                UISystem.OpenMenu(MenuType.NewGame, true);
                break;
            case LimitedStageType.CanChooseFromLimitedSelection:
                UISystem.OpenMenu(MenuType.ChooseDemoLevel, true);
                break;
            case LimitedStageType.Stage2Only:
                UISystem.OpenMenu(MenuType.Title, true);
                break;
        }
    }

    void FinishedClosingGoToTutorial()
    {
        // The intro scene plays when stages are unrestricted, or when the demo starts at Space.
        // Other cases open the start tutorial menu with its cutscene flag cleared.
        if (ReleaseModeData.LimitedStageMode == LimitedStageType.Off || (ReleaseModeData.LimitedStageMode == LimitedStageType.CanChooseFromLimitedSelection && CurrentGameData.InitialDemoLevel == StageType.Space))
        {
            Stage.JumpToScene(Constants.Scenes.Intro);
        }
        else
        {
            UISystem.MenuDictionary[MenuType.StartTutorial].GetComponent<MenuStartTutorial>().IsAtTheEndOfCutscene = false;
            UISystem.OpenMenu(MenuType.StartTutorial, false);
        }
    }

    void FinishedClosingStartNewGame()
    {
        Stage.JumpToScene(Constants.Scenes.Intro);
    }
}
