/*
 * Lets the player choose a save slot to start, continue, start new game plus on, or erase. The
 * flow runs through a three-state NewGameMenuState machine. CreateBaseMenu stacks one
 * SaveSlotPanel per slot in BasePanel, and OpenOptionPanel then adds Erase and Back beneath them.
 * The public slot handlers and BackButtonPressed branch on MenuState. Erasing runs through
 * EraseFilePressed, FileSelectedToBeErased, FileErasedConfirm and RoutineEraseFile. That last step
 * reopens the option panel, which sets the state back to Continue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuNewGame : MenuBase
{
    const float OptionPanelY = -200f;

    /// <summary>
    /// In Continue, a press starts or loads a game. In Erase, a slot press picks a file to erase.
    /// EraseConfirm means the yes/no panel is open.
    /// </summary>
    protected enum NewGameMenuState
    {
        Continue,
        Erase,
        EraseConfirm
    }
    List<SaveSlotPanel> SaveSlotList                                                { get; set; }
    MenuPanel OptionPanel                                                           { get; set; }
    MenuPanel EraseConfirmationPanel                                                { get; set; }
    MenuPanel TutorialPanel                                                         { get; set; }
    MenuOption EraseFileOption                                                      { get; set; }
    MenuOption BackOption                                                           { get; set; }
    protected UIText TitleText                                                      { get; set; }
    protected NewGameMenuState MenuState                                            { get; set; }
    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);
        CreateBaseMenu(useOptionCurrentMemory);
    }
    /// <summary>
    /// Slot panels are added to BasePanel first, in order from 0 upward. BasePanel's cursor index
    /// therefore doubles as the save slot index, and FileErasedConfirm relies on this.
    /// </summary>
    protected virtual void CreateBaseMenu(bool useOptionCurrentMemory)
    {
        SaveSlotList = new List<SaveSlotPanel>();
        BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(0, 170f), AnchorMiddle, true, BackButtonPressed, MenuPanelDefaultWidth);
        TitleText = UISystem.CreateText("HE_EraseFile", BasePanel.transform.parent, new Vector2(0f, 260f), AnchorMiddle, TextColourType.Red);
        TitleText.IsVisible = false;
        var pos = Vector2.zero;
        var spacing = 110f;
        // Each slot sits 110 units below the one before it: slot 0 at y 0, slot 1 at -110, slot 2
        // at -220, all inside BasePanel.
        for (var i = 0; i < Constants.Save.SaveSlotTotal; i++)
        {
            var saveSlotPanel = new SaveSlotPanel();
            saveSlotPanel.PanelOption = CreatePanelOption(null, BasePanel.transform, pos, Vector2.zero, null);
            BasePanel.AddMenuOptionToPanel(saveSlotPanel.PanelOption);
            saveSlotPanel.Initiate(this, UISystem);
            SaveSlotList.Add(saveSlotPanel);
            saveSlotPanel.Refresh(i);
            pos -= new Vector2(0f, spacing);
        }
        BasePanel.Open(false);
        if (useOptionCurrentMemory) BasePanel.OptionCurrentSlot1D = OptionCurrentMemory;
        OpenOptionPanel();
        UISystem.CreateMenuBackground(0f, 0.2f);
    }
    /// <summary>
    /// Runs on creation and again after leaving erase mode. Each run builds a fresh option panel
    /// and resets MenuState to Continue.
    /// </summary>
    void OpenOptionPanel()
    {
        MenuState = NewGameMenuState.Continue;
        OptionPanel = CreateMenuPanel(UISystem.transform, new Vector2(0, OptionPanelY), AnchorMiddle, true, BackButtonPressed, MenuPanelDefaultWidth);
        OptionPanel.name = "Option Panel";
        // Erase is unselectable when every slot is still a NewGame file, since there is nothing to
        // erase. This is recomputed after each erase.
        bool allSlotsEmpty = true;
        foreach (var file in SaveSlotList)
        {
            if (file.FileType != SaveSlotFileType.NewGame) allSlotsEmpty = false;
        }
        EraseFileOption = CreateMenuOption("OP_EraseFile", OptionPanel.transform, Vector2.zero, EraseFilePressed);
        if(allSlotsEmpty) EraseFileOption.IsSelectable = false;
        BackOption = CreateMenuOption("OP_Back", OptionPanel.transform, Vector2.zero, BackButtonPressed);
        OptionPanel.AddMenuOptionToPanelAsList(EraseFileOption);
        OptionPanel.AddMenuOptionToPanelAsList(BackOption);
        // The options stay visually in OptionPanel but move from its navigation list into
        // BasePanel's. The cursor then runs from the last save slot straight onto Erase and Back.
        OptionPanel.MenuOptionList1D.Clear();
        BasePanel.MenuOptionList1D.Add(EraseFileOption);
        BasePanel.MenuOptionList1D.Add(BackOption);
        OptionPanel.Open(true);
    }
    public void NewGamePressed(int slot)
    {
        // Stores the cursor so this menu can reopen on the same slot when returning from the
        // difficulty menu.
        OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
        switch (MenuState)
        {
            case NewGameMenuState.Continue:                
                    var menuDifficulty = UISystem.MenuDictionary[MenuType.ChooseDifficulty].GetComponent<MenuChooseDifficulty>();
                    menuDifficulty.SaveSlot = slot;
                    UISystem.OpenMenu(MenuType.ChooseDifficulty, false);                
                break;
            // A NewGame slot has no file to erase, so the press only gives control back.
            case NewGameMenuState.Erase:
                    RestoreMenuControl(0.05f);
                break;
        }
    }
    public void ContinueGamePressed(int slot)
    {
        switch (MenuState)
        {
            case NewGameMenuState.Continue:              
                    Stage.ContinueGame(slot);
                break;
            case NewGameMenuState.Erase:
                    FileSelectedToBeErased(slot);
                break;
        }
    }
    public void NewGamePlusPressed(int slot)
    {
        OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
        switch (MenuState)
        {
            case NewGameMenuState.Continue:
                var newGamePlus = UISystem.MenuDictionary[MenuType.StartNewGamePlus].GetComponent<MenuStartNewGamePlus>();
                newGamePlus.SaveSlot = slot;
                // If the slot's data loads, the next cycle is the current one plus one;
                // NewGameCurrent 2 gives NewGameNext 3. Otherwise the menu opens with the values
                // it already held.
                if (GameSaver.CheckGameData(slot, out var gameData))
                {
                    newGamePlus.NewGameNext = gameData.NewGameCurrent + 1;
                    newGamePlus.GameDataForNewGamePlus = gameData;
                }
                UISystem.OpenMenu(MenuType.StartNewGamePlus, true);              
            break;
            case NewGameMenuState.Erase:
                FileSelectedToBeErased(slot);
            break;
        }
    }
    /// <summary>
    /// Enters erase mode. The cursor moves to slot 0, and Erase and Back leave the navigation list
    /// so only save slots can be chosen.
    /// </summary>
    void EraseFilePressed()
    {
        MenuState = NewGameMenuState.Erase;
        TitleText.IsVisible = true;
        BasePanel.SetOptionSlot1D(0);
        BasePanel.MenuOptionList1D.Remove(EraseFileOption);
        BasePanel.MenuOptionList1D.Remove(BackOption);
        OptionPanel.Close();
        RestoreMenuControl(0f);
    }
    void FileSelectedToBeErased(int slot)
    {
        MenuState = NewGameMenuState.EraseConfirm;
        TitleText.IsVisible = false;
        EraseConfirmationPanel = CreateMenuPanel(UISystem.transform, new Vector2(0, OptionPanelY), AnchorMiddle, true, BackButtonPressed, MenuPanelDefaultWidth);
        EraseConfirmationPanel.name = "Erase Confirmation Panel";
        EraseConfirmationPanel.AddTextToPanel(UISystem.CreateText("LABEL_EraseFileConfirm", EraseConfirmationPanel.transform, Vector2.zero, AnchorTop, TextColourType.Red), -35f);
        var optionYes = CreateMenuOption("OP_Yes", EraseConfirmationPanel.transform, Vector2.zero, FileErasedConfirm);
        optionYes.SelectedSound = SoundPlayer.CommonSounds.UIDeleteSave;
        EraseConfirmationPanel.AddMenuOptionToPanelAsList(optionYes);
        EraseConfirmationPanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_No", EraseConfirmationPanel.transform, Vector2.zero, BackButtonPressed));
        // The cursor starts on the second option, No.
        EraseConfirmationPanel.OptionCurrentSlot1D = 1;
        EraseConfirmationPanel.Open(true);
    }
    void FileErasedConfirm()
    {
        // Only the slots remain in BasePanel's list during erase mode, so the cursor index is the
        // slot index.
        var slot = BasePanel.OptionCurrentSlot1D;
        // Overwrites the slot with fresh data, then Refresh redraws that panel from the new data.
        GameSaver.SaveFreshGameData(slot);
        var saveSlotPanel = SaveSlotList[slot];
        saveSlotPanel.Refresh(slot);
        saveSlotPanel.PanelOption.Shake(new ShakeInstruction(18f, 0.3f, false, false));
        EraseConfirmationPanel.Close();
        StartCoroutine(RoutineEraseFile());
    }
    IEnumerator RoutineEraseFile()
    {
        yield return new WaitForSeconds(0.3f);
        OpenOptionPanel();
        RestoreMenuControl(0.1f);
    }
    public override void Close()
    {
        base.Close();
        // TitleText is parented to BasePanel's parent rather than to a panel, so it is destroyed
        // here separately. The check skips it if it is already gone.
        if (TitleText) Destroy(TitleText.gameObject);
    }
    protected override void BackButtonPressed()
    {
        // Back steps one state outward: EraseConfirm goes to Erase, Erase goes to Continue, and
        // Continue leaves for the title menu.
        switch (MenuState)
        {
            case NewGameMenuState.Continue:
                UISystem.RemoveMenuBackground();
                UISystem.OpenMenu(MenuType.Title, true);
            break;
            case NewGameMenuState.Erase:                
                TitleText.IsVisible = false;           
                OpenOptionPanel();
                RestoreMenuControl(0.1f);
            break;
            case NewGameMenuState.EraseConfirm:
                MenuState = NewGameMenuState.Erase;
                EraseConfirmationPanel.Close();
                TitleText.IsVisible = true;
                RestoreMenuControl(0.1f);                
            break;
        }
    }
}
