/*
 * Lists the stages that the release mode allows as selectable options under a title, plus a Back
 * option. Picking a stage records it as the initial demo level and opens the difficulty menu.
 */
using TMPro;
using UnityEngine;

public class MenuChooseDemoLevel : MenuNewGame
{
    protected override void CreateBaseMenu(bool useOptionCurrentMemory)
    {
        //Create Menu
        // Panel
        Vector2 panelPos = new Vector2(0f, 110f);
        BasePanel = CreateMenuPanel(UISystem.transform, panelPos, AnchorMiddle, true, BackButtonPressed, MenuPanelDefaultWidth);

        TitleText = UISystem.CreateText("HE_ChooseStage", BasePanel.transform.parent, panelPos + new Vector2(0f, 100f), AnchorMiddle, TextColourType.Red);
        BasePanel.UIElementList.Add(TitleText);

        MenuState = NewGameMenuState.Continue;

        //Create options
        Vector2 startPos = Vector2.zero;
        float spaceBetween = 120f;

        // Stages run from StageLimitMin to StageLimitMax inclusive. With 2 and 4, count is 3 and
        // the options get ids 2, 3 and 4, each 120 units below the last.
        int offset = ReleaseModeData.StageLimitMin;
        int count = ReleaseModeData.StageLimitMax - ReleaseModeData.StageLimitMin + 1;
        for (int i = 0; i < count; i++)
        {
            int id = i + offset;
            PanelOption option = CreatePanelOption(null, BasePanel.transform, startPos, new Vector2(440f, spaceBetween));
            option.Id = id;
            option.SelectedFunctionInt = LevelSelected;
            // The text shows the stage number, then a localized name looked up for that stage.
            option.Text.TextMesh.text = "Stage " + id.ToString() + "\n" + XMLReader.GetText(Constants.Scenes.GetTextCodeForStage((StageType)id));
            option.Text.TextMesh.alignment = TextAlignmentOptions.MidlineLeft;
            option.Text.SetPosition(new Vector2(-160f, 0f));
            BasePanel.AddMenuOptionToPanel(option);

            startPos -= new Vector2(0f, spaceBetween);
        }

        PanelOption back = CreatePanelOption("OP_Back", BasePanel.transform, new Vector2(0f, -290f), new Vector2(300f, 70f), BackButtonPressed);
        back.Text.SetPosition(Vector2.zero);
        BasePanel.AddMenuOptionToPanel(back);

        BasePanel.Open(false);
        if (useOptionCurrentMemory)
        {
            // The remembered value is the 0-based option position, which LevelSelected derives
            // from the id.
            BasePanel.OptionCurrentSlot1D = OptionCurrentMemory;
        }

        // Create Menu Background
        UISystem.CreateMenuBackground(0f, 0.2f);
    }

    void LevelSelected(int id)
    {
        // Resets the difficulty menu's SaveSlot to 0 before that menu opens.
        UISystem.MenuDictionary[MenuType.ChooseDifficulty].GetComponent<MenuChooseDifficulty>().SaveSlot = 0;
        CurrentGameData.InitialDemoLevel = (StageType)id;
        // Subtracting the minimum turns the id back into its list position: id 3 with a minimum of
        // 2 gives 1.
        OptionCurrentMemory = id - ReleaseModeData.StageLimitMin;

        UISystem.OpenMenu(MenuType.ChooseDifficulty, false);
    }

    protected override void BackButtonPressed()
    {
        base.BackButtonPressed();
    }
}
