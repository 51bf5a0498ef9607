/*
 * Builds the title screen menu on the Title component. The title sprite and a cloud background
 * appear near the title's position tag, and a panel lists Begin, Options, a wishlist entry when
 * the release data has links, and Quit. Begin and Options hide the sprite and store the
 * highlighted slot in OptionCurrentMemory, so reopening with useOptionCurrentMemory restores it.
 * Begin routes by the limited stage mode, and Close fades the background along with the panel.
 */
using UnityEngine;

public class MenuTitle : MenuBase
{
    private const float MenuBackgroundFadeInDuration = 0.32f;

    private Title Title { get; set; }

    private UIImage MenuBackground { get; set; }

    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        Title = Stage.GetComponent<Title>();
        Title.EnableTitleSprite(true, 0.22f);

        base.CreateMenu(useOptionCurrentMemory);

        // Placed 120 right and 25 up from the menu position tag, the same point the panel uses, so
        // the cloud sits offset from the options.
        MenuBackground = UISystem.CreateUIElement(UISystem.CloudMenuBackgroundObj, UISystem.transform,
            Title.MenuPositionTag.anchoredPosition + new Vector2(120f, 25f), new Vector2(0.5f, 0.5f)).GetComponent<UIImage>();
        MenuBackground.FadeIn(MenuBackgroundFadeInDuration, false);

        BasePanel = CreateMenuPanel(UISystem.transform,
            Title.MenuPositionTag.anchoredPosition, AnchorMiddle,
            true, BackButtonPressed, MenuPanelDefaultWidth);

        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Begin", BasePanel.transform, Vector2.zero, BeginPressed));
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Options", BasePanel.transform, Vector2.zero, OptionsPressed));

        // This option exists only when links are present, so the slot index of Quit, and a
        // remembered slot pointing at it, shifts by one.
        if (Stage.Persistence.ReleaseModeData.HasWishlistLinks)
        {
            BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_SteamWishlist", BasePanel.transform, Vector2.zero, SteamWishlistPressed));
        }

        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Quit", BasePanel.transform, Vector2.zero, QuitPressed));

        if (useOptionCurrentMemory)
        {
            BasePanel.OptionCurrentSlot1D = OptionCurrentMemory;
        }

        foreach (var option in BasePanel.MenuOptionList1D)
        {
            option.Text.SetColour(TextColourType.Orange, true);
        }

        BasePanel.Open(false);
    }

    private void BeginPressed()
    {
        // close the title and title menu
        Title.EnableTitleSprite(false, 0.22f);

        OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;

        // Off leads to a new game; each other handled mode opens its own selection menu instead.
        switch (ReleaseModeData.LimitedStageMode)
        {
            case LimitedStageType.Off:

                // UnlockProgress 1 is raised to 2 and saved before the Unlock screen opens, so a
                // later Begin with 2 goes straight to New Game; the Unlock screen's Continue opens
                // New Game too.
                if (CurrentGameData.UnlockProgress == 1)
                {
                    // player is ready for new game plus unlock
                    // set unlock progess to just purchased           
                    CurrentGameData.UnlockProgress = 2;

                    GameSaver.SaveGame(SaveType.OverallProgress);
                    UISystem.OpenMenu(MenuType.Unlock, false);
                    return;
                }

                UISystem.OpenMenu(MenuType.NewGame, false);

                break;

            case LimitedStageType.CanChooseFromLimitedSelection:
                UISystem.OpenMenu(MenuType.ChooseDemoLevel, false);
                break;

            case LimitedStageType.Stage2Only:
                UISystem.OpenMenu(MenuType.ChooseDifficulty, false);
                break;
        }
    }

    private void OptionsPressed()
    {
        // close the title and title menu
        Title.EnableTitleSprite(false, 0.22f);

        OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;

        UISystem.OpenMenu(MenuType.Options, false);
    }

    private void QuitPressed()
    {
        Stage.JumpToScene(-1, FadeSpeedType.Normal, true, true);
    }

    protected override void BackButtonPressed()
    {
        // do nothing
        // perosn will quit from here using the quit option
    }

    public override void Close()
    {
        MenuBackground.FadeOut(MenuBackgroundFadeInDuration, true, false);

        base.Close();
    }
}
