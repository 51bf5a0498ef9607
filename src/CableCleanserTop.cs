/*
 * Runs the upper body of a boss made of a head cannon, a core, a front guard and a connector, all
 * governed by a CableCleanserBase parent that supplies alive state, cleanser state, enemy control
 * and the core and connector death handlers. CleanserSetup must be called first: it wires the part
 * death callbacks, prepares cables and health bars, and starts an AI coroutine that roars, opens
 * the core and begins a chain of activities. Each activity coroutine ends by calling
 * RunNextActivity, which picks the next activity from the one just finished and from which parts
 * survive, so one chain runs at a time. UpdateNonFixed smooths the aim angle and animates hanging
 * cables and main bones every frame, while the public methods lower in the file handle the end of
 * the route and the death phases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CableCleanserTop : Character
{
    /// <summary>
    /// Set once in CleanserSetup; every AI decision reads its IsAlive and CleanserState.
    /// </summary>
    private CableCleanserBase Parent
    {
        get; set;
    }

    /// <summary>
    /// The activity now running. RunNextActivity reads it to choose the successor, and RunActivity
    /// compares against it to detect back-to-back fighter launches.
    /// </summary>
    private CleanserActivityType ActivityStatus
    {
        get; set;
    }

    // General
    [SerializeField] private Transform AimPointTrans = null;
    /// <summary>
    /// Only element 1 is read, as the position passed to BossExplode in Explode.
    /// </summary>
    [SerializeField] private Transform[] BoneArray = null;
    /// <summary>
    /// Each bone is rotated every frame by a wobble plus a third of AimAngle.
    /// </summary>
    [SerializeField] private CleanserMainBone[] MainBoneArray = null;
    /// <summary>
    /// Each cable bone is moved every frame in a small circle around its base position.
    /// </summary>
    [SerializeField] private List<CleanserHangingCable> HangingCableList = null;
    [SerializeField] public Material DestroyedPartMaterial = null;
    [SerializeField] public PooledPTFXReference HangingCableExplosionRef = null;
    /// <summary>
    /// RoutineLaunchFighters only uses indices 0 and 1, alternating between them.
    /// </summary>
    [SerializeField] private Transform[] FighterSpawnPointArray = null;

    // Head
    [SerializeField] private SingleAxisTurretBodyPart HeadCannon = null;

    // Core
    [SerializeField] private CableCleanserCore CleanserCore = null;
    [SerializeField] private SoundData CoreShotSound = null;

    // Connector
    [SerializeField] private BodyPart FrontGuard = null;
    [SerializeField] public BodyPart Connector = null;
    [SerializeField] private PooledPTFX PreDeathExplosionPTFX = null;
    [SerializeField] private Transform ExplodePointCentreTrans = null;
    [SerializeField] private PooledPTFX ExplodePTFX = null;
    [SerializeField] private Collider[] TerrainColliderArray = null;
    [SerializeField] private Renderer[] HideArray = null;
    /// <summary>
    /// Enabled at setup without a route connection, deactivated in ConnectorDestroyed and hidden in
    /// Explode.
    /// </summary>
    [SerializeField] private CableBuilder[] ConnectorCableArray = null;
    [SerializeField] private PooledPTFX ConnectorPTFX = null;
    [SerializeField] private ParticleSystem ConnectorDestroyedPTFX = null;
    /// <summary>
    /// Detached to the scene root at AI start, so it is destroyed explicitly in RemoveInstantly and
    /// RoutineExplode rather than with this object.
    /// </summary>
    [SerializeField] private ProjectilePool LightningPool = null;

    /// <summary>
    /// Smoothed toward AimAngleTarget each frame; it only feeds the main bones' X offset.
    /// </summary>
    private float AimAngle
    {
        get; set;
    }
    private float AimAngleTarget
    {
        get; set;
    }
    /// <summary>
    /// Velocity state that SmoothDampAngle carries between frames, so it must persist across calls.
    /// </summary>
    private float AimAngleVelRef = 0;
    private const float AimAngleVelDuration = 1f;
    private const float AimAngleLimitUpper = 15;
    private const float AimAngleLimitLower = -15;
    /// <summary>
    /// For example, an AimAngle of -25 gives each main bone an X offset of about -8.3 degrees.
    /// </summary>
    private const float BoneAngleMultiplier = 0.333f;

    /// <summary>
    /// Returns false; AxisPosition is set instead in UpdateNonFixed from the aim point.
    /// </summary>
    protected override bool AutomaticallyUpdateAxisPosition
    {
        get
        {
            return false;
        }
    }

    // visual effects
    private const string SHAKE_ID = "CC";

    /// <summary>
    /// Cable circle cycles per second: 0.6 from setup, eased to 0 by RoutineSlowDownEngine.
    /// </summary>
    private float HangingCableMoveSpeed
    {
        get; set;
    }

    /// <summary>
    /// Normalised phase of the cable circle, kept in [0, 1).
    /// </summary>
    private float HangingCableTimer
    {
        get; set;
    }

    private const float angle360 = 360f;

    private float BoneWobbleSpeed
    {
        get; set;
    }
    /// <summary>
    /// Wraps at 2, so with the setup speed of 2 it wraps once per second.
    /// </summary>
    private float BoneWobbleTimer = 0;

    /// <summary>
    /// Interpolation is switched off while the transform is placed and restored at the end, so the
    /// jump to initialPos is not smoothed over.
    /// </summary>
    public void CleanserSetup(CableCleanserBase parent, Vector3 initialPos)
    {
        RB.interpolation = RigidbodyInterpolation.None;

        Parent = parent;        
        transform.position = initialPos;
        transform.rotation = RunnerStage.MainRouteData.RotationLeft;

        // The head cannon stays idle except during the window that RoutineTurretFire opens.
        HeadCannon.CanAct = false;
        HangingCableMoveSpeed = 0.6f;
        BoneWobbleSpeed = 2f;

        PersonalForward = Parent.PersonalForward;
        PersonalUp = Parent.PersonalUp;
        
        // The connector's colliders are re-enabled only in FrontGuardDestroyed, once the guard in
        // front of it is gone.
        CleanserCore.EnableAllColliders(false);
        Connector.EnableAllColliders(false);

        // Core and connector deaths are reported to the parent; the front guard's death is handled
        // here.
        CleanserCore.EntityDeathFunction = new EntityFunction(Parent.CoreDestroyed);
        Connector.EntityDeathFunction = new EntityFunction(Parent.ConnectorDestroyed);
        FrontGuard.EntityDeathFunction = new EntityFunction(FrontGuardDestroyed);

        foreach (CableBuilder cableBuilder in ConnectorCableArray)
        {
            cableBuilder.Initiate(RunnerStage);
            cableBuilder.EnableCableWithoutRouteConnection(true);
        }

        foreach (BodyPart bodyPart in BodyPartList)
        {
            bodyPart.BodyPartAddMiniHealthBar();
        }

        RB.interpolation = RigidbodyInterpolation.Interpolate;

        StartCoroutine(RoutineRunAI());
    }

    /// <summary>
    /// In Normal state the cycle is LaunchFighters, HeadCannonFire, CoreFire, then LaunchFighters
    /// again, skipping the head cannon or core once dead; with both dead it launches fighters
    /// repeatedly. In ReachedEndSpecialActions it always launches fighters. A dead parent or any
    /// other state starts nothing, which ends the chain.
    /// </summary>
    private void RunNextActivity()
    {
        if (Parent.IsAlive)
        {
            switch (Parent.CleanserState)
            {
                case CleanserState.Normal:
                    switch (ActivityStatus)
                    {
                        case CleanserActivityType.LaunchFighters:
                            if (HeadCannon.IsAlive)
                            {
                                RunActivity(CleanserActivityType.HeadCannonFire); 
                            }
                            else if (CleanserCore.IsAlive)
                            {
                                RunActivity(CleanserActivityType.CoreFire);
                            }
                            else
                            {
                                RunActivity(CleanserActivityType.LaunchFighters); // if both head and core are destroyed, do this
                            }
                            break;

                        case CleanserActivityType.HeadCannonFire:
                            if (CleanserCore.IsAlive)
                            {
                                RunActivity(CleanserActivityType.CoreFire); 
                            }
                            else
                            {
                                RunActivity(CleanserActivityType.LaunchFighters); // if both head and core are destroyed, do this
                            }

                            break;

                        case CleanserActivityType.CoreFire:
                            RunActivity(CleanserActivityType.LaunchFighters);
                            break;
                    }
                    break;

                case CleanserState.ReachedEndSpecialActions:
                    // Skipped after CoreFire, whose routine already makes this call when the state
                    // is not Normal.
                    if(ActivityStatus != CleanserActivityType.CoreFire && CleanserCore.IsAlive)
                    {
                        CleanserCore.OpenCore(false);
                    }
                    RunActivity(CleanserActivityType.LaunchFighters);
                    break;
            }
        }
    }

    /// <summary>
    /// Records the activity and starts its coroutine; consecutiveLaunch is true only when a fighter
    /// launch follows another, which adds a 2 second delay in RoutineLaunchFighters.
    /// </summary>
    private void RunActivity(CleanserActivityType activityType)
    {
        bool consecutiveLaunch = false;
        if(ActivityStatus == CleanserActivityType.LaunchFighters && activityType == CleanserActivityType.LaunchFighters)
        {
            consecutiveLaunch = true;
        }

        // Must come after the comparison above, which needs the previous activity.
        ActivityStatus = activityType;

        switch (ActivityStatus)
        {
            case CleanserActivityType.LaunchFighters:
                StartCoroutine(RoutineLaunchFighters(consecutiveLaunch));
                break;

            case CleanserActivityType.HeadCannonFire:
                StartCoroutine(RoutineTurretFire());
                break;

            case CleanserActivityType.CoreFire:
                StartCoroutine(RoutineCoreFire());
                break;
        }
    }

    public void ReachedCloseToEnd()
    {
        if (CleanserCore.IsAlive)
        {
            CleanserCore.OpenCore(false);
        }
    }

    /// <summary>
    /// Waits 1.5 seconds, roars, waits another 1.5, then starts the first activity if the parent
    /// still lives; the closing loop only keeps the coroutine running until the parent dies.
    /// </summary>
    IEnumerator RoutineRunAI()
    {
        yield return new WaitForSeconds(1.5f);

        Parent.PlayRoarSound(0);

        yield return new WaitForSeconds(1.5f);

        if (Parent.IsAlive)
        {
            CleanserCore.OpenCore(true);

            // Placed at the world origin with no rotation after detaching, so strikes no longer
            // follow the boss.
            LightningPool.transform.SetParent(null);
            LightningPool.transform.position = Vector3.zero;
            LightningPool.transform.localEulerAngles = Vector3.zero;
            LightningPool.Initiate(RunnerStage);

            RunActivity(CleanserActivityType.LaunchFighters);
        }

        while (Parent.IsAlive)
        {
            yield return null;
        }
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        AxisPosition = RunnerStage.GetAxisPos(AimPointTrans.transform.position, Parent.PersonalUp, Parent.PersonalRight);

        AimAngle = Mathf.SmoothDampAngle(AimAngle, AimAngleTarget, ref AimAngleVelRef, AimAngleVelDuration);

        //hanging cables
        HangingCableTimer += Time.deltaTime * HangingCableMoveSpeed;
        if (HangingCableTimer >= 1)
        {
            HangingCableTimer -= 1;
        }

        foreach (var hangingCable in HangingCableList)
        {
            // The per-cable offset can push the phase past 1, so it is wrapped again; for example
            // 0.8 + 0.5 = 1.3 becomes 0.3, which is 108 degrees around the circle.
            float timerApplied = HangingCableTimer + hangingCable.TimeOffset;

            while (timerApplied >= 1)
            {
                timerApplied -= 1;
            }

            Vector2 offsetPos = Calculations.GetPointAroundCircle(0.15f, timerApplied * angle360);
            
            // Reset to the base position before adding the offset, otherwise offsets would pile up
            // across frames.
            hangingCable.Bone.transform.localPosition = hangingCable.BoneBasePosition;
            // The 0.15 radius offset is applied in the bone's own forward/up plane.
            hangingCable.Bone.transform.position += hangingCable.Bone.transform.forward * offsetPos.x + hangingCable.Bone.transform.up * offsetPos.y;
        }

        // main bones
        BoneWobbleTimer += Time.deltaTime * BoneWobbleSpeed;
        if (BoneWobbleTimer >= 2)
        {
            BoneWobbleTimer -= 2;
        }

        foreach (var mainBone in MainBoneArray)
        {
            mainBone.AngleOffsetX = AimAngle * BoneAngleMultiplier;
            mainBone.Update(BoneWobbleTimer);
        }
    }

    /// <summary>
    /// Aims only while this part is to the right of the target (greater x), using a direction
    /// limited to -15..15 degrees; otherwise the target angle resets to 0.
    /// </summary>
    private void LookAtTarget()
    {
        Vector3 targetPos = Parent.EnemyControl.TargetAxisPosition;
        Vector2 dirToTarget = Parent.EnemyControl.DirToTargetWithAngleLimit(AxisPosition, targetPos, AimAngleLimitUpper, AimAngleLimitLower);
        float targetAngle = 0;

        if (AxisPosition.x > Parent.EnemyControl.TargetAxisPosition.x)
        {
            targetAngle = 270 - Calculations.GetAngle(dirToTarget);
        }
        else
        {
            AimAngleTarget = 0;
        }

        // Changes of 2 degrees or less leave the target unchanged.
        if (Mathf.Abs(targetAngle - AimAngleTarget) > 2)
        {
            AimAngleTarget = targetAngle;
        }

    }

    /// <summary>
    /// Makes 8 spawn attempts 0.275 seconds apart, alternating the two spawn points, with launch
    /// speeds rising 5, 5, 6, 6, 7, 7, 8, 8, then waits 1 second and moves on. It stops early if
    /// the parent dies, and then starts no next activity.
    /// </summary>
    private IEnumerator RoutineLaunchFighters(bool consecutiveLaunch)
    {
        int spawnTotal = 8;
        int spawnPointSlot = 0;
        int launchSpeedSlot = 0;
        YieldInstruction spawnInterval = new WaitForSeconds(0.275f);
        float[] launchSpeed = new float[8] { 5f, 5f, 6f, 6f, 7f, 7f, 8f, 8f };

        // this is meant to fix the bug where enemy goes into merge route later than expected
        if (consecutiveLaunch)
        {
            yield return new WaitForSeconds(2f);
        }

        while (spawnTotal > 0 && Parent.IsAlive)
        {
            EnemyControl enemy = RunnerStage.SpawnEnemy(PooledEnemyType.ClawFighter, null);

            // A null spawn skips the launch but still advances the counters, so the loop always
            // ends after 8 attempts.
            if (enemy != null)
            {
                // Fighters launched here are given a BloodMetalValueCurrent of 0.
                enemy.Character.BloodMetalValueCurrent = 0;
                enemy.GetComponent<FlyingEnemy>().LaunchModuleGo(FighterSpawnPointArray[spawnPointSlot], -1, launchSpeed[launchSpeedSlot]);
            }

            spawnPointSlot++;
            if (spawnPointSlot == 2)
            {
                spawnPointSlot = 0;
            }
            spawnTotal--;
            launchSpeedSlot++;

            yield return spawnInterval;
        }

        yield return new WaitForSeconds(1);

        if (Parent.IsAlive)
        {
            RunNextActivity();
        }
    }

    /// <summary>
    /// Opens a 2.8 second window for the head cannon, starting its charge-up after 1.8 seconds only
    /// if it is still alive, then closes the window before moving on.
    /// </summary>
    private IEnumerator RoutineTurretFire()
    {
        HeadCannon.CanAct = true;

        yield return new WaitForSeconds(1.8f);

        if (HeadCannon.IsAlive)
        {
            HeadCannon.StartChargeUp();
        }

        yield return new WaitForSeconds(1f);

        HeadCannon.CanAct = false;
        RunNextActivity();
    }

    /// <summary>
    /// State 0 waits 1 second, state 1 charges for 0.8 seconds, and state 2 fires three volleys 0.3
    /// seconds apart of 4, 3 and 4 plasma orbs. Time only advances while Stage.CanUpdate, and the
    /// loop ends early if the core dies. It then waits 2 seconds and moves on.
    /// </summary>
    private IEnumerator RoutineCoreFire()
    {
        float timer = 0;
        int state = 0;
        int volleyTotal = 3;
        int volleyCount = 0;
        float volleyInterval = 0.3f;

        float shotSpeed = 5f;

        // The core's first hit collider is ignored by the orbs it fires.
        Collider[] ignoreColliderArray = new Collider[] { CleanserCore.HitColliders[0].Collider };

        float angle1 = 20f;
        float angle2 = 40f;
        float angle3 = 60f;
        // Each row is one volley's fan of angles about PersonalForward: plus and minus 20 and 60,
        // then 0 and plus and minus 40, then the first pattern again.
        float[][] shotAngleArray = new float[][]
        {
            new float[] { angle1, -angle1, angle3, -angle3  },
            new float[] { 0f, angle2, -angle2 },
            new float[] { angle1, -angle1, angle3, -angle3 }
        };

        while (CleanserCore.IsAlive && state < 3)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if(timer >= 1)
                        {
                            CleanserCore.EnableChargeUp(true);
                            timer = 0;
                            state++;
                        }
                        break;

                    case 1:
                        if (timer >= 0.8f)
                        {
                            CleanserCore.EnableChargeUp(false);
                            // Starting at volleyInterval makes the first volley fire on the next
                            // updating frame, with no extra 0.3 second wait.
                            timer = volleyInterval;
                            state++; // enable to continue shooting
                        }
                        break;

                    case 2:
                        if(timer>= volleyInterval)
                        {
                            Vector3 spawnPos = RunnerStage.GetFlattenedZPosition(CleanserCore.Turret.transform.position, PersonalForward);
                            Vector3 baseDir = RunnerStage.GetFlattenedZDir(CleanserCore.Turret.transform.forward, PersonalForward );
                            SoundPlayer.PlaySound(CoreShotSound);

                            for(int i=0;i< shotAngleArray[volleyCount].Length; i++)
                            {
                                Vector3 dir = Quaternion.AngleAxis(shotAngleArray[volleyCount][i], PersonalForward) * baseDir;
                                RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb,
                                    spawnPos, dir, PersonalForward, CleanserCore.Turret, AttackerType.Enemy, shotSpeed, false, ignoreColliderArray);

                            }

                            timer = 0;
                            volleyCount++;
                            if(volleyCount == volleyTotal)
                            {
                                state++;
                            }
                        }
                        break;
                } 
            }

            yield return null;
        }

        // Turns off a charge-up left running if the core died mid-sequence.
        if (!CleanserCore.IsAlive)
        {
            CleanserCore.EnableChargeUp(false);
        }

        yield return new WaitForSeconds(2);

        // Checks this character's IsAlive, not the core's.
        if (Parent.CleanserState != CleanserState.Normal && IsAlive)
        {
            CleanserCore.OpenCore(false);
        }

        RunNextActivity();
    }

    /// <summary>
    /// Kills a surviving front guard and, while the connector lives, starts its repeating lightning
    /// attack.
    /// </summary>
    public void ReachedEndAlive()
    {
        if (FrontGuard.IsAlive)
        {
            FrontGuard.Kill(new DamageData());
        }

        if (Connector.IsAlive)
        {
            StartCoroutine(RoutineFireLightning());
        }
    }

    /// <summary>
    /// Loops while the connector lives, alternating a wait with a volley of strikes 0.2 seconds
    /// apart. Easy fires one strike (new float[1] holds a single 0) with a 1.45 second charge and a
    /// 3.5 second wait; Normal fires three with 1.45 and 3; Hard fires three with 1.15 and 2.75.
    /// </summary>
    private IEnumerator RoutineFireLightning()
    {
        float waitDuration = 0;
        float chargeUpDuration = 0;

        float volleyInterval = 0.2f;
        int state = 0;

        float angleHigh = 65;
        float angleLow = -45;

        int shotCount = 0;
        float[] angleArray = new float[] { 0, -30, 30 };
        Vector3 dirToTarget = Vector3.zero;

        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:

                angleArray = new float[1];

                chargeUpDuration = 1.45f;
                waitDuration = 3.5f;

                break;

            case DifficultyType.Normal:

                chargeUpDuration = 1.45f;
                waitDuration = 3f;

                break;

            case DifficultyType.Hard:

                chargeUpDuration = 1.15f;
                waitDuration = 2.75f;

                break;
        }

        // Starting one second short of waitDuration brings the first volley about 1 second after
        // the attack starts.
        float timer = waitDuration - 1f;

        while (Connector.IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0: // wait
                        if(timer >= waitDuration)
                        {
                            // Any value of at least volleyInterval makes the first shot fire on
                            // the next updating frame.
                            timer = 10f;
                            state++;
                        }

                        break;

                    case 1: // preparing volley(s)
                        if(timer>= volleyInterval)
                        {
                            // player aiming
                            if (shotCount == 0)
                            {
                                Vector3 sourcePos = RunnerStage.GetAxisPos(Connector.CentralPoint, PersonalUp, PersonalRight);

                                dirToTarget = Calculations.GetDirBetween2Vectors(sourcePos, RunnerStage.Player.AxisPosition);
                                // Angles above 180 are folded into the negative range and then
                                // clamped to -45..65; for example 250 becomes -110 and is clamped
                                // to -45.
                                float dirToTargetAngle = 90f + Calculations.GetAngle(dirToTarget.x, dirToTarget.y);
                                
                                if(dirToTargetAngle > 180)
                                {
                                    dirToTargetAngle = -(360 - dirToTargetAngle);
                                }

                                float angleApplied = Mathf.Clamp(dirToTargetAngle, angleLow, angleHigh);
                                dirToTarget = Calculations.ConvertAngleToDirection(angleApplied);
                                dirToTarget.x *= -1;
                            }

                            // firing lightning
                            Vector3 targetDir = Quaternion.AngleAxis(angleArray[shotCount], Vector3.forward) * dirToTarget;
                            StartCoroutine(RoutineFireLightning(targetDir, chargeUpDuration));
                            timer = 0;
                            shotCount++;

                            if(shotCount == angleArray.Length)
                            {
                                shotCount = 0;
                                state = 0; // loop to wait state as the shot count reached set amount
                            }                            
                        }

                        break;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Shows the targeting line for chargeUpDuration, then strikes only if the connector still
    /// lives and otherwise stops the strike. A null pull fires nothing.
    /// </summary>
    private IEnumerator RoutineFireLightning(Vector3 dir, float chargeUpDuration)
    {
        LightningStrike lightningStrike = LightningPool.PullLightningStrike();

        if(lightningStrike != null)
        {
            lightningStrike.SetupSplines(Connector.CentralPoint, dir, PersonalForward);
            lightningStrike.FireTargetingLightning(true);

            yield return new WaitForSeconds(chargeUpDuration);

            if (Connector.IsAlive)
            {
                lightningStrike.FireStrikeLightning(true, false);
            }
            else
            {
                lightningStrike.Stop();
            }
        }

    }

    public void EnginePowerDown()
    {
        StartCoroutine(RoutineSlowDownEngine());
    }

    /// <summary>
    /// Eases both animation speeds linearly to 0 over 2 seconds of updating time; timer is a 0..1
    /// fraction, so after 1 second a wobble speed of 2 has dropped to 1.
    /// </summary>
    private IEnumerator RoutineSlowDownEngine()
    {

        float timer = 0;
        float slowDownDuration = 2f;
        float boneWobbleStart = BoneWobbleSpeed;
        float cableMoveStart = HangingCableMoveSpeed;
        float target = 1;

        while (timer < target)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, target, Time.deltaTime / slowDownDuration);
                BoneWobbleSpeed = Mathf.Lerp(boneWobbleStart, 0, timer);
                HangingCableMoveSpeed = Mathf.Lerp(cableMoveStart, 0, timer);
            }

            yield return null;
        }
    }

    public override void RemoveInstantly()
    {
        foreach (BodyPart bodyPart in BodyPartList)
        {
            bodyPart.RemoveInstantly();
        }

        Destroy(LightningPool.gameObject);

        base.RemoveInstantly();
    }

    /// <summary>
    /// Exposes the connector: enables its colliders, roars, starts its effect and highlights it
    /// after 0.5 seconds.
    /// </summary>
    private void FrontGuardDestroyed(Entity frontGuard)
    {
        Connector.EnableAllColliders(true);

        Parent.PlayRoarSound(1);
        ConnectorPTFX.Go(RunnerStage, true);

        StartCoroutine(RoutineShowPointOfInterest());
    }

    /// <summary>
    /// Deactivates the connector cables and swaps its running effect for the destroyed effect.
    /// </summary>
    public void ConnectorDestroyed()
    {
        foreach(CableBuilder cable in ConnectorCableArray)
        {
            cable.Activate(false);
        }
        ConnectorPTFX.Stop();
        ConnectorDestroyedPTFX.Play();
    }

    IEnumerator RoutineShowPointOfInterest()
    {
        yield return new WaitForSeconds(0.5f);
        RunnerStage.ShowPointOfInterest(Connector.CentralPointTrans, 2f);
    }

    /// <summary>
    /// 0 kills the front guard, 1 the core and 2 the connector; any other value does nothing.
    /// </summary>
    public void AutoDestroyPart(int com)
    {
        switch (com)
        {
            case 0:
                FrontGuard.Kill(new DamageData());
                break;

            case 1:
                CleanserCore.Kill(new DamageData());
                break;

            case 2:
                Connector.Kill(new DamageData());
                break;
        }
    }

    /// <summary>
    /// Sets an aim target of -25, which UpdateNonFixed smooths into the main bones as about -8.3
    /// degrees.
    /// </summary>
    public void RunPreDeathExplosion()
    {
        ConnectorDestroyedPTFX.Stop();
        PreDeathExplosionPTFX.Go(RunnerStage, true);
        MeshFX.DamageFlash(0);
        MeshFX.Shaker.Shake(0.08f, 0, SHAKE_ID);
        AimAngleTarget = -25;

    }

    /// <summary>
    /// Moves terrain colliders to the Default layer, hides renderers and cables, ends the shake,
    /// kills a surviving head cannon, stops the pre-death effects and launches the boss and part
    /// explosions before starting the cleanup timer.
    /// </summary>
    public override void Explode()
    {
        foreach (Collider tmpCol in TerrainColliderArray)
        {
            tmpCol.gameObject.layer = Constants.Layers.Default;
        }

        foreach (Renderer tmpRenderer in HideArray)
        {
            tmpRenderer.enabled = false;
        }

        foreach(CableBuilder cableBuilder in ConnectorCableArray)
        {
            cableBuilder.Hide();
        }


        MeshFX.Shaker.StopShake(SHAKE_ID);

        if (HeadCannon.IsAlive)
        {
            HeadCannon.Kill(new DamageData());
        }

        ConnectorDestroyedPTFX.Stop();

        RunnerStage.BossExplode(BoneArray[1].transform.position);

        PreDeathExplosionPTFX.Stop();

        ExplodingPartManager.Explode(RunnerStage, ExplodePointCentreTrans.transform.position, new DamageData());
        ExplodePTFX.Go(RunnerStage, true);

        StartCoroutine(RoutineExplode());
    }

    /// <summary>
    /// Ends the damage flash after 2 seconds. After 4 seconds it destroys the lightning pool at
    /// once and schedules this object's destruction 10 seconds later.
    /// </summary>
    IEnumerator RoutineExplode()
    {
        yield return new WaitForSeconds(2);

        MeshFX.StopDamageFlash();

        yield return new WaitForSeconds(2);
        Destroy(gameObject, 10);
        Destroy(LightningPool.gameObject);
    }

    // enumerators
    private enum CleanserActivityType
    {
        /// <summary>
        /// The default value, so the first RunActivity call never counts as a consecutive launch.
        /// </summary>
        None,
        LaunchFighters,
        CoreFire,
        HeadCannonFire
    }

    // classes
    [Serializable]
    class CleanserHangingCable
    {
        public SkinnedMeshRenderer SkinnedMeshRenderer;
        public Transform Bone;
        /// <summary>
        /// Local position restored each frame before the circular offset is added.
        /// </summary>
        public Vector3 BoneBasePosition;
        /// <summary>
        /// Phase shift in cycles, added to the shared cable timer.
        /// </summary>
        public float TimeOffset;
        public Transform ChildTransform;
    }

    /// <summary>
    /// Turns one bone about its local X axis by an eased wobble plus AngleOffsetX.
    /// </summary>
    [Serializable]
    class CleanserMainBone
    {
        public float AngleOffsetX
        {
            get; set;
        }

        [SerializeField] private Transform Bone = null;        
        [SerializeField] private float TimeOffset = 0;

        public void Update(float mainTimer)
        {
            // The eased value of the shared timer plus this bone's offset is halved to give the
            // wobble angle.
            float angle = Calculations.GetMotionTime(mainTimer + TimeOffset, EaseType.EaseInOutSine) * 0.5f;
            
            Bone.transform.localEulerAngles = new Vector3(angle + AngleOffsetX, 0, 0);
        }
    }
}
