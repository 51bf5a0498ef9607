/*
 * Shows a found weapon's description and, after a one-second realtime pause, a yes/no prompt to
 * equip it. Either answer is passed to the FoundNewWeaponSequence, and then the menu closes.
 * SetupForNewWeapon must run before CreateMenu, since the coroutine reads WeaponData as soon as it
 * starts.
 */
using System.Collections;
using UnityEngine;

public class MenuNewWeapon : MenuBase
{
    FoundNewWeaponSequence FoundNewWeaponSequence                                   { get; set; }
    InfoPanel WeaponDescriptionPanel                                                { get; set; }
    string WeaponDescriptionCode                                                    { get; set; }
    WeaponData WeaponData                                                           { get; set; }
    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);
        StartCoroutine(RoutineCreateMenu());
    }
    /// <summary>
    /// Stores the sequence that receives the player's choice and the weapon whose description is
    /// shown.
    /// </summary>
    public void SetupForNewWeapon(FoundNewWeaponSequence foundNewWeaponSequence, WeaponData weaponData)
    {
        FoundNewWeaponSequence = foundNewWeaponSequence;
        WeaponData = weaponData;
    }
    IEnumerator RoutineCreateMenu()
    {        
        WeaponDescriptionPanel = CreateInfoPanel(UISystem.transform, new Vector2(0, -70f), AnchorMiddle);
        TMPro.TMP_SpriteAsset spriteAsset = null;
        var descriptionString = TextManager.GetWeaponDescriptionStr(WeaponData, out spriteAsset);
        WeaponDescriptionPanel.SetupInfoPanel(800f, 128f, descriptionString, spriteAsset);
        WeaponDescriptionPanel.gameObject.name = "Weapon Description Panel";
        WeaponDescriptionPanel.Open(true);
        // The delay is in realtime, so it elapses even with game time scaled to zero.
        yield return new WaitForSecondsRealtime(1f);
        BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(0, -230f), AnchorMiddle, true, null, MenuPanelDefaultWidth);
        BasePanel.AddTitleToPanel("LABEL_EquipNow");
        var equipOption = CreateMenuOption("OP_Yes", BasePanel.transform, Vector2.zero, EquipSelected);
        equipOption.SelectedSound = CommonSounds.UIWeaponEquipped;
        BasePanel.AddMenuOptionToPanelAsList(equipOption);
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_No", BasePanel.transform, Vector2.zero, DontEquipSelected));
        BasePanel.Open(true);
    }
    void EquipSelected()
    {
        FoundNewWeaponSequence.EquipSelected();
        Close();
    }
    void DontEquipSelected()
    {
        FoundNewWeaponSequence.DontEquipSelected();
        Close();
    }
    /// <summary>
    /// The description panel is not BasePanel, so it is closed here as well.
    /// </summary>
    public override void Close()
    {
        base.Close();
        WeaponDescriptionPanel.Close();
    }
    /// <summary>
    /// Back counts as declining to equip.
    /// </summary>
    protected override void BackButtonPressed()
    {
        base.BackButtonPressed();       
        DontEquipSelected();
    }
}
