/*
 * Runs a scripted tutorial stage that unlocks the player's abilities one section at a time. Route
 * events call the public ET_ methods, and each one starts a coroutine. The coroutine shows
 * localized prompts through UISystem and waits on a game condition, such as energy falling, an
 * enemy dying, a hit counter filling or State changing. It then removes its prompts and usually
 * speeds up MainRouteTraveller. The coroutines share State, TargetsValue, IsSpawningWaves and
 * TargetsRemainingText, so they depend on the events arriving in route order. ET_PrepareLandingPad
 * must run before ET_BeginCheckpointTutorial, and the turn menu calls back into
 * AutoTurnModeSelected or ManualTurnModeSelected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class TutorialStage : RunnerStage
{
    /// <summary>
    /// Wave triggers cycled in array order by RoutineSpawnWaves, which wraps back to index 0; the
    /// array must hold at least one entry or the first trigger call fails.
    /// </summary>
    public EnemySplineSpawnTrigger[] EnemyWaveArray;
    /// <summary>
    /// Prefab spawned by SpawnLargeEnemy; the boost-slash section also expects it to carry a
    /// JellyChampion component.
    /// </summary>
    public GameObject LargeEnemyObj;
    public StraightLineGroupSpawner StraightLineGroupSpawner;
    public StraightLineGroupSpawner StraightLineGroupBehindSpawner;
    public DroneArea DroneArea;
    /// <summary>
    /// The index of each point becomes the SpawnID of the drone spawned there, so replacements
    /// reappear at the same point and released drones are pointed away from it.
    /// </summary>
    public List<Transform> DroneSpawnPointList;
    public Transform BoostSlashEnemySpawnPoint;
    public UniversalTimer TurretTimer;

    /// <summary>
    /// Set true when RoutineSpawnWaves starts; clearing it ends that loop the next time its 2.4 s
    /// wait finishes, so no wave is triggered after it is cleared.
    /// </summary>
    private bool IsSpawningWaves { get; set; }

    private List<Entity> DroneList { get; set; }
    private TutorialTextSet TargetsRemainingText { get; set; }
    /// <summary>
    /// Counts upward in the projectile section (0 to ProjectilesToHit) and downward in the drone
    /// section (20 to 0), so its meaning depends on which routine is running.
    /// </summary>
    private int TargetsValue { get; set; }
    private List<bool> DronePointAvailableList { get; set; }

    /// <summary>
    /// Number of slashed projectiles that ends the projectile section, also shown as the
    /// denominator of the counter text.
    /// </summary>
    private const int ProjectilesToHit = 15;

    /// <summary>
    /// Progress marker for the break-through and boost-slash sections: 0 at start, 1 after
    /// ET_CloseToBreakThrough, 2 after ET_BreakThroughSuccess, and 3 after
    /// ET_EndBoostSlashTutorial.
    /// </summary>
    public int State { get; set; }
    
    private const float WindowOffsetDoubleLineY = -17f * 2f;
    private const float WindowOffsetSingleLineY = -17f;
    private const float WindowHeightSingleLine = 80f;

    /// <summary>
    /// Shared bottom-centre spot for input prompts, assigned in Awake so every section places its
    /// input hint in the same place.
    /// </summary>
    private Vector2 InputTextPos { get; set; }
    /// <summary>
    /// Assigned by ET_PrepareLandingPad; RoutineCheckpointTutorial dereferences it, so that event
    /// has to come first.
    /// </summary>
    private LandingPad LandingPad { get; set; }

    /// <summary>
    /// Locks melee, auxiliary, boost and turning, and makes the player invulnerable, so the
    /// tutorial sections can unlock each ability in turn.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        InputTextPos = new Vector2(0f, -200f);

        Player.WeaponManager.CanSwingMeleeWeapon = false;
        Player.WeaponManager.CanFireAuxiliary = false;
        Player.WeaponManager.CanUseBoost = false;

        PlayerControl.TurnLocked = true;
        Stage.InvulnerabilityOn = true;

        // Starts the player at 65% energy, floored; with EnergyMax 37, 37 × 0.65 = 24.05 gives 24,
        // so the first destroyer section drains the player sooner.
        Player.Energy = Mathf.FloorToInt(Player.EnergyMax * 0.65f);
    }

    /// <summary>
    /// Always treats the stage as freshly entered and resets the per-stage data, whatever start
    /// type was set before.
    /// </summary>
    protected override void RunStartOfStageStartTypeAction()
    {
        CurrentGameData.StageStartType = StageStartType.EnteringNewStage;
        CurrentGameData.ResetValuesForNewStage();
    }

    #region Tutorial Events

    public void ET_BeginTutorial()
    {
        StartCoroutine(RoutineTutorial());
        // The turret timer is switched off here and only switched on in the projectile-slashing
        // section.
        TurretTimer.Activate(false, true);
    }

    private IEnumerator RoutineTutorial()
    {
        float lineOffsetXBuffer = 15f;
        Vector2 anchorCentre = new Vector2(0.5f, 0.5f);
        // Creates one UI line slot; index 0 is used below for the pointer to the energy display.
        UISystem.CreateUILineSet(1);
        TMP_SpriteAsset spriteAsset = null;

        yield return new WaitForSeconds(1.5f);

        //------------------------
        // Movement
        //------------------------
        string str = XMLReader.GetText("TUT_Movement") + ":\n" + InputManager.GetStrForDirectionalInput(out spriteAsset);
        TutorialTextSet movementText = UISystem.CreateTutorialText(
                str,
                new Vector2(0f, 200f),
                anchorCentre, spriteAsset
            );

        //------------------------
        // Fire Destroyer
        //------------------------
        str = XMLReader.GetText("TUT_FireDestroyer") + ":\n" + XMLReader.GetText("INPUT_HOLD") + " " + InputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Destroyer, out spriteAsset);
        TutorialTextSet destroyerText = UISystem.CreateTutorialText(
                str,
                InputTextPos,
                anchorCentre, spriteAsset
            );


        yield return new WaitForSeconds(0.5f);

        // Waves keep coming while the player fires the destroyer, so there is something to shoot
        // until energy runs out.
        StartCoroutine(RoutineSpawnWaves());

        // Waits until the player's energy drops below the destroyer's cost, meaning another shot
        // is no longer possible.
        while (Player.Energy >= Player.WeaponManager.DestroyerAction.GetEnergyRequired)
            yield return null;

        yield return new WaitForSeconds(0.5f);
        UISystem.RemoveTutorialText(movementText, true);
        UISystem.RemoveTutorialText(destroyerText, true);

        yield return new WaitForSeconds(1f);

        //------------------------
        // Out Of Energy Warning
        //------------------------
        TutorialTextSet outOfEnergyWarningText = UISystem.CreateTutorialText(
                XMLReader.GetText("TUT_OutOfEnergyWarning"),
                InputTextPos,
                anchorCentre, spriteAsset
            );
        outOfEnergyWarningText.Text.TextMesh.fontStyle = FontStyles.SmallCaps;
        outOfEnergyWarningText.Text.SetColour(TextColourType.Red);
        outOfEnergyWarningText.Text.SetFontSize(FontSizeType.Large);
        outOfEnergyWarningText.Text.Grow(
            new Vector2(4f, 2f),
            new Vector2(1f, 1f),
            0.2f
        );

        // Stops wave spawning once the out-of-energy warning appears, leaving the screen clear for
        // the large enemy.
        IsSpawningWaves = false;

        yield return new WaitForSeconds(1f);

        //------------------------
        // Out Of Energy Explanation
        //------------------------
        Vector2 outOfEnergyExpPos = new Vector2(-200f, 200f);
        float outOfEnergyExpWidth= 450f;
        TutorialTextSet outOfEnergyExplantionText = UISystem.CreateTutorialText(
                XMLReader.GetText("TUT_OutOfEnergyExplanation"),
                new Vector2(outOfEnergyExpPos.x + outOfEnergyExpWidth * 0.5f, outOfEnergyExpPos.y),
                anchorCentre, spriteAsset,
                outOfEnergyExpWidth,
                TextAlignmentOptions.TopLeft
            );
        // The pointer line starts 15 units left of the box edge, at (-215, 200), and runs to
        // (-440, 290).
        UISystem.DrawLineBetween2Points(
            0,
            outOfEnergyExpPos - Vector2.right * lineOffsetXBuffer,
            new Vector2(-440f, 290f)
        );

        yield return new WaitForSeconds(5f);

        //------------------------
        // Large Enemy Spawn
        //------------------------
        Vector3 spawnPos = RoutePosition + MainRouteData.RightDir * 3f;
        Character enemy = SpawnLargeEnemy(spawnPos);

        UISystem.RemoveTutorialText(outOfEnergyWarningText, true);

        yield return new WaitForSeconds(0.5f);

        Player.WeaponManager.CanSwingMeleeWeapon = true;

        // Reuses the explanation box, replacing its text and retyping it, instead of creating a
        // new set.
        outOfEnergyExplantionText.Text.TextMesh.text = XMLReader.GetText("TUT_GainEnergyExplanation");
        outOfEnergyExplantionText.Text.TypeText(true);

        //-------------------------------------
        // Enemy Takes Energy, Drop Melee Info
        //-------------------------------------
        str = XMLReader.GetText("TUT_MeleeAttack") + ":\n" + InputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Melee, out spriteAsset);
        TutorialTextSet meleeSwingText = UISystem.CreateTutorialText(
                str,
                InputTextPos,
                anchorCentre, spriteAsset,
                0f, TextAlignmentOptions.Top,
                true,
                new Vector2(0f, -30f), new Vector2(300f, 110f)
            );

        // The null check also ends the wait if the enemy object is destroyed, not only when it
        // reports it is dead.
        while (enemy != null && enemy.IsAlive)
            yield return null;

        yield return new WaitForSeconds(1.25f);

        UISystem.RemoveAllLines(false);
        UISystem.RemoveTutorialText(outOfEnergyExplantionText, true);
        UISystem.RemoveTutorialText(meleeSwingText, true);

        MainRouteTraveller.SpeedUp(1.5f);

        // Starts the straight-line groups that carry the route into the next section;
        // ET_BeginSlashProjectileTutorial stops them.
        StraightLineGroupSpawner.Go(this, MainRouteData.RightDir, MainRouteData.UpDir, MainRouteData.ForwardDir);
    }

    public void ET_BeginSlashProjectileTutorial()
    {
        Player.WeaponManager.CanSwingMeleeWeapon = true;

        StraightLineGroupSpawner.Stop();
        // Keeps the turrets off during the 2 s lead-in; the routine turns them on after that.
        TurretTimer.Activate(false, false);

        StartCoroutine(RoutineSlashProjectileTutorial());
    }

    private IEnumerator RoutineSlashProjectileTutorial()
    {
        Vector2 anchorCentre = new Vector2(0.5f, 0.5f);
        TMP_SpriteAsset spriteAsset = null;

        yield return new WaitForSeconds(2f);
        TurretTimer.Activate(true, true);

        //------------------------
        // Hit Projectiles
        //------------------------
        TutorialTextSet hitProjectilesText = UISystem.CreateTutorialText(
                XMLReader.GetText("TUT_HitProjectiles"),
                new Vector2(-500f, -180f),
                anchorCentre, spriteAsset,
                0f, TextAlignmentOptions.TopLeft
            );

        yield return new WaitForSeconds(1f);

        // Created with no text; UpdateTargetsRemainingText fills in the counter line.
        TargetsRemainingText = UISystem.CreateTutorialText(
                null,
                new Vector2(-500f, 200f),
                anchorCentre, spriteAsset,
                0f, TextAlignmentOptions.MidlineLeft
            );
        TargetsRemainingText.Text.SetFontSize(FontSizeType.Large);
        TargetsRemainingText.Text.TextMesh.fontStyle = FontStyles.SmallCaps;
        UpdateTargetsRemainingText(0);

        TargetsValue = 0;

        // Zeroes the global slash counter so only projectiles slashed during this section count
        // toward the target.
        CurrentGameData.ProjectilesSlashed = 0;
        int projectilesSlashed = 0;

        // Polls each frame and only refreshes the text when the global counter has gone past the
        // local copy.
        while (projectilesSlashed < ProjectilesToHit)
        {
            if (CurrentGameData.ProjectilesSlashed > projectilesSlashed)
            {
                // Clamps the count so a jump past the target still ends the loop cleanly; going
                // from 13 to 17 in one frame stores 15.
                projectilesSlashed = Mathf.Clamp(CurrentGameData.ProjectilesSlashed, 0, ProjectilesToHit);
                TargetsValue = projectilesSlashed;
                UpdateTargetsRemainingText(0);
            }

            yield return null;
        }

        // Turrets stop before the text is removed, so no new projectiles arrive after the target
        // is met.
        TurretTimer.Activate(false, false);
        MainRouteTraveller.SpeedUp(1.5f);

        UISystem.RemoveTutorialText(hitProjectilesText, true);

        yield return new WaitForSeconds(0.5f);

        UISystem.RemoveTutorialText(TargetsRemainingText, true);
    }

    public void ET_BeginHomingMissileTutorial()
    {
        Player.WeaponManager.CanSwingMeleeWeapon = true;

        StartCoroutine(RoutineHomingMissileTutorial());
    }

    private IEnumerator RoutineHomingMissileTutorial()
    {
        Vector2 anchorCentre = new Vector2(0.5f, 0.5f);
        TMP_SpriteAsset spriteAsset = null;

        Player.WeaponManager.CanFireAuxiliary = true;
        // Must be set before SpawnDrones, because DroneDestroyed only counts down and spawns
        // replacements while this is above 0.
        TargetsValue = 20;

        SpawnDrones();

        //------------------------
        // Homing Attack
        //------------------------
        string str = "<smallcaps>" + XMLReader.GetText("AUX_HomingSwords") + "</smallcaps>:\n" +
                         XMLReader.GetText("TUT_HomingAttack_0") + ": " +
                         XMLReader.GetText("INPUT_HOLD") + " " +
                         InputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Auxiliary, out spriteAsset) + "\n" +
                         XMLReader.GetText("TUT_HomingAttack_1");
        TutorialTextSet homingAttackText = UISystem.CreateTutorialText(
                str,
                new Vector2(-500f, -150f),
                anchorCentre, spriteAsset,
                0f, TextAlignmentOptions.TopLeft
            );

        yield return new WaitForSeconds(1f);

        TargetsRemainingText = UISystem.CreateTutorialText(
                null,
                new Vector2(-500f, 200f),
                anchorCentre, spriteAsset,
                0f, TextAlignmentOptions.MidlineLeft
            );
        TargetsRemainingText.Text.SetFontSize(FontSizeType.Large);
        TargetsRemainingText.Text.TextMesh.fontStyle = FontStyles.SmallCaps;
        UpdateTargetsRemainingText(1);

        // Ends after 20 drones are destroyed; each kill lowers TargetsValue and, while targets
        // remain, queues a replacement.
        while (TargetsValue > 0)
            yield return null;

        UISystem.RemoveTutorialText(homingAttackText, true);

        yield return new WaitForSeconds(0.5f);

        UISystem.RemoveTutorialText(TargetsRemainingText, true);

        yield return new WaitForSeconds(0.5f);

        // Remaining drones get mode 1 with a direction opposite their spawn point's forward, using
        // SpawnID to find the point.
        foreach (Entity drone in DroneList)
            if (drone != null && drone.IsAlive)
            {
                DroneBase db = drone.GetComponent<DroneBase>();
                db.SetAsTutorialDrone(1, -DroneSpawnPointList[drone.SpawnID].transform.forward);
            }
        
        yield return new WaitForSeconds(0.25f);

        // Re-enables the destroyer, which the earlier sections never turned back on.
        Player.WeaponManager.CanFireDestroyer = true;
        MainRouteTraveller.SpeedUp(1.5f);

        UISystem.RemoveAllLines(true);
    }

    public void ET_BeginBoostTutorial()
    {
        StartCoroutine(RoutineBoostTutorial());
    }

    public void ET_CloseToBreakThrough()
    {
        State = 1;
    }

    /// <summary>
    /// Only acts while State is 1, that is between ET_CloseToBreakThrough and
    /// ET_BreakThroughSuccess; it slows the route using the distances on the node passed in the
    /// event message.
    /// </summary>
    public void ET_SlowDown(EventMessage eventMessage)
    {
        if (State == 1)
        {
            RouteSplineEventNode eventNode = eventMessage.Object2.GetComponent<RouteSplineEventNode>();

            MainRouteTraveller.SlowDown(eventNode.Distance, eventNode.StopDistance);
        }        
    }

    public void ET_BreakThroughSuccess()
    {
        State = 2;
    }

    private IEnumerator RoutineBoostTutorial()
    {
        Player.WeaponManager.CanSwingMeleeWeapon = true;
        Player.WeaponManager.CanFireAuxiliary = true;
        Player.WeaponManager.CanUseBoost = true;

        float lineOffsetXBuffer = 15f;
        Vector2 anchorCentre = new Vector2(0.5f, 0.5f);
        TMP_SpriteAsset spriteAsset = null;

        // One line slot for the pointer to the boost bar revealed just below.
        UISystem.CreateUILineSet(1);

        PlayerHUD.RevealBoostBar();

        //------------------------
        // Boost Attack
        //------------------------
        string str = XMLReader.GetText("TUT_Boost") + ":\n" + XMLReader.GetText("INPUT_HOLD") + " " + InputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Boost, out spriteAsset);
        TutorialTextSet boostInputText = UISystem.CreateTutorialText(
                str,
                InputTextPos,
                anchorCentre, spriteAsset
            );

        yield return new WaitForSeconds(1f);

        //------------------------
        // Boost Explanation
        //------------------------
        Vector2 boostBarExpPos = new Vector2(200f, 180f);
        float boostBarExpWidth = 360f;

        // Wider box for languages whose text needs more room; any other language keeps the default
        // 360.
        switch (CurrentGameData.LanguageCurrent)
        {
            case LanguageType.German:
            case LanguageType.Spanish:
            case LanguageType.Polish:
            case LanguageType.Portuguese:
            case LanguageType.BrazilianPortuguese:
                boostBarExpWidth = 460f;
            break;

            case LanguageType.French:
                boostBarExpWidth = 420f;
                break;
        }

        TutorialTextSet boostBarExplantionText = UISystem.CreateTutorialText(
                XMLReader.GetText("TUT_BoostBarExplanation"),
                new Vector2(boostBarExpPos.x - boostBarExpWidth * 0.5f, boostBarExpPos.y),
                anchorCentre, spriteAsset,
                boostBarExpWidth,
                TextAlignmentOptions.TopRight
            );
        // The line starts 15 units right of the box edge, at (215, 180), and runs to (530, 260).
        UISystem.DrawLineBetween2Points(
            0,
            boostBarExpPos + Vector2.right * lineOffsetXBuffer,
            new Vector2(530f, 260f)
        );

        //------------------------
        // Waiting For Input
        //------------------------
        while (State == 0)
            yield return null;

        UISystem.RemoveAllLines(false);
        UISystem.RemoveTutorialText(boostInputText, true);
        UISystem.RemoveTutorialText(boostBarExplantionText, true);

        yield return new WaitForSeconds(1f);

        //------------------------
        // Boost To Break Through Text
        //------------------------
        TutorialTextSet boostBreakThroughText = new TutorialTextSet();
        bool boostBreakThroughTextAppeared = false;
        // The prompt only appears if the break-through is still pending after the 1 s pause; if
        // State already reached 2, it is skipped.
        if (State == 1)
        {
            str = UISystem.TextManager.GetBoostToBreakThroughStr(out spriteAsset);
            boostBreakThroughText = UISystem.CreateTutorialText(
                    str,
                    InputTextPos,
                    anchorCentre, spriteAsset
                );
            boostBreakThroughTextAppeared = true;

            // Refills fuel so the player can boost through straight away.
            RestorePlayerBoost();
        }

        while (State == 1)
            yield return null;

        if (boostBreakThroughTextAppeared)
            UISystem.RemoveTutorialText(boostBreakThroughText, true);

        MainRouteTraveller.SpeedUp(1.1f);
    }

    private void RestorePlayerBoost()
    {
        // Sets fuel to full; called by the boost sections so a lack of fuel cannot block the
        // required boost.
        Player.Fuel = Player.FuelMax;
    }

    public void ET_BeginBoostSlashTutorial()
    {
        StartCoroutine(RoutineBoostSlashTutorial());
    }

    private IEnumerator RoutineBoostSlashTutorial()
    {
        Vector2 anchorCentre = new Vector2(0.5f, 0.5f);
        TMP_SpriteAsset spriteAsset = null;

        Player.WeaponManager.CanSwingMeleeWeapon = true;
        Player.WeaponManager.CanFireAuxiliary = true;
        Player.WeaponManager.CanUseBoost = true;

        yield return new WaitForSeconds(1f);

        Character enemy = SpawnLargeEnemy(BoostSlashEnemySpawnPoint.transform.position);
        // The spawned large enemy must have a JellyChampion component, or the call on the next
        // line fails.
        JellyChampion eObj = enemy.GetComponent<JellyChampion>();
        eObj.SetAsBoostSlashTutorialEnemy();

        TutorialTextSet boostSlashText = UISystem.CreateTutorialText(
                 XMLReader.GetText("TUT_BoostSlash"),
                InputTextPos,
                anchorCentre, spriteAsset
            );

        yield return new WaitForSeconds(0.5f);
        // Refuels half a second after the prompt appears, then again after the enemy dies, so both
        // boost slashes can be done.
        RestorePlayerBoost();

        while (eObj != null && eObj.IsAlive)
            yield return null;

        UISystem.RemoveTutorialText(boostSlashText, true);
        MainRouteTraveller.SpeedUp(1.5f);

        yield return new WaitForSeconds(1f);

        TutorialTextSet boostInvincibleText = UISystem.CreateTutorialText(
                XMLReader.GetText("TUT_BoostInvincible"),
                new Vector2(0f, 200f),
                anchorCentre, spriteAsset
            );

        // Restarts the waves while the player is invulnerable from boosting;
        // ET_EndBoostSlashTutorial clears IsSpawningWaves to stop them.
        StartCoroutine(RoutineSpawnWaves());

        RestorePlayerBoost();

        // Holds the text until ET_EndBoostSlashTutorial sets State to 3; if State is not 2 here,
        // the text is removed at once.
        while (State == 2)
            yield return null;
        
        UISystem.RemoveTutorialText(boostInvincibleText, true);
    }

    public void ET_EndBoostSlashTutorial()
    {
        IsSpawningWaves = false;

        State = 3;
    }

    public void ET_BeginTurnTutorial()
    {
        // Registers this stage with the turn menu so the menu's choice comes back through
        // AutoTurnModeSelected or ManualTurnModeSelected.
        UISystem.MenuDictionary[MenuType.TurnTutorial].GetComponent<MenuTurnTutorial>().TutorialStage = this;
        StartCoroutine(RoutineTurnTutorial());
    }

    private IEnumerator RoutineTurnTutorial()
    {
        yield return new WaitForSeconds(1.2f);

        // Sends line groups in from behind, giving the player a reason to turn around.
        StraightLineGroupBehindSpawner.Go(this, MainRouteData.RightDir, MainRouteData.UpDir, MainRouteData.ForwardDir);
        
        yield return new WaitForSeconds(2.2f);

        UISystem.OpenMenu(MenuType.TurnTutorial, false);
    }

    public void AutoTurnModeSelected()
    {
        ReturnFromTurnMenu(false);
    }

    public void ManualTurnModeSelected()
    {
        ReturnFromTurnMenu(true);
    }

    /// <summary>
    /// Resumes the game before starting the turn routine; the routine's waits would not advance
    /// while the game is paused.
    /// </summary>
    private void ReturnFromTurnMenu(bool manualMode)
    {
        ResumeGame();
        
        StartCoroutine(RoutineAutoTurn(manualMode));
    }

    /// <summary>
    /// In both modes the player is turned automatically with AutoTurn(-1); manual mode only adds
    /// the turn input prompt.
    /// </summary>
    private IEnumerator RoutineAutoTurn(bool manualMode)
    {
        Vector2 anchorCentre = new Vector2(0.5f, 0.5f);

        yield return new WaitForSeconds(0.45f);
        PlayerControl.TurnLocked = false;
        Player.ReturnFromPauseMenu();

        Player.AutoTurn(-1);

        TutorialTextSet turnInputText = new TutorialTextSet();
        if (manualMode)
        {
            TMP_SpriteAsset spriteAsset = null;
            string str = InputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Turn, out spriteAsset) + ": " +
                                XMLReader.GetText("ACTION_TURN");
            turnInputText = UISystem.CreateTutorialText(
                    str,
                    InputTextPos,
                    anchorCentre, spriteAsset
                );
        }

        // Waits until FacingDir is no longer 1, meaning the turn has happened.
        while (Player.FacingDir == 1)
            yield return null;

        yield return new WaitForSeconds(3f);

        if (manualMode)
            UISystem.RemoveTutorialText(turnInputText, true);

        StraightLineGroupBehindSpawner.Stop();
        MainRouteTraveller.SpeedUp(1.5f);

        yield return new WaitForSeconds(1.8f);

        // Turns the player back with AutoTurn(1) after the behind spawner stops and the route
        // speeds up.
        Player.AutoTurn(1);
    } 

    public void ET_PrepareLandingPad()
    {
        Player.WeaponManager.CanSwingMeleeWeapon = true;
        Player.WeaponManager.CanFireAuxiliary = true;
        Player.WeaponManager.CanUseBoost = true;

        // Uses the first landing pad token's pad and blocks landing on it until the checkpoint
        // routine restores it.
        LandingPad = LandingPadTokenArray[0].LandingPad;

        LandingPad.LandingPadToken.LandingBlocked = true;
        LandingPad.SetupForTutorial();
    }

    public void ET_BeginCheckpointTutorial()
    {
        StartCoroutine(RoutineCheckpointTutorial());
    }

    private IEnumerator RoutineCheckpointTutorial()
    {
        Vector2 anchorCentre = new Vector2(0.5f, 0.5f);
        TMP_SpriteAsset spriteAsset = null;

        float counter = 0f;

        yield return new WaitForSeconds(0.75f);

        TutorialTextSet checkpointText = UISystem.CreateTutorialText(
                XMLReader.GetText("TUT_Checkpoint_0") + "\n" + XMLReader.GetText("TUT_Checkpoint_1"),
                new Vector2(0f, 200f),
                anchorCentre, spriteAsset
            );

        yield return new WaitForSeconds(0.75f);

        // First restore step, after which the routine waits for the pad to report the Active
        // state.
        LandingPad.TutorialRestore_1();

        // The short wait before polling gives the pad time to leave its previous state.
        yield return new WaitForSeconds(0.4f);
        while (LandingPad.LPState != LandingPadState.Active)
            yield return null;

        UISystem.RemoveTutorialText(checkpointText, true);

        yield return new WaitForSeconds(1.25f);

        // The destroy-checkpoint part only runs when checkpoints can be destroyed.
        if (Stage.CanDestroyCheckpoints)
        {
            LandingPad.TutorialRestore_2();

            TutorialTextSet checkpointDestroyText_0 = UISystem.CreateTutorialText(
                    XMLReader.GetText("TUT_Checkpoint_Destroy_0"),
                    new Vector2(0f, 200f),
                    anchorCentre, spriteAsset
                );

            TutorialTextSet checkpointDestroyText_1 = UISystem.CreateTutorialText(
                    XMLReader.GetText("TUT_Checkpoint_Destroy_1"),
                    new Vector2(0f, -180f),
                    anchorCentre, spriteAsset,
                    550f
                );

            yield return new WaitForSeconds(1f);

            // Ends after 9 s of unpaused time (the counter only grows while Stage.CanUpdate), or
            // sooner if the pad leaves the Active state.
            while (counter < 9f && LandingPad.LPState == LandingPadState.Active)
            {
                if (Stage.CanUpdate)
                    counter += Time.deltaTime;

                yield return null;
            }

            UISystem.RemoveTutorialText(checkpointDestroyText_0, true);
            UISystem.RemoveTutorialText(checkpointDestroyText_1, true);
        }

        MainRouteTraveller.SpeedUp(1.5f);
    }

    #endregion Tutorial Events

    /// <summary>
    /// Triggers one wave every 2.4 s in array order, looping; with three waves the order is 0, 1,
    /// 2, 0, and so on. The one WaitForSeconds object is reused for every wait.
    /// </summary>
    private IEnumerator RoutineSpawnWaves()
    {
        IsSpawningWaves = true;

        int waveCurrent = 0;
        YieldInstruction yieldWaveSpawnTime = new WaitForSeconds(2.4f);
        while (IsSpawningWaves)
        {
            EnemyWaveArray[waveCurrent].Trigger(this);
            waveCurrent++;
            if (waveCurrent == EnemyWaveArray.Length)
                waveCurrent = 0;
            yield return yieldWaveSpawnTime;
        }
    }

    /// <summary>
    /// Spawns the prefab through the base SpawnEnemy, moves it to pos and returns its Character, so
    /// callers can watch whether it is alive.
    /// </summary>
    public Character SpawnLargeEnemy(Vector3 pos)
    {
        EnemyControl enemy = SpawnEnemy(LargeEnemyObj);
        enemy.Character.SetPosition3D(pos);

        return enemy.Character;
    }

    private void SpawnDrones()
    {
        StartCoroutine(RoutineSpawnDrones());
    }

    private IEnumerator RoutineSpawnDrones()
    {
        // Replaces the list on each call; drones are spawned 0.1 s apart, one per spawn point,
        // with the point's index as the id.
        DroneList = new List<Entity>();
        YieldInstruction spawnYieldTime = new WaitForSeconds(0.1f);
        int i = 0;
        foreach (Transform point in DroneSpawnPointList)
        {
            SpawnDrone(point.transform.position, point.transform.forward, i);
            i++;
            yield return spawnYieldTime;
        }
    }

    /// <summary>
    /// If the pool returns no enemy, the drone is skipped and nothing is added to DroneList.
    /// </summary>
    private void SpawnDrone(Vector3 pos, Vector3 dir, int id)
    {
        EnemyControl eControl = base.SpawnEnemy(PooledEnemyType.DroneBasic);
        if (eControl != null)
        {
            DroneBase db = eControl.GetComponent<DroneBase>();
            db.SpawnID = id;
            // Passes a position 6 units back along the spawn direction together with the spawn
            // point itself.
            db.SetupDrone(DroneArea, pos - dir * 6f, pos, false, null);
            db.SetAsTutorialDrone(0, Vector3.zero);
            // Routes the drone's unregistration to DroneDestroyed, which drives the target count
            // and respawning.
            db.EntityUnregisteredFunction = DroneDestroyed;
            DroneList.Add(db);
        }
    }
    
    /// <summary>
    /// Counts a kill only while targets remain. When TargetsValue goes from 1 to 0, the text shows
    /// 0 and a replacement is still queued, but it spawns nothing because it checks again. The
    /// entity is removed from DroneList in every case.
    /// </summary>
    private void DroneDestroyed(Entity entity)
    {
        if (TargetsValue > 0)
        {
            TargetsValue = Mathf.Clamp(TargetsValue - 1, 0, 100);
            UpdateTargetsRemainingText(1);

            StartCoroutine(RoutineSpawnReplaceDrone(entity.SpawnID));
        }
        DroneList.Remove(entity);
    }

    /// <summary>
    /// Waits 1.3 s, then respawns at the same point only if targets are still left, so no drones
    /// appear after the count reaches 0.
    /// </summary>
    private IEnumerator RoutineSpawnReplaceDrone(int id)
    {
        yield return new WaitForSeconds(1.3f);

        if (TargetsValue > 0)
            SpawnDrone(DroneSpawnPointList[id].transform.position, DroneSpawnPointList[id].transform.forward, id);
    }

    /// <summary>
    /// Mode 0 writes the projectile counter as "hits / ProjectilesToHit", and mode 1 writes only
    /// the drone targets left. Any other mode, or a set with no Text object, leaves the text
    /// unchanged.
    /// </summary>
    private void UpdateTargetsRemainingText(int i)
    {
        if (TargetsRemainingText.Text != null)
        {
            switch (i)
            {
                case 0:
                    TargetsRemainingText.Text.TextMesh.text = XMLReader.GetText("TUT_ProjectilesHit") + ":  " + TargetsValue.ToString() + " / " + ProjectilesToHit.ToString();
                break;

                case 1:
                    TargetsRemainingText.Text.TextMesh.text = XMLReader.GetText("TUT_HomingAttack_Targets") + ":  " + TargetsValue.ToString();
                break;
            }
        }
    }
}
