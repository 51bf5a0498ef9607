/*
 * Shows a newly collected module, then offers to equip it. RoutineNewItemDisplay animates the
 * image, name and description in timed stages and ends on a yes/no prompt. Yes equips into the
 * first free unlocked slot if there is one. Otherwise RoutineOpenReplaceMenu shifts the display
 * aside and lists the equipped slots so one can be overwritten. Every path ends in ContinueGame.
 * Equipping writes into the current game data's EquippedModules array and then refreshes the
 * player's module effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuNewModule : MenuModuleOrSpecialItem
{
    public ModuleData ModuleData { get; set; }
    private PlayerModuleManager ModuleManager                                       { get { return RunnerStage.Player.ModuleManager; } }
    List<ModulePanelOption> ModulePanelList                                         { get; set; }
    MenuPanel ReplaceModulePanel                                                    { get; set; }
    protected override bool SaveUponCollection                                      { get { return true; } }
    private ModuleType[] EquippedModules                                            { get { return Stage.CurrentGameData.EquippedModules; } set { Stage.CurrentGameData.EquippedModules = value; } }
    protected override IEnumerator RoutineNewItemDisplay()
    {
        // open
        Fader = UISystem.CreateFader(new FaderData(FaderColour.NavyBlue, 0f, 0.125f, 0.15f, false));
        UIElementList = new List<UIElement>();
        float glowSize = 1f;
        ModuleHolder = UISystem.CreateInvisiblePanel(UISystem.transform, new Vector2(0f, 160), AnchorMiddle);        
        ItemAcquiredText = UISystem.CreateText("LABEL_NewModule", ModuleHolder.transform, new Vector2(0, 80f), AnchorMiddle, TextColourType.White);
        var nameText = UISystem.CreateText(ModuleData.NameCode, ModuleHolder.transform, new Vector2(0, -90f), AnchorMiddle, TextColourType.White);
        nameText.SetFontSize(FontSizeType.Large);
        var glow = UISystem.CreateUIElement(UISystem.GlowObj, ModuleHolder.transform, Vector2.zero, AnchorMiddle).GetComponent<UIImage>();
        glow.SetSize(new Vector2(256f, 256f) * glowSize);        
        glow.SetColour(new Color(0f, 0f, 1f, 0.4f));
        ItemImage = UISystem.CreateUISprite(null, ModuleHolder.transform, Vector2.zero, AnchorMiddle);
        ItemImage.SetSize(new Vector2(256f, 256f) * glowSize);
        ItemImage.SetupModule(ModuleData, 3);
        // The image starts at double size and shrinks to normal over 0.2 seconds.
        ItemImage.Grow(new Vector2(2f, 2f), new Vector2(1f, 1f), 0.2f, EaseType.EaseInSine);
        UIElementList.AddMultiple(glow, ItemImage, ItemAcquiredText, nameText);
        foreach (var element in UIElementList) element.FadeIn(0.15f);
        PickupModuleAchievement();  
        // Realtime waits ignore Time.timeScale, so the sequence still advances if game time is
        // scaled to zero.
        yield return new WaitForSecondsRealtime(0.5f);
        var descPanelPos = new Vector2(0, -60);
        DescriptionPanel = CreateInfoPanel(UISystem.transform, descPanelPos, AnchorMiddle);
        TMPro.TMP_SpriteAsset spriteAsset = null;
        var descriptionString = TextManager.GetModuleDescriptionStr(ModuleData, out spriteAsset);
        DescriptionPanel.SetupInfoPanel(700f, 128f, descriptionString, spriteAsset);
        DescriptionPanel.Open(true);
        yield return new WaitForSecondsRealtime(0.5f);               
        BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(0, -230f), AnchorMiddle, true, null, MenuPanelDefaultWidth);
        BasePanel.AddTitleToPanel("LABEL_EquipNow");
        var optionEquip = CreateMenuOption("OP_Yes", BasePanel.transform, Vector2.zero, EquipSelected);
        bool emptySlotExists;
        // Only the flag matters here. The equip sound is set only when yes will equip directly
        // rather than open the replace menu.
        GetFirstEmptyModuleSlot(out emptySlotExists);
        if (emptySlotExists) optionEquip.SelectedSound = CommonSounds.UIWeaponEquipped;
        BasePanel.AddMenuOptionToPanelAsList(optionEquip);
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_No", BasePanel.transform, Vector2.zero, ContinueGame));
        BasePanel.Open(true);
    }
    void PickupModuleAchievement()
    {
        RunnerStage.AchievementManager.UnlockAchievement(AchievementType.FIRST_MODULE);
        var moduleTotal = CurrentGameData.GetModuleTotal;
        // ALL_MODULES unlocks when the two entries returned by GetModuleTotal are equal.
        if (moduleTotal[0] == moduleTotal[1]) RunnerStage.AchievementManager.UnlockAchievement(AchievementType.ALL_MODULES);
    }
    void EquipSelected()
    {
        bool emptySlotExists = false;
        var slot = GetFirstEmptyModuleSlot(out emptySlotExists);
        if(emptySlotExists) 
        {
            EquipModule(slot);
            ContinueGame();
        }        
        else
        {
            BasePanel.Close();
            StartCoroutine(RoutineOpenReplaceMenu());
        }         
    }
    /// <summary>
    /// Returns the index of the first None entry among the first ModuleTotal slots, skipping
    /// entries at or past ModuleTotal. For [A, None, None] with ModuleTotal 1, the result is 0 with
    /// emptySlotExists false, because slot 1 is outside the unlocked range.
    /// </summary>
    int GetFirstEmptyModuleSlot(out bool emptySlotExists)
    {
        var slot = 0;
        foreach(var module in EquippedModules)
        {
            if(slot < CurrentGameData.ModuleTotal && module == ModuleType.None)
            {
                emptySlotExists = true;
                return slot;
            }
            slot += 1;
        }
        emptySlotExists = false;
        // This 0 is a placeholder, so callers must check the flag.
        return 0;
    }
    IEnumerator RoutineOpenReplaceMenu()
    {
        IsActive = true;
        var moduleMoveDir = new Vector2(-220f, -70f);
        var moveTime = 0.2f;
        // The holder and description slide by (-220, -70) over 0.2 seconds, clearing space for the
        // slot panels placed on the right.
        ModuleHolder.MovePosition(ModuleHolder.Position, ModuleHolder.Position + moduleMoveDir, moveTime);
        DescriptionPanel.MovePosition(DescriptionPanel.Position, DescriptionPanel.Position + moduleMoveDir, moveTime);
        UISystem.CreateUILineSet(1);        
        ModulePanelList = new List<ModulePanelOption>();
        yield return new WaitForSecondsRealtime(0.2f);
        // The acquired heading is taken out of UIElementList and faded out. The replacement
        // heading then takes its place in the list.
        UIElementList.Remove(ItemAcquiredText);
        ItemAcquiredText.FadeOut(0.15f, true, false);
        ItemAcquiredText = null;
        ItemAcquiredText = UISystem.CreateText("HE_ReplaceModule", UISystem.transform, new Vector2(-480f, 200f), AnchorMiddle, TextColourType.Orange);
        ItemAcquiredText.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
        ItemAcquiredText.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;
        ItemAcquiredText.SetFontSize(FontSizeType.Large);
        ItemAcquiredText.TypeText(false, null, 3);
        UIElementList.Add(ItemAcquiredText);
        // Back on this panel calls CancelModuleReplacement, which leaves the new module
        // unequipped.
        ReplaceModulePanel = CreateMenuPanel(UISystem.transform, Vector2.zero, AnchorMiddle, true, CancelModuleReplacement, MenuPanelDefaultWidth);
        var pos = new Vector2[3]
            {
                new Vector2(370f, 210f), new Vector2(420f, 0f), new Vector2(370f, -210f)
            };
        var descriptionPanelAngles = new float[3]
            {
                45f, 90f, 135f
            };
        // Builds one panel per unlocked slot, each placed using the matching entry of pos and
        // descriptionPanelAngles.
        for (int i = 0; i < CurrentGameData.ModuleTotal; i++)
        {            
            var modulePanelOption = new ModulePanelOption(this, ReplaceModulePanel, pos[i], descriptionPanelAngles[i], i, ModulePressed);
            modulePanelOption.SetModule(EquippedModuleArray[i]);
            modulePanelOption.PanelOption.ModuleHighlightedFunction = ModuleHighlighted;
            modulePanelOption.PanelOption.SelectedSound = CommonSounds.UIWeaponEquipped;
            ModulePanelList.Add(modulePanelOption);
            ReplaceModulePanel.AddMenuOptionToPanel(modulePanelOption.PanelOption);
        }
        ReplaceModulePanel.Open(false);
    }
    /// <summary>
    /// Draws a connector from just right of the new module to 110 units left of the highlighted
    /// slot panel, found by matching module type. With no match the line ends at the origin, and
    /// with duplicates the last match wins.
    /// </summary>
    void ModuleHighlighted(ModuleData moduleData)
    {
        var pos = Vector2.zero;
        foreach (var modulePanel in ModulePanelList)
        {
            if (modulePanel.PanelOption.ModuleData.ModuleType == moduleData.ModuleType) pos = modulePanel.PanelOption.Position - Vector2.right * 110f;
        }
        UISystem.DrawLineBetween2Points(0, ModuleHolder.Position + Vector2.right * 60f, pos, true);
    }
    void ModulePressed(int slot)
    {
        EquipModule(slot);
        ContinueGame();
    }
    void CancelModuleReplacement()
    {
        ContinueGame();
    }
    /// <summary>
    /// Writes straight into the game data array through the EquippedModules property, replacing
    /// whatever was in that slot. It then refreshes module effects and shows the equipped message.
    /// </summary>
    void EquipModule(int slot)
    {
        EquippedModules[slot] = ModuleData.ModuleType;
        ModuleManager.UpdateModuleEffects(false);
        TextManager.ShowMessage(XMLReader.GetText("MOD_EQUIPPED") + ": '" + XMLReader.GetText(ModuleData.NameCode) + "'", false, TextAnchor.UpperCenter);
    }
}
