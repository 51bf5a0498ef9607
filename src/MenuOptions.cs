/*
 * Builds the options list: Sound, Controls, Display, Language when the release mode allows it, a
 * debug-only achievement reset, then Back. Each submenu handler saves the cursor in
 * OptionCurrentMemory before opening. CreateMenu with useOptionCurrentMemory then reopens on the
 * same entry. Back returns to the title or pause menu depending on the scene.
 */
using UnityEngine;

public class MenuOptions : MenuBase
{
    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);
        BasePanel = CreateMenuPanel(UISystem.transform, Vector2.zero, AnchorMiddle, true, BackButtonPressed, MenuPanelDefaultWidth);
        BasePanel.AddTitleToPanel("OP_Options");                   
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Sound", BasePanel.transform, Vector2.zero, SoundPressed));
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Controls", BasePanel.transform, Vector2.zero, ControlsPressed));
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Display", BasePanel.transform, Vector2.zero, DisplayPressed));
        if(Stage.ReleaseModeData.CanChangeLanguage) BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Language", BasePanel.transform, Vector2.zero, LanguagePressed));
        BasePanel.AddOptionSpacing();
        if (Stage.IsDebug && ReleaseModeData.CanUnlockAchievements)
        {
            // Shown only when Stage.IsDebug is set and achievements can be unlocked. Its label is
            // a literal string rather than a text code.
            var resetAchievementOption = CreateMenuOption("", BasePanel.transform, Vector2.zero, RemoveAllAchievements);
            resetAchievementOption.Text.TextMesh.text = "Reset Achievements";
            resetAchievementOption.Text.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;
            BasePanel.AddMenuOptionToPanelAsList(resetAchievementOption);            
            BasePanel.AddOptionSpacing();
        } 
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed));
        if (useOptionCurrentMemory) BasePanel.OptionCurrentSlot1D = OptionCurrentMemory;
        BasePanel.Open(true);
    }   
    void SoundPressed()
    {
        // Remembers which entry was chosen so returning from the sound menu lands on it.
        OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
        UISystem.OpenMenu(MenuType.Sound, false);
    }
    void LanguagePressed()
    {
        OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
        UISystem.OpenMenu(MenuType.Language, false);
    }
    void ControlsPressed()
    {
        OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
        UISystem.OpenMenu(MenuType.Controls, false);
    }
    void DisplayPressed()
    {
        OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
        UISystem.OpenMenu(MenuType.Display, false);
    }
    /// <summary>
    /// Clears every achievement, then gives input back after 0.15 seconds without leaving the menu.
    /// </summary>
    void RemoveAllAchievements()
    {
        Stage.AchievementManager.ClearAllAchievements();
        RestoreMenuControl(0.15f);        
    }
    protected override void BackButtonPressed()
    {
        // Scene types other than Title and Stage match no case, so back does nothing there.
        switch(Stage.SceneType)
        {
            case SceneType.Title:                
                UISystem.OpenMenu(MenuType.Title, true);
            break;
            case SceneType.Stage:
                UISystem.OpenMenu(MenuType.Pause, true);
            break;
        }
    }
}
