/*
 * Drives the stage ending around the Therion battle. Cutscene callbacks (CT_) and external
 * triggers (ET_) step through several phases: landing on the repair bay, spawning Xyla and the
 * upgrade bots, beaming Therion up, and running enemy waves. It then fades to an ending cutscene
 * and rides the elevator to finish the stage. HasSetEverythingInPlace and the Xyla reference tie
 * the intro and the skip paths together. UpgradeBotArray is spawned lazily and released when the
 * bots fly away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TherionBattleManager : MonoBehaviour
{
    private UpgradeBot[] UpgradeBotArray
    {
        get;
        set;
    }
    private PlayerControl PlayerControl
    {
        get
        {
            // Player, PlayerControl and Therion are fetched through RunnerStage on every access
            // rather than stored.
            return RunnerStage.PlayerControl;
        }
    }
    private Player Player
    {
        get
        {
            return RunnerStage.Player;
        }
    }
    private Therion Therion
    {
        get
        {
            return PlayerControl.Therion;
        }
    }
    private Xyla Xyla
    {
        get;
        set;
    }
    /// <summary>
    /// Set by CT_LandOnRepairBay or ET_SkipIntro. While it is false, Xyla may not exist yet.
    /// </summary>
    private bool HasSetEverythingInPlace
    {
        get;
        set;
    }
    public bool XylaTookDamage
    {
        get;
        set;
    }

    [SerializeField]
    private Transform MechLandPointTrans;
    [SerializeField]
    private GameObject UpgradeBotObj;

    [SerializeField]
    private Mood CutsceneMood;
    [SerializeField]
    private RunnerStage RunnerStage;
    [SerializeField]
    private MusicData BattleMusic;
    [SerializeField]
    private ResistanceFighterManager ResistanceFighterManager;
    [SerializeField]
    private AlarmSystem Alarm;
    [SerializeField]
    private Cutscene EndingCutscene;
    [SerializeField]
    private Cutscene EndingCutsceneNewGamePlus;
    [SerializeField]
    private RouteSwapper RouteSwapper;
    [SerializeField]
    private CamTargetPoint ElevatorRideCameraPoint;
    [SerializeField]
    private TextTrigger[] BattleTextTriggerArray;
    [SerializeField]
    private TextTrigger TextTriggerLeaving;
    [SerializeField]
    private GameObject XylaObj;
    [SerializeField]
    private Transform XylaLandingPointTrans;
    [SerializeField]
    private Transform XylaWalkFromPointTrans;
    [SerializeField]
    private Transform XylaWalkToPointTrans;
    [SerializeField]
    private List<EnemyGroup> EnemyGroupList;
    [SerializeField]
    private Herrick Herrick;
    [SerializeField]
    private EventTrigger HerrickTrigger;
    [SerializeField]
    private GameObject EnemyInvisibleCollider;
    [SerializeField]
    private Elevator Elevator;
    [SerializeField]
    private LightControl AboveElevatorLight;
    [SerializeField]
    private EventTrigger FinishTrigger;

    [SerializeField]
    private bool SkipIntroTest;

    /// <summary>
    /// CALLED EXTERNALLY
    /// </summary>
    public void ET_XylaFaceBattle()
    {
        // If the intro never ran, Xyla is spawned already at her destination facing right, so no
        // rotation is needed and the method returns.
        if (HasSetEverythingInPlace == false)
        {
            ET_SkipIntro();
            return;
        }
        Xyla.RotateToFaceDir(Quaternion.LookRotation(Vector3.right), 1.2f);
    }
    public void ET_SkipTestCheck()
    {
    }
    public void ET_SkipIntro()
    {
        if (HasSetEverythingInPlace == false)
        {
            // The skip path places Xyla at the walk-to point facing the same direction the normal
            // path turns her to, and puts the mech at its land point.
            GameObject xylaObj = Instantiate(XylaObj, XylaWalkToPointTrans.transform.position, Quaternion.LookRotation(Vector3.right));
            Xyla = xylaObj.GetComponent<Xyla>();
            Xyla.Initiate(RunnerStage);
            ResistanceFighterManager.XylaMechSetToLandPoint(); HasSetEverythingInPlace = true;
        }
    }
    /// <summary>
    /// CALLED BY CUTSCENE TOKEN
    /// </summary>
    public void CT_TherionBeamUp()
    {
        BotsFlyAway();
        // Therion shoots off
        PlayerControl.BeamUpTherion(TherionFinishedBeamingUpForBattle);
        // The camera shift starts 1.8 s later and blends over 3.5 s, and the alarm is stopped at
        // the same moment.
        StartCoroutine(RoutineRestoreCamera());
    }
    private IEnumerator RoutineRestoreCamera()
    {
        yield return new WaitForSeconds(1.8f);
        RunnerStage.CamStage.ShiftWeightToCinematicCam(false, 3.5f);
        Alarm.Stop();
    }
    private void TherionFinishedBeamingUpForBattle()
    {
        Player.PlayerControl.TakeOffAfterTherionBeamedUp();
    }
    public void ET_BattleStart()
    {
        ResistanceFighterManager.XylaMech.OuterCityBattleSetup();
        RunnerStage.SoundPlayer.MusicController.PlayMusic(BattleMusic);
        RunnerStage.UISystem.TextManager.ShowMessage("MSG_ProtectXyla", true, TextAnchor.MiddleCenter);
        StartCoroutine(RoutineBattleEvents());
    }
    /// <summary>
    /// Enemy groups are activated in order, with their counts checked every 0.2 s of unpaused time.
    /// Group 1 starts when group 0 has at most one enemy left. Group 2 starts when groups 0 and 1
    /// together have at most one left. Group 3 starts when groups 0 to 2 are all clear, and the
    /// battle ends when groups 0 to 3 are all clear. EnemyGroupList needs at least four entries.
    /// </summary>
    private IEnumerator RoutineBattleEvents()
    {
        int groupCurrent = 0;
        bool battleInProgress = true;
        if (battleInProgress == true)
        {
            EnemyGroupList[groupCurrent].Activate(RunnerStage);
        }
        float checkCounter = 0;
        float checkInterval = 0.2f;
        while (battleInProgress == true)
        {
            if (Stage.CanUpdate)
            {
                bool proceed = false;
                // The counter resets to 0 rather than subtracting the interval, so each check
                // waits at least 0.2 s.
                checkCounter += Time.deltaTime;
                if (checkCounter >= checkInterval)
                {
                    proceed = true;
                    checkCounter = 0;
                }
                if (proceed)
                {
                    switch (groupCurrent)
                    {
                        case 0:
                            if (EnemyGroupList[groupCurrent].EnemiesRemaining <= 1)
                            {
                                groupCurrent++;
                                EnemyGroupList[groupCurrent].Activate(RunnerStage);
                            }
                            break;
                        case 1:
                            if (EnemyGroupList[0].EnemiesRemaining + EnemyGroupList[1].EnemiesRemaining <= 1)
                            {
                                groupCurrent++;
                                EnemyGroupList[groupCurrent].Activate(RunnerStage);
                            }
                            break;
                        case 2:
                            if (EnemyGroupList[0].EnemiesRemaining + EnemyGroupList[1].EnemiesRemaining + EnemyGroupList[2].EnemiesRemaining == 0)
                            {
                                groupCurrent++;
                                EnemyGroupList[groupCurrent].Activate(RunnerStage);
                            }
                            break;
                        case 3:
                            if (EnemyGroupList[0].EnemiesRemaining + EnemyGroupList[1].EnemiesRemaining + EnemyGroupList[2].EnemiesRemaining + EnemyGroupList[3].EnemiesRemaining == 0)
                            {
                                groupCurrent++;
                                battleInProgress = false;
                            }
                            break;
                    }
                }
            }
            yield return null;
        }
        // After the last wave the invisible enemy collider is enabled and the Herrick trigger
        // fires.
        EnemyInvisibleCollider.gameObject.SetActive(true);
        HerrickTrigger.Trigger(RunnerStage);
    }
    /// <summary>
    /// The index is a damage stage. Stage 0 shows a warning text. Stage 1 removes control, makes
    /// the player invulnerable and shows a second text. Stage 2 slows time and defeats the player.
    /// Any other index, or a dead player, does nothing.
    /// </summary>
    public void XylaMechDamaged(int i)
    {
        if (Player.IsAlive)
        {
            switch (i)
            {
                case 0:
                    BattleTextTriggerArray[0].Trigger(RunnerStage);
                    break;
                case 1:
                    PlayerControl.SetPlayerControl(false);
                    Player.MakePermanentlyInvulnerable();
                    BattleTextTriggerArray[1].Trigger(RunnerStage);
                    break;
                case 2:
                    RunnerStage.SetTimeScale(0.15f, 0.3f);
                    RunnerStage.PlayerDefeated(1.2f, 1.4f, false);
                    break;
            }
        }
    }
    public void ET_BattleFinish()
    {
        if (Player.IsAlive)
        {
            PlayerControl.SetPlayerControl(false);
            RunnerStage.PlayerHUD.HideHUD();
            Player.AutoMovementStarted();
            // Fades to black over 1.2 s. The set-up for the ending runs in the callback while the
            // screen is covered.
            RunnerStage.UISystem.CreateFader(new FaderData(FaderColour.Black, 0, 1,
                1.2f, true, BattleFinishedFadedOut));
        }
    }
    private void BattleFinishedFadedOut(Fader fader)
    {
        StartCoroutine(RoutineFinish(fader));
    }
    /// <summary>
    /// While the screen is black, the characters and mech are moved into place, the mood is set and
    /// the bots are activated. The ending cutscene chosen depends on whether NewGameCurrent is 0.
    /// After 0.15 s the same fader fades back in over 0.6 s.
    /// </summary>
    private IEnumerator RoutineFinish(Fader fader)
    {
        PlayerControl.PlayerAutoMovement.StopMoveTo();
        SetUpPrePositionedCharacters();
        PlayerControl.SetMechToLandingPoint(MechLandPointTrans.transform.position);
        Player.PlayerFX.ActivateKickUpDust(false);
        PlayerControl.AutoMovementMode = AutoMovmentMode.CompletelyFree;
        RunnerStage.MoodManager.SetInitialMood(CutsceneMood);
    
        ActivateUpgradeBots();

        if (RunnerStage.CurrentGameData.NewGameCurrent == 0)
        {
            EndingCutscene.Trigger(RunnerStage);
        }
        else
        {
            EndingCutsceneNewGamePlus.Trigger(RunnerStage);
        }
        yield return new WaitForSeconds(0.15f);
        fader.Fade(new FaderData(FaderColour.Black, 1, 0, 0.6f, true));
    }
    public void CT_ShowMechUpgrades()
    {
        BotsFlyAway();
        // The finish callback is assigned before the menu opens, so closing the menu leads into
        // the elevator sequence. CT_SkipUpgrades reaches the same sequence directly.
        RunnerStage.UISystem.MenuDictionary[MenuType.MechUpgrade].GetComponent<MenuMechUpgrade>().FinishedFunction = MechUpgradeMenuFinished;
        RunnerStage.UISystem.OpenMenu(MenuType.MechUpgrade, false);
    }
    public void CT_SkipUpgrades()
    {
        BotsFlyAway();
        MechUpgradeMenuFinished();
    }
    /// <summary>
    /// Needs Xyla to exist, which one of the intro paths or CT_SpawnXyla provides.
    /// </summary>
    private void SetUpPrePositionedCharacters()
    {
        Xyla.SetPosition3D(XylaWalkFromPointTrans.transform.position);
        Xyla.RotateToFaceDir(XylaWalkFromPointTrans.transform.rotation, 0);

        Player.PlayAnim(Constants.AnimationStates.Mech.LandLoop, 0);
        Player.UpdateRotation();
        Player.transform.rotation = Player.Rotation;
    }
    private void MechUpgradeMenuFinished()
    {
        StartCoroutine(RoutineMechUpgradeScreenFinished());
    }
    private IEnumerator RoutineMechUpgradeScreenFinished()
    {
        AboveElevatorLight.FadeOutLight(2);
        yield return new WaitForSeconds(0.5f);
        RunnerStage.SoundPlayer.MusicController.PlayEndOfStageMusic(0);
        // Parenting the player to the elevator and destroying its rigidbody lets the elevator
        // carry the mech without physics acting on it. The stage finishes 4 s after the rise
        // starts.
        PlayerControl.transform.SetParent(Elevator.transform);
        Elevator.Initiate(RunnerStage);
        Elevator.Rise(null, true);
        Destroy(Player.RB);
        RunnerStage.CamStage.SetFromCamTargetPointDataWithUpdate(ElevatorRideCameraPoint);
        yield return new WaitForSeconds(4);
        RunnerStage.FinishStage();
    }
    public void EnemyWasExploded(Vector3 centralPoint)
    {
    }
    private void ActivateUpgradeBots()
    {
        // Two bots are created when the array is null, either on the first call or after
        // BotsFlyAway cleared it. Otherwise the existing bots are reactivated.
        if (UpgradeBotArray == null)
        {
            UpgradeBotArray = new UpgradeBot[2];
            for (int i = 0; i < UpgradeBotArray.Length; i++)
            {
                UpgradeBotArray[i] = Instantiate(UpgradeBotObj).GetComponent<UpgradeBot>();
                UpgradeBotArray[i].Initiate(RunnerStage, MechLandPointTrans.transform.position, i);
            }
        }
        else
        {
            foreach (var item in UpgradeBotArray)
            {
                item.IsActive = true;
            }
        }
    }
    private void DeactivateUpgradeBots()
    {
        foreach (var item in UpgradeBotArray)
        {
            item.IsActive = false;
        }
    }
    /// <summary>
    /// The array is cleared after the bots fly off, so the next activation spawns a new pair.
    /// </summary>
    private void BotsFlyAway()
    {
        if (UpgradeBotArray != null)
        {
            foreach (var item in UpgradeBotArray)
            {
                item.FlyAway();
            }
        }
        UpgradeBotArray = null;
    }
    public void CT_ActivateAlarm()
    {
        RunnerStage.SoundPlayer.MusicController.FadeOutMusic(4);
        Alarm.Go();
    }
    public void CT_LandOnRepairBay(CutsceneMessage csMessage)
    {
        // Marks the intro as done. The bots appear 2 s after the landing begins.
        HasSetEverythingInPlace = true;
        RunnerStage.PlayerHUD.HideHUD();
        PlayerControl.LandOnRepairBay(MechLandPointTrans.transform.position);
        ResistanceFighterManager.ET_XylaLand();
        StartCoroutine(RoutineSpawnUpgradeBots());
    }
    private IEnumerator RoutineSpawnUpgradeBots()
    {
        yield return new WaitForSeconds(2);
        ActivateUpgradeBots();
    }
    public void CT_StartTherionSpawn(CutsceneMessage csMessage)
    {
        PlayerControl.StartTherionSpawn(csMessage.FinishFunction);
    }
    public void CT_XylaWalk(CutsceneMessage csMessage)
    {
        // Therion turns 130 degrees about the up axis, relative to the main route rotation, over
        // 0.4 s. Xyla walks to the cutscene's other object and faces along its forward axis.
        Therion.RotateToFaceDir(Quaternion.AngleAxis(130, Vector3.up) * RunnerStage.MainRouteData.Rotation, 0.4f);
        Xyla.MoveTo(csMessage.OtherObject.transform.position, true, csMessage.OtherObject.transform.forward, null);
    }
    public void CT_SpawnXyla(CutsceneMessage csMessage)
    {
        GameObject xylaObj = Instantiate(XylaObj, csMessage.OtherObject.transform.position, csMessage.OtherObject.transform.rotation);
        Xyla = xylaObj.GetComponent<Xyla>();
        Xyla.Initiate(RunnerStage);
        // The MEET_XYLA achievement unlocks 2 s after Xyla spawns.
        StartCoroutine(RoutineMeetXylaAchievement());
    }
    private IEnumerator RoutineMeetXylaAchievement()
    {
        yield return new WaitForSeconds(2);
        RunnerStage.AchievementManager.UnlockAchievement(AchievementType.MEET_XYLA);
    }
    /// <summary>
    /// Valid only once Xyla has been spawned.
    /// </summary>
    public Vector3 GetXylaPos
    {
        get
        {
            return Xyla.CentralPoint;
        }
    }
}
