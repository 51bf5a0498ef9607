/*
 * Runs a ring of resistance fighters that orbit and take turns firing, plus scripted event
 * handlers that place and move the Xyla mech, launch an airstrike, send a formation overhead and
 * fade out the city barrier effect. ET_Go builds the fighter list and starts two coroutines. The
 * per-frame one handles respawns, per-fighter updates and fire timing, and the one that yields
 * RunnerStage.YieldFixedUpdate advances two rotation angles and passes them to every fighter.
 * Fighters report their removal through FighterUnregistered, which stores their slot id in
 * MissingIdList so the respawn path can refill those slots. FlyAway turns replacement off, so
 * IsActive is cleared, ending both loops, once the list is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResistanceFighterManager : MonoBehaviour {

    [SerializeField]
    private RunnerStage RunnerStage;
    [SerializeField]
    private GameObject FighterObj;
    [SerializeField]
    private int FighterTotal = 4;
    [SerializeField]
    private GameObject XylaMechObj;
    [SerializeField]
    private Transform[] XylaFlightPoint1;
    [SerializeField]
    private Transform[] XylaFlightPoint2;
    [SerializeField]
    private Transform[] XylaHangarPoint;
    [SerializeField]
    private EventTrigger[] EventTriggerArray;
    [SerializeField]
    private Transform OverheadFighterPoint;
    [SerializeField]
    private SoundData OverheadFlightSound;
    [SerializeField]
    private PooledPTFX CityBarrierPTFX;
    [SerializeField]
    private PooledPTFX CityBarrierDeactivationPTFX;

    /// <summary>
    /// Degrees per second, so the main wheel makes a full turn in 7.2 seconds.
    /// </summary>
    private const float AngleRotationSpeed = 50f;
    /// <summary>
    /// Degrees per second, so the sideways wheel takes about 10.3 seconds per turn.
    /// </summary>
    private const float SidewaysAngleRotationSpeed = 35f;
    private const float FighterSpacingY = 1f;


    public XylaMech XylaMech { get; set; }
    private List<ResistanceFighter> FighterList { get; set; }
    /// <summary>
    /// Slot ids of fighters that have been removed and are waiting to be respawned into the same
    /// slot.
    /// </summary>
    private List<int> MissingIdList { get; set; }
    private bool IsActive { get; set; }
    private float AngleSpacing { get; set; }
    private bool CanFire { get; set; }
    private bool CanReplaceFighter { get; set; }
    private float Angle { get; set; }
    private float SidewaysAngle { get; set; }
    /// <summary>
    /// Index into FighterList of the fighter that fired last; it wraps because the list can shrink
    /// between shots.
    /// </summary>
    private int FighterToFire { get; set; }
    private float FighterFireCounter { get; set; }
    private float FighterFireCounterTarget { get; set; }
    private float[] KeepUpMultiplierArray { get; set; }
    private float SpawnNewFighterCounter { get; set; }


    /// <summary>
    /// The IsActive guard makes repeated triggers harmless, so fighters and coroutines are not
    /// created twice. With four fighters AngleSpacing is 90, so slot i starts at i * 90 degrees.
    /// The laser pool is registered before any fighter exists so the first shot has a pool to draw
    /// from.
    /// </summary>
    public void ET_Go() {

        if (IsActive == false) {
            AngleSpacing = 360f / FighterTotal;
            RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.ResistanceFighterLaser, true);
            IsActive = true;

            FighterList = new List<ResistanceFighter>();
            MissingIdList = new List<int>();
            KeepUpMultiplierArray = new float[] { 0.9f, 1.2f, 1f, 1.1f };

            for (int i = 0; i < FighterTotal; i++) {
                SpawnNewFighter(i);
            }

            CanFire = true;
            CanReplaceFighter = true;
            // The fire delay depends on FighterList.Count, so it is computed only after all
            // fighters are in the list.
            SetFireCounterTarget();
            StartCoroutine(RoutineUpdateNonFixed());
            StartCoroutine(RoutineUpdateFixed());
        }
    }


    /// <summary>
    /// Spawns the fighter for slot i, hooks its removal callback so the manager's list stays in
    /// step, and gives it a vertical position spaced by slot, a slot-specific follow multiplier and
    /// a start angle of AngleSpacing * i.
    /// </summary>
    private void SpawnNewFighter(int i) {

        EnemyControl enemyControl = RunnerStage.SpawnEnemy(FighterObj);
        enemyControl.Character.EntityUnregisteredFunction = FighterUnregistered;
        float yPos = Calculations.GetSpacedPosition(i, FighterTotal, FighterSpacingY);
        ResistanceFighter fighter = enemyControl.GetComponent<ResistanceFighter>();
        fighter.WallStageFighterSetup(i, yPos, FighterSpacingY * KeepUpMultiplierArray[i], AngleSpacing * i);
        FighterList.Add(fighter);
    }


    private IEnumerator RoutineUpdateNonFixed() {

        while (IsActive) {

            if (Stage.CanUpdate) {

                // Replacement waits until at most one fighter is left, then after 5 seconds of
                // accumulated update time refills every missing slot at once.
                if (FighterList.Count <= 1 && CanReplaceFighter) {
                    SpawnNewFighterCounter += Time.deltaTime;

                    if (SpawnNewFighterCounter >= 5f) {
                        SpawnNewFighterCounter = 0f;

                        foreach (int id in MissingIdList) {
                            SpawnNewFighter(id);
                        }

                        MissingIdList.Clear();
                        // The fighter count just changed, so the fire delay is recomputed for the
                        // new count.
                        SetFireCounterTarget();
                    }
                }

                if (FighterList.Count > 0) {

                    foreach (ResistanceFighter fighter in FighterList) {
                        fighter.UpdateNonFixed();
                    }
                }

                if (CanFire && FighterList.Count > 0) {
                    FighterFireCounter += Time.deltaTime;

                    if (FighterFireCounter >= FighterFireCounterTarget) {
                        SetFireCounterTarget();
                        FighterFireCounter = 0f;

                        // Increments before indexing, so fighters fire in list order; with a
                        // single fighter the index goes 0 to 1 and wraps straight back to 0.
                        if (++FighterToFire >= FighterList.Count) {
                            FighterToFire = 0;
                        }

                        FighterList[FighterToFire].StartFiring();
                    }
                }
            }

            yield return null;
        }
    }


    public void StopFiring() {
        CanFire = false;
    }


    /// <summary>
    /// Fixed-step movement loop; both wheels advance here so every fighter is positioned from the
    /// same pair of angles each step.
    /// </summary>
    private IEnumerator RoutineUpdateFixed() {

        while (IsActive) {

            if (Stage.CanUpdate) {

                // angle wheel
                Angle += AngleRotationSpeed * Time.deltaTime;

                // Subtracting instead of resetting keeps the overshoot, so 359 plus 2 becomes 1
                // rather than 0.
                if (Angle >= 360f) {
                    Angle -= 360f;
                }

                // sideways angle wheel
                SidewaysAngle += SidewaysAngleRotationSpeed * Time.deltaTime;

                if (SidewaysAngle >= 360f) {
                    SidewaysAngle -= 360f;
                }

                foreach (ResistanceFighter fighter in FighterList) {
                    fighter.UpdateFighterMovement(Angle, SidewaysAngle);
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }


    /// <summary>
    /// Called when a fighter entity unregisters. Its slot id is queued for respawn before it leaves
    /// the list. With fighters left, the fire delay is recomputed; with none left, the fire counter
    /// resets, and if replacement is off the manager deactivates.
    /// </summary>
    private void FighterUnregistered(Entity unregisteredFighter) {

        ResistanceFighter fighter = unregisteredFighter.GetComponent<ResistanceFighter>();
        MissingIdList.Add(fighter.Id);
        FighterList.Remove(fighter);

        if (FighterList.Count == 0) {
            FighterFireCounter = 0f;

            if (CanReplaceFighter == false) {
                IsActive = false;
            }
        } else {
            SetFireCounterTarget();
        }
    }


    private void SetFireCounterTarget() {
        // Base delay is 3 seconds minus half a second per living fighter, scaled by 0.85 to 1.15.
        // Four fighters give 1 second (0.85 to 1.15), one fighter gives 2.5 seconds, so a thinner
        // ring fires less often.
        FighterFireCounterTarget = (3f - (FighterList.Count * 0.5f)) * Random.Range(0.85f, 1.15f);
    }


    /// <summary>
    /// Blocks further replacement. If there are no fighters to send away, the manager deactivates
    /// at once.
    /// </summary>
    public void FlyAway() {
        CanReplaceFighter = false;

        if (FighterList != null && FighterList.Count > 0) {
            StartCoroutine(RoutineFlyAway());
        } else {
            IsActive = false;
        }
    }


    private IEnumerator RoutineFlyAway() {

        // Iterates a copy because FighterList can change while this coroutine waits; the Contains
        // check skips fighters already removed during the 0.4 second gaps.
        foreach (ResistanceFighter fighter in new List<ResistanceFighter>(FighterList)) {

            if (FighterList.Contains(fighter) == false) {
                continue;
            }

            fighter.FlyAway();

            yield return new WaitForSeconds(0.4f);
        }

        // After 8 seconds any fighters still in the list are removed instantly, iterating a copy
        // again for the same reason.
        yield return new WaitForSeconds(8f);

        // remove any that are still left
        List<ResistanceFighter> tempList = new List<ResistanceFighter>(FighterList);

        foreach (ResistanceFighter fighter in tempList) {
            fighter.RemoveInstantly();
        }
    }


    public void ET_FightersFlyOverhead() {
        StartCoroutine(RoutineFightersFlyOverhead());
        StartCoroutine(RoutinePlayOverheadFlightSound());
    }


    private IEnumerator RoutinePlayOverheadFlightSound() {
        // Delays the flyover sound by 1.4 seconds from the start of the formation.
        yield return new WaitForSeconds(1.4f);
        RunnerStage.SoundPlayer.PlaySound(OverheadFlightSound);
    }


    /// <summary>
    /// Spawns 30 fighters, one every 0.15 seconds. The x and y slots cycle through 11 and 5 entries
    /// independently, so a given x and y pair comes back only every 55 spawns and none repeats in
    /// 30. For example, spawn 1 sits 2.4 units along the point's right and 4.8 units along its up.
    /// Each fighter turns from the point's rotation toward facing along its down direction.
    /// </summary>
    private IEnumerator RoutineFightersFlyOverhead() {

        YieldInstruction fighterSpawnInterval = new WaitForSeconds(0.15f);
        int spawnCount = 0;
        int spawnTotal = 30;
        float[] xArray = new float[] { 0f, 0.2f, -0.7f, 0.4f, -0.1f, 0.9f, -0.4f, 0.6f, -0.2f, 0.3f, -0.9f };
        float[] yArray = new float[] { 0f, 0.8f, -0.6f, 0.3f, -0.2f };
        float xSpacing = 12f;
        float ySpacing = 6f;
        int xSlot = 0;
        int ySlot = 0;

        Vector3 spawnCentre = OverheadFighterPoint.position;
        Vector3 up = OverheadFighterPoint.up;
        Vector3 right = OverheadFighterPoint.right;
        Quaternion endRotation = Quaternion.LookRotation(-OverheadFighterPoint.up);

        while (spawnCount < spawnTotal) {
            ResistanceFighter fighter = RunnerStage.SpawnEnemy(FighterObj).GetComponent<ResistanceFighter>();
            Vector3 pos = spawnCentre + right * xArray[xSlot] * xSpacing + up * yArray[ySlot] * ySpacing;
            fighter.FlyOverhead(pos, OverheadFighterPoint.rotation, endRotation);

            if (++xSlot == xArray.Length) {
                xSlot = 0;
            }

            if (++ySlot == yArray.Length) {
                ySlot = 0;
            }

            spawnCount += 1;
            yield return fighterSpawnInterval;
        }
    }


    /// <summary>
    /// Creates a new mech and gives it a back reference to this manager. On the outer city stage
    /// its colliders are switched off.
    /// </summary>
    public void SpawnXylaMech() {
        XylaMech = Instantiate(XylaMechObj).GetComponent<XylaMech>();
        XylaMech.EnemyControl.InitiateEnemyControl(RunnerStage, null);
        XylaMech.ResistanceFighterManager = this;

        if (RunnerStage.StageType == StageType.OuterCity) {
            XylaMech.EnableAllColliders(false);
        }
    }


    /// <summary>
    /// Hands the stage to remote control and sends the fighter ring away.
    /// </summary>
    public void ET_TherionCloseToUnderground() {
        RunnerStage.ChangeToRemoteControl(false, 1f);
        FlyAway();
    }


    public void ET_SetXylaToFlightPoint(EventMessage eventMessage) {
        if (eventMessage.Quantity == 1) {
            XylaMech.SetToFlightPointStart(XylaFlightPoint1[0]);
        }
    }


    /// <summary>
    /// Quantity picks the flight leg; leg 2 removes the mech when it arrives.
    /// </summary>
    public void ET_XylaFlyBeyondPoint(EventMessage eventMessage) {

        if (XylaMech != null) {

            switch (eventMessage.Quantity) {

                case 1:
                    XylaMech.FlyTo(XylaFlightPoint1[1].transform.position, 4.5f, 0);
                    break;

                case 2:
                    XylaMech.FlyTo(XylaFlightPoint2[1].transform.position, 6f, 1, RemoveXyla);
                    break;

                default:
                    break;
            }
        }
    }


    public void ET_XylaFlyTo(EventMessage eventMessage) {

        if (XylaMech != null) {

            switch (eventMessage.Quantity) {

                case 1:
                    XylaMech.FlyTo(eventMessage.Object2.transform.position, 4.5f, 0, this.XylaMech.ReachedFrontOfGate);
                    break;

                case 2:
                    XylaMech.FlyTo(eventMessage.Object2.transform.position, 4f, -1);
                    break;

                default:
                    break;
            }
        }
    }


    /// <summary>
    /// spawned stays true only if the mech already existed before this call. Quantity then picks a
    /// placement per stage type. On the outer city, cases 1 and 4 set the position to x 12 with a
    /// screen target of x 7, at heights 1 and 0.
    /// </summary>
    public void ET_SpawnXyla(EventMessage eventMessage) {

        bool spawned = true;

        if (XylaMech == null) {
            spawned = false;
            SpawnXylaMech();
        }

        switch (RunnerStage.StageType) {

            case StageType.OuterCity:

                switch (eventMessage.Quantity) {

                    case 1:
                        float yPos = 1f;
                        XylaMech.SetPosition2D(new Vector3(12f, yPos));
                        XylaMech.TargetScreenPos = new Vector3(7f, yPos);
                        break;

                    case 2:
                        XylaMech.SetToFlightPointStart(XylaFlightPoint1[1]);
                        break;

                    case 3:
                        XylaMech.SetToFlightPointStart(XylaFlightPoint2[0]);
                        break;

                    case 4:
                        XylaMech.SetPosition2D(new Vector3(12f, 0f));
                        XylaMech.TargetScreenPos = new Vector3(7f, 0f);
                        break;

                    case 5:
                        XylaMech.SetToFlightPointStart(XylaHangarPoint[0]);
                        break;

                    default:
                        break;
                }

                break;

            case StageType.Wall:

                switch (eventMessage.Quantity) {

                    case 1:
                        XylaMech.SetToFlightPointStart(XylaFlightPoint1[0]);
                        XylaMech.FlyTo(XylaFlightPoint1[1].transform.position, 4.5f, 0);
                        XylaMech.ForceFacingDir(1);
                        break;

                    case 2:
                        XylaMech.StartPlayerFollow(true);
                        break;

                    // Follow starts here only for a mech that already existed; a mech created by
                    // this call is not told to follow.
                    case 3:

                        if (spawned == false) {
                            XylaMech.StartPlayerFollow(true);
                        }

                        break;

                    case 4:
                        XylaMech.StartPlayerFollow(false);
                        break;

                    default:
                        break;
                }

                break;

            default:
                break;
        }        
    }


    public void ET_RemoveXyla() {
        RemoveXyla();
    }


    private void RemoveXyla() {
        if (XylaMech != null) {
            XylaMech.RemoveInstantly();
        }
    }


    /// <summary>
    /// Relies on XylaMech having been spawned earlier; unlike the other Xyla handlers there is no
    /// null check here.
    /// </summary>
    public void ET_XylaFlyAway(EventMessage eventMessage) {
        XylaMech.FlyAway(eventMessage);
    }


    public void ET_XylaLand() {
        XylaMech.LandAtPoint(XylaHangarPoint[1]);
    }


    /// <summary>
    /// Always creates a new mech and replaces the XylaMech reference before moving it to the
    /// landing point.
    /// </summary>
    public void XylaMechSetToLandPoint() {
        SpawnXylaMech();
        XylaMech.SetToLandingPoint(XylaHangarPoint[1]);
    }


    public void ET_Airstrike() {
        RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.AirstrikeMissile, true);
        StartCoroutine(RoutineAirstrike());
    }


    /// <summary>
    /// Fires 35 missiles. The timer starts at 1, so the first missile goes out on the first
    /// updating frame. The second follows 0.8 seconds later, then the interval drops to 0.16, so
    /// the rest take about 5.3 seconds. The launch centre is fixed once: the route position at
    /// ground height, raised 16 units and moved 4 units against rightDir. Missiles travel along
    /// rightDir tilted -45 degrees about forwardDir, and the ten-entry spacing table times 4
    /// spreads launch points from -3.6 to 4 units.
    /// </summary>
    private IEnumerator RoutineAirstrike() {

        float missileSpeed = 15f;
        float timer = 1f;
        float missileInterval = 0.8f;
        int missileCount = 0;
        int missileTotal = 35;
        float[] missileSpacingArray = new float[] { 0f, -0.3f, 0.7f, -0.5f, 0.4f, -0.9f, 0.8f, -0.1f, 1f, -0.7f };
        int arraySlotCount = 0;
        float missileSpacingRadiusX = 4f;

        Vector3 rightDir = RunnerStage.MainRouteData.RightDir;
        Vector3 forwardDir = RunnerStage.MainRouteData.ForwardDir;
        Vector3 missileLaunchCentre = new Vector3(RunnerStage.RoutePosition.x, 0f, RunnerStage.RoutePosition.z) + (Vector3.up * 16f) - (rightDir * 4f);
        Vector3 missileDir = Quaternion.AngleAxis(-45f, forwardDir) * rightDir;

        while (missileCount < missileTotal) {

            if (Stage.CanUpdate) {
                timer += Time.deltaTime;

                if (timer >= missileInterval) {
                    // Resetting to zero discards any overshoot, so the effective interval is never
                    // shorter than missileInterval.
                    timer = 0f;
                    RunnerStage.FirePooledProjectile(PooledProjectileType.AirstrikeMissile, missileLaunchCentre + (rightDir * missileSpacingArray[arraySlotCount] * missileSpacingRadiusX), missileDir, forwardDir, null, AttackerType.Player, missileSpeed, true, 1f);

                    if (++arraySlotCount == missileSpacingArray.Length) {
                        arraySlotCount = 0;
                    }

                    if (++missileCount == 2) {
                        missileInterval = 0.16f;
                    }
                }
            }

            yield return null;
        }       
    }


    public void TriggerEvent(int eventSlot) {
        EventTriggerArray[eventSlot].Trigger(RunnerStage);
    }


    /// <summary>
    /// Ownership is set before the module menu opens. An owned module skips the menu, and both
    /// paths end by triggering event slot 2.
    /// </summary>
    public void ET_GainHeartOfXyla() {

        if (RunnerStage.CurrentGameData.Modules[ModuleType.HeartOfXyla].Owned == false) {
            RunnerStage.CurrentGameData.Modules[ModuleType.HeartOfXyla].Owned = true;
            RunnerStage.GainModule(ModuleType.HeartOfXyla, ModuleMenuFinished);
        } else {
            ModuleMenuFinished(true);
        }
    }


    private void ModuleMenuFinished(bool com) {
        TriggerEvent(2);
    }


    public void ET_PlayBarrierPTFX() {
        CityBarrierPTFX.Go(RunnerStage);
    }


    public void ET_FadeOutBarrierPTFX() {
        MoodManager moodManager = RunnerStage.MoodManager;
        // Blends from the current mood to the last mood in MoodManager's list over 3 seconds.
        moodManager.ChangeMoodTimed(moodManager.MoodCurrent, moodManager.MoodList[moodManager.MoodList.Count - 1], 3f, EaseType.EaseInOutSine);
        CityBarrierDeactivationPTFX.Go(RunnerStage);
        StartCoroutine(RoutineFadeOutBarrier());
    }


    /// <summary>
    /// Raises _DistortionBlend from 0 to 1 over 2 seconds of update time, then hides the barrier
    /// renderer.
    /// </summary>
    private IEnumerator RoutineFadeOutBarrier() {

        float duration = 2f;
        float timer = 0f;
        Renderer ptfxRenderer = CityBarrierPTFX.GetPTFX.GetComponent<Renderer>();

        while (timer < 1f) {

            if (Stage.CanUpdate) {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                ptfxRenderer.material.SetFloat("_DistortionBlend", timer);
            }

            yield return null;
        }

        ptfxRenderer.enabled = false;
    }
}
