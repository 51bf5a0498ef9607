/*
 * Runs the cutscene and menu shown when the player picks up a new weapon. Go records the stage,
 * blocks pausing, remembers the current mood and starts a coroutine. The coroutine walks the
 * player to the pickup, fades the music, plays a headbang with a camera zoom, builds the weapon
 * card UI, opens the new-weapon menu with this object attached and slows time. The menu's answer
 * arrives through EquipSelected or DontEquipSelected, which both end in ContinueStage to undo
 * those changes, report the pickup and save equipment. Those two rely on the fader, UI list and
 * weapon data the coroutine creates, so they must not run before the menu opens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FoundNewWeaponSequence : MonoBehaviour
{
    [SerializeField] private PooledPTFX MainPTFX;
    [SerializeField] private PooledPTFX TimedHeadbangPTFX;
    [SerializeField] private ParticleSystem MenuPTFX;
    /// <summary>
    /// Target mood blended in during the zoom and blended back to PreviousMood in ContinueStage.
    /// </summary>
    [SerializeField] private Mood Mood;
    [SerializeField] private SoundData HeadbangMusic;
    [SerializeField] private TextTrigger HellhammerFirstTimeTrigger;

    private List<UIElement> UIElementList { get; set; }
    private ItemToken ItemToken { get; set; }
    private WeaponData WeaponData { get; set; }
    private RunnerStage RunnerStage { get; set; }
    /// <summary>
    /// Callback from the caller, invoked with true when the sequence ends and skipped when null.
    /// </summary>
    private FunctionBool CollectFunction { get; set; }
    private Fader Fader { get; set; }
    private Mood PreviousMood { get; set; }
    /// <summary>
    /// Gates camera shake in HeadbangPulse. It is true from Go until the menu opens, so later
    /// pulses keep bloom and particles but stop shaking.
    /// </summary>
    private bool HeadbangCanShakeScreen { get; set; }

    /// <summary>
    /// Peak alpha of the navy overlay: faded up from 0 in the coroutine and back to 0 in
    /// ContinueStage.
    /// </summary>
    public const float FaderAlpha = 0.125f;

    public void Go(RunnerStage runnerStage, WeaponBaseData weaponBaseData, ItemPickup itemPickup, ItemToken itemToken, FunctionBool collectFunction)
    {
        RunnerStage = runnerStage;
        // Pausing stays blocked until ContinueStage re-enables it, so the pause menu cannot cut
        // into the scripted camera, time scale and menu.
        RunnerStage.PausingIsAllowed = false;
        HeadbangCanShakeScreen = true;
        ItemToken = itemToken;
        // Read before the coroutine changes the mood, so it holds the stage's own mood to return
        // to.
        PreviousMood = RunnerStage.MoodManager.MoodCurrent;

        transform.position = itemPickup.transform.position;
        transform.rotation = runnerStage.MainRouteData.Rotation;
        CollectFunction = collectFunction;

        StartCoroutine(RoutineFoundNewWeapon(runnerStage, weaponBaseData, itemPickup));
    }

    private IEnumerator RoutineFoundNewWeapon(RunnerStage runnerStage, WeaponBaseData weaponBaseData, ItemPickup itemPickup)
    {
        const float zoomInDuration = 1.15f;

        Player player = runnerStage.Player;
        CamStage camStage = RunnerStage.CamStage;
        UISystem uiSystem = RunnerStage.UISystem;
        CurrentGameData currentGameData = RunnerStage.CurrentGameData;
        MusicController musicController = runnerStage.SoundPlayer.MusicController;

        // Registers HeadbangPulse as the player's headbang callback for shake, bloom and
        // particles.
        player.HeadbangFunction = new Function(HeadbangPulse);

        //Need to also disable attacks if its not already disabled.
        player.WeaponManager.CancelAllWeaponActions();

        Mood.Initiate(RunnerStage.MoodManager, RunnerStage);
        Mood.MainLightRotation = RunnerStage.MainRouteData.Rotation.eulerAngles;
        RunnerStage.MoodManager.ChangeMoodTimed(PreviousMood, Mood, zoomInDuration, EaseType.EaseInOutSine);

        player.PlayerControl.MoveToDestination(new PlayerMoveToDestinationData(itemPickup.gameObject, Vector2.zero, MovementEventSpeedType.VerySlow, MovementEventAxisType.All, null, true), true);
        // Records the music position before fading it out over 0.6 s; ContinueStage later calls
        // ResumeMusic.
        musicController.RecordTimeStamp();
        musicController.FadeOutMusic(0.6f);
        // Timeline: 0.4 s of walking, then 0.2 s after the zoom starts, then 3 s of headbang, so
        // the weapon card appears about 3.6 s after the coroutine starts.
        yield return new WaitForSeconds(0.4f);

        //Turn to face the weapon.
        player.TurnToFaceAnyDirection(90, 0.4f);
        player.EnableAssistants(false);
        camStage.FoundNewWeapon(itemPickup.transform.position, zoomInDuration);

        MainPTFX.Go(RunnerStage, true);

        yield return new WaitForSeconds(0.2f);
        runnerStage.SoundPlayer.PlayUISound(HeadbangMusic);
        player.PlayAnimForced(Constants.AnimationStates.Mech.Headbang, 0.1f);
        runnerStage.PlayerHUD.HideHUD();

        // Route travel is stopped only for pickups that came with a token; the same token goes to
        // the camera when the sequence finishes.
        if (ItemToken != null)
        {
            RunnerStage.MainRouteTraveller.StopInstantly();
        }

        yield return new WaitForSeconds(3f);

        const float speed = 0.3f;

        const float duration = 0.15f;
        // The navy overlay fades from alpha 0 to 0.125 over 0.15 s and is kept in Fader so
        // ContinueStage can fade it back out.
        Fader = uiSystem.CreateFader(new FaderData(FaderColour.NavyBlue, 0f, FaderAlpha, duration));

        // Card layout relative to screen centre: glow and image sit 220 up, the name 100 below
        // that, and the type label 140 below. With scaler 1.5, the glow is 405 by 150 and the
        // image 384 by 384.
        Vector2 pos = new Vector2(0, 220);
        Vector2 relativePos = new Vector2(0.5f, 0.5f);
        float scaler = 1.5f;
        UIImage glowObj = uiSystem.CreateUIElement(uiSystem.GlowObj, uiSystem.transform, pos, relativePos).GetComponent<UIImage>();
        glowObj.SetSize(new Vector2(270, 100) * scaler);
        glowObj.SetColour(weaponBaseData.BackgroundGlowColour);

        UIImage weaponImg = uiSystem.CreateUISprite(null, uiSystem.transform, pos, relativePos);
        weaponImg.SetSize(new Vector2(256, 256) * scaler);
        string xmlStr = null;
        // Each weapon family takes its WeaponData from its own table in CurrentGameData, sets the
        // card sprite, and picks the localisation key for the bracketed type label.
        switch (weaponBaseData.BaseWeaponType)
        {
            case global::BaseWeaponType.Destroyer:
                WeaponData = currentGameData.DestroyerWeapons[weaponBaseData.DestroyerType];
                weaponImg.SetupWeapon(weaponBaseData.DestroyerType);
                xmlStr = "WEAPON_DestroyerType";
                break;

            case global::BaseWeaponType.Melee:
                WeaponData = currentGameData.MeleeWeapons[weaponBaseData.MeleeType];
                weaponImg.SetupWeapon(weaponBaseData.MeleeType);
                xmlStr = "WEAPON_MeleeType";
                break;

            case global::BaseWeaponType.Auxiliary:
                WeaponData = currentGameData.AuxiliaryWeapons[weaponBaseData.AuxiliaryType];
                weaponImg.SetupWeapon(weaponBaseData.AuxiliaryType);
                xmlStr = "WEAPON_AuxiliaryType";
                break;
        }

        UIText weaponText = uiSystem.CreateText(WeaponData.GetNameCode, uiSystem.transform, pos - new Vector2(0, 100), relativePos, TextColourType.White);
        weaponText.SetFontSize(FontSizeType.Large);
        // The name shrinks from 4 by 2 scale to normal over 0.3 s while fading in; the image below
        // does the same from 2 by 2.
        weaponText.Grow(new Vector2(4, 2), Vector2.one, speed, EaseType.EaseInSine);
        weaponText.FadeIn(duration);
        
        UIText weaponType = uiSystem.CreateText(null, uiSystem.transform, pos - new Vector2(0, 140), relativePos, TextColourType.Orange);
        weaponType.TextMesh.text = "[" + runnerStage.UISystem.XMLReader.GetText(xmlStr) + "]";
        weaponType.TypeText(false);
        
        weaponImg.Grow(new Vector2(2, 2), Vector2.one, speed, EaseType.EaseInSine);
        weaponImg.FadeIn(duration);

        UIElementList = new List<UIElement>();
        UIElementList.AddMultiple(new UIElement[] { weaponImg, glowObj, weaponText, weaponType });

        MainPTFX.Stop(0.7f);
        MenuPTFX.Play();

        // The menu receives this instance so its buttons can call EquipSelected or
        // DontEquipSelected.
        runnerStage.UISystem.MenuDictionary[MenuType.NewWeapon].GetComponent<MenuNewWeapon>().SetupForNewWeapon(this, WeaponData);
        uiSystem.OpenMenu(MenuType.NewWeapon, false);
        HeadbangCanShakeScreen = false;

        // Slows the world to a tenth of normal speed behind the menu; ContinueStage restores 1.
        RunnerStage.SetTimeScale(0.1f, 0);

        AchievementCheck(weaponBaseData);
    }

    private void AchievementCheck(WeaponBaseData weaponBaseData)
    {
        // Requested on every weapon pickup; the unlocks below depend on which weapon was found.
        RunnerStage.AchievementManager.UnlockAchievement(global::AchievementType.FIRST_WEAPON);

        switch (weaponBaseData.BaseWeaponType)
        {
            case BaseWeaponType.Destroyer:
                if (weaponBaseData.DestroyerType == DestroyerType.SoulEater)
                {
                    RunnerStage.AchievementManager.UnlockAchievement(global::AchievementType.GET_SOULEATER);
                }

                break;

            case BaseWeaponType.Melee:

                switch (weaponBaseData.MeleeType)
                {
                    case MeleeType.Draconis:
                        {
                            RunnerStage.AchievementManager.UnlockAchievement(global::AchievementType.FIND_DRACONIS);
                            break;
                        }

                    case MeleeType.IceAxe:
                        {
                            RunnerStage.AchievementManager.UnlockAchievement(global::AchievementType.FIND_ERIS);
                            break;
                        }
                }

                break;
        }

        // ALL_WEAPONS unlocks when the two counts returned by GetWeaponTotal are equal.
        int[] weaponCounter = RunnerStage.CurrentGameData.GetWeaponTotal;
        if (weaponCounter[0] == weaponCounter[1])
        {
            RunnerStage.AchievementManager.UnlockAchievement(global::AchievementType.ALL_WEAPONS);
        }
    }

    public void EquipSelected()
    {
        PlayerWeaponManager weaponManager = RunnerStage.Player.WeaponManager;

        switch (WeaponData.BaseWeaponType)
        {
            case global::BaseWeaponType.Destroyer:
                weaponManager.SetDestroyer(WeaponData.DestroyerType, true);
                break;

            case global::BaseWeaponType.Melee:
                weaponManager.SetMelee(WeaponData.MeleeType, true);
                break;

            case global::BaseWeaponType.Auxiliary:
                weaponManager.SetAuxiliary(WeaponData.AuxiliaryType, true);
                break;
        }

        ContinueStage();

        //Play UI tutorial.
        if (WeaponData.DestroyerType == DestroyerType.Hellhammer)
        {
            HellhammerFirstTimeTrigger.Trigger(RunnerStage);
        }
    }

    /// <summary>
    /// Declining still resumes the stage and reports the pickup through the callback; only the
    /// equip step is skipped.
    /// </summary>
    public void DontEquipSelected()
    {
        ContinueStage();
    }

    private void ContinueStage()
    {
        // Reverses the coroutine's changes to time scale, pausing, menu particles, music, HUD,
        // overlay, mood and camera; the timed fades take 1.4 s.
        RunnerStage.SetTimeScale(1f, 0);
        RunnerStage.PausingIsAllowed = true;
        MenuPTFX.Stop();

        RunnerStage.ResumeGame(); 
        RunnerStage.SoundPlayer.MusicController.ResumeMusic();

        Player player = RunnerStage.Player;
        player.ReturnFromNewWeaponSequence();
        
        const float speed = 1.4f;

        RunnerStage.PlayerHUD.ShowHUD();
        Fader.Fade(new FaderData(FaderColour.NavyBlue, FaderAlpha, 0f, speed, true));
        RunnerStage.MoodManager.ChangeMoodTimed(Mood, PreviousMood, speed, EaseType.EaseInOutSine);
        RunnerStage.CamStage.FoundNewWeaponFinished(ItemToken, speed);
        player.PlayerControl.PlayerAutoMovement.StopMoveTo();

        foreach (UIElement element in UIElementList)
        {
            element.Fade(0, 0.3f, true, true);
        }

        if (CollectFunction != null)
            CollectFunction(true);

        // Destruction waits 2 s, longer than the 1.4 s fades; the save covers equipment only.
        Destroy(gameObject, 2);
        RunnerStage.GameSaver.SaveGame(SaveType.EquipmentOnly);
    }

    public void HeadbangPulse()
    {
        // Shake happens only before the menu opens; bloom and the timed particle burst play on
        // every pulse.
        if (HeadbangCanShakeScreen)
        {
            RunnerStage.ShakeCamera(0.115f, 0.2f);
        }
        RunnerStage.CamStage.CamFX.BloomExplosion(new BloomExplosionData(16, 7, 0.125f, 0.15f, 0.3f, BloomColourType.Red));

        TimedHeadbangPTFX.Go(RunnerStage, true);
    }
}
