/*
 * Drives a jelly flying enemy through one of several movement modes, each set up by its own public
 * method. A split jelly is pushed by rigidbody physics, a stationary one grows in and removes
 * itself once the route is far enough past it, a wave flyer weaves sideways while advancing and
 * dies on touching terrain, and an orbiter fires once per orbit cycle. Each mode either swaps
 * FixedUpdateFunction or starts a coroutine that runs while the jelly is alive. The pooling
 * overrides hide or show the inner particle effect, and they undo the split-jelly physics settings
 * so a reused instance starts kinematic again.
 */
using UnityEngine;

public class Jelly : FlyingEnemy
{
    [SerializeField] private Collider TerrainCollider;
    [SerializeField] private ParticleSystem InnerPTFX;

    public override float FormationSpacingX => 2f;
    public override float StaggeredFormationSpacingX => 1.75f;
    public override float FormationSpacingY => 1.5f;

    protected override bool UsesCircularMotionWithFlyData => true;
    protected override float DeathSoundChanceDecimal => 1f;

    /// <summary>
    /// Where a split jelly was spawned; its seeking force only acts while the route stays within 8
    /// units of this point.
    /// </summary>
    private Vector3 StartPoint { get; set; }
    private bool IsSplitJelly { get; set; }
    private Vector3 ForwardDir { get; set; }

    /// <summary>
    /// Set after an orbiter fires and cleared once the orbit angle crosses 180, so it fires at most
    /// once per cycle.
    /// </summary>
    private bool HasPassedOrbitCycle { get; set; }
    private float FireOrbitAngle { get; set; }
    private int OrbitDir { get; set; }

    private Collider TerrainColliderToIgnore { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // Random rotation and a random start point in the idle animation keep jellies spawned
        // together out of step.
        transform.rotation = Random.rotation;
        Animator.Play(Constants.AnimationStates.Idle, -1, Random.value);
    }

    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);
        InnerPTFX.gameObject.SetActive(false);
    }

    public override void RestoreFromPool()
    {
        base.RestoreFromPool();
        InnerPTFX.gameObject.SetActive(true);
        // Pooled instances may have had their colour changed before, so it is reset on reuse.
        MeshFX.ResetFlyingEnemyColour();
    }

    /// <summary>
    /// Converts the jelly into a free physics body launched along dir; a speedMultiplier of 1.5
    /// gives an initial velocity of 3 units per second.
    /// </summary>
    public void SetAsSplitJelly(Vector3 pos, Vector3 dir, float speedMultiplier)
    {
        IsSplitJelly = true;
        transform.position = pos;
        Position3D = pos;
        StartPoint = pos;
        TerrainCollider.gameObject.SetActive(true);
        RB.isKinematic = false;
        RB.collisionDetectionMode = CollisionDetectionMode.Discrete;
        RB.velocity = dir * 2f * speedMultiplier;
        FixedUpdateFunction = UpdateSplitJellyMovement;
        UpdateAxisPosition(PersonalRight, transform.up);
        CheckIfInView();

        // A split jelly spawned outside the active view is removed at once; SetInActiveView
        // handles leaving the view later.
        if (!InActiveView)
        {
            RemoveInstantly();
        }
    }

    public override void SetAsStationaryEnemy(Vector3 forward)
    {
        ForwardDir = forward;
        FixedUpdateFunction = UpdateStationaryCamDetection;
        // Starts at zero scale and RoutineGrow scales it up; no detection runs until
        // FixedUpdateFunction calls UpdateStationaryCamDetection.
        transform.localScale = Vector3.zero;
        StartCoroutine(RoutineGrow());
    }

    private System.Collections.IEnumerator RoutineGrow()
    {
        float timer = 0f;
        float growDuration = 0.4f;

        while (IsAlive && timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                // The timer advances by deltaTime / 0.4, so full size takes 0.4 s of updating
                // time; paused stages freeze the growth.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / growDuration);
                float progress = Calculations.GetEaseValue(timer, EaseType.EaseOutQuad);
                transform.localScale = new Vector3(progress, progress, progress);
            }

            yield return null;
        }

        yield break;
    }

    public void SetAsWaveMovement(Vector3 pos, Vector3 dir, float flightSpeed, float waveMotionDuration, Vector3 forward, Vector3 right, Vector3 up, Collider terrainColliderToIgnore)
    {
        PersonalForward = forward;
        PersonalRight = right;
        PersonalUp = up;
        RB.interpolation = RigidbodyInterpolation.None;
        transform.position = pos;
        Position3D = pos;
        TerrainColliderToIgnore = terrainColliderToIgnore;
        StartCoroutine(RoutineUpdateWaveMovement(dir, flightSpeed, waveMotionDuration));
        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    private System.Collections.IEnumerator RoutineUpdateWaveMovement(Vector3 dir, float flightSpeed, float waveMotionDuration)
    {
        float collisionCheckTimer = 0f;
        float collisionCheckInterval = 0.1f;
        float detectionRadius = 0.6f;
        // The weave axis is the flight direction turned 90 degrees about PersonalForward, with the
        // side chosen by the stage's circular motion direction.
        Vector3 sidewaysDir = Quaternion.AngleAxis(90f * RunnerStage.GetEnemyCircularMotionDir, PersonalForward) * dir;

        float waveValue = 0f;
        int waveDir = 1;

        float expandValue = 0f;
        float expandDuration = 1.25f;
        float expandProgress = 0f;
        float waveSize = 2f;

        Vector3 flightPos = Position3D;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // waveValue sweeps between -1 and 1 at 1/waveMotionDuration per second; the first
                // rise from 0 takes one duration and each full swing takes two.
                if (waveDir == 1)
                {
                    waveValue = Mathf.MoveTowards(waveValue, 1f, Time.deltaTime / waveMotionDuration);

                    if (Mathf.Approximately(waveValue, 1f))
                    {
                        waveDir = -1;
                    }
                }
                else
                {
                    waveValue = Mathf.MoveTowards(waveValue, -1f, Time.deltaTime / waveMotionDuration);

                    if (Mathf.Approximately(waveValue, -1f))
                    {
                        waveDir = 1;
                    }
                }

                float easeWaveValue = Calculations.GetEaseValue(waveValue, EaseType.EaseInOutSine);

                // The sideways amplitude ramps in over 1.25 s so the weave does not start at full
                // width; once expandValue reaches 1, expandProgress keeps its last value.
                if (expandValue < 1f)
                {
                    expandValue = Mathf.MoveTowards(expandValue, 1f, Time.deltaTime / expandDuration);
                    expandProgress = Calculations.GetEaseValue(expandValue, EaseType.EaseInOutSine);
                }

                float value = easeWaveValue * expandProgress;
                Vector3 newDir = sidewaysDir * value * waveSize;
                // flightPos tracks the straight centre line, and the weave offset is added fresh
                // each step so offsets never accumulate.
                flightPos += dir * flightSpeed * Time.deltaTime;
                Position3D = flightPos + newDir;
                RB.MovePosition(Position3D);

                collisionCheckTimer += Time.deltaTime;

                // Terrain is sampled with a 0.6 radius sphere only every 0.1 s rather than every
                // physics step.
                if (collisionCheckTimer >= collisionCheckInterval)
                {
                    collisionCheckTimer = 0f;

                    Collider[] collidersFound = Physics.OverlapSphere(Position3D, detectionRadius, ReferenceHolder.LayerMaskBasicTerrain);

                    foreach (var hit in collidersFound)
                    {
                        // Only the collider handed in through SetAsWaveMovement is skipped;
                        // contact with any other terrain collider kills the jelly with a death
                        // effect.
                        if (hit != TerrainColliderToIgnore)
                        {
                            RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, transform.position, Quaternion.identity);
                            RemoveInstantly();
                        }
                    }
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        yield break;
    }

    private void UpdateSplitJellyMovement()
    {
        // Seeking only applies near the spawn point and stops within 0.15 of the target, so the
        // jelly settles rather than pushing forever.
        if (Vector3.Distance(StartPoint, RunnerStage.RoutePosition) < 8f && EnemyControl.DistanceToTarget > 0.15f)
        {
            Vector3 dirToTarget = Calculations.GetDirBetween2Vectors(Position3D, EnemyControl.Target.CentralPoint) * 0.5f;
            RB.AddForce(dirToTarget);
        }

        // Copies the physics result back so code reading Position3D sees where the rigidbody
        // actually is.
        Position3D = RB.position;
    }

    private void UpdateStationaryCamDetection()
    {
        // With a unit ForwardDir, the jelly is removed once the route position is more than 10
        // units past it along that direction; a route 12 units ahead gives a dot of 12.
        if (Vector3.Dot(RunnerStage.RoutePosition - transform.position, ForwardDir) > 10f)
        {
            RemoveInstantly();
        }
    }

    public override void OrbiterSetup(Vector3 orbitCentre, Vector3 up, Vector3 right, Vector3 forward, int orbitDir, bool canFire)
    {
        RB.interpolation = RigidbodyInterpolation.None;
        CanFire = canFire;
        HasPassedOrbitCycle = false;
        transform.position = orbitCentre;
        OrbitDir = orbitDir;
        PersonalUp = up;
        PersonalRight = right;
        PersonalForward = forward;
        RB.interpolation = RigidbodyInterpolation.Interpolate;
        SetFireOrbitAngle();
    }

    public override void UpdateOrbitMovement(Vector3 pos, Quaternion rot, float angularSpeed, float angle, float distanceMultiplier)
    {
        // The orbit position is flattened along PersonalForward before it is applied to both
        // Position3D and the rigidbody.
        pos = RunnerStage.GetFlattenedZPosition(pos, PersonalForward);
        Position3D = pos;
        RB.MovePosition(pos);
        RB.MoveRotation(rot);

        // Firing is only checked when the orbit is at least 90 percent of its full distance.
        if (distanceMultiplier >= 0.9f && CanFire)
        {
            if (!HasPassedOrbitCycle)
            {
                bool passedZero = false;

                // For OrbitDir 1 the window opens just above FireOrbitAngle; with FireOrbitAngle
                // 40 it fires for angles between 40 and 60. For -1 the window lies just below the
                // angle.
                if (OrbitDir == 1)
                {
                    if (angle > FireOrbitAngle && angle < FireOrbitAngle + 20f)
                    {
                        passedZero = true;
                    }
                }
                else
                {
                    if (angle < FireOrbitAngle && angle > FireOrbitAngle - 20f)
                    {
                        passedZero = true;
                    }
                }

                if (passedZero)
                {
                    HasPassedOrbitCycle = true;
                    // Vector3.left is flipped by OrbitDir, so a jelly orbiting with OrbitDir 1
                    // fires leftward and one with -1 fires rightward, spread up to 60 degrees
                    // either way about the z axis.
                    Vector2 dir = (Quaternion.AngleAxis(Random.Range(-60f, 60f), Vector3.forward) * (Vector3.left * (float)OrbitDir));
                    BasicFireModule.Fire(dir);
                    SetFireOrbitAngle();
                }
            }
            else if (OrbitDir == 1)
            {
                // Crossing 180 degrees re-arms firing, which keeps the next fire window at least
                // half a turn away.
                if (angle > 180f)
                {
                    HasPassedOrbitCycle = false;
                }
            }
            else if (angle < 180f)
            {
                HasPassedOrbitCycle = false;
            }
        }
    }

    private void SetFireOrbitAngle()
    {
        // The two ranges mirror each other: 0 to 100 for one orbit direction and 260 to 360 for
        // the other.
        if (OrbitDir == 1)
        {
            FireOrbitAngle = Random.Range(0f, 100f);
        }
        else
        {
            FireOrbitAngle = Random.Range(260f, 360f);
        }
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);

        if (IsSplitJelly && !inView)
        {
            RemoveInstantly();
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        SoundPlayer.PlaySound(ExplodeSound, transform.position);

        // Non-pooled jellies are destroyed here; pooled ones are left for base.RunDeathAction to
        // handle.
        if (!IsPooled)
        {
            Destroy(gameObject);
        }

        base.RunDeathAction(damageData);
    }

    protected override void UnregisterPooled()
    {
        InnerPTFX.gameObject.SetActive(false);

        // Reverses what SetAsSplitJelly enabled: the terrain collider, the non-kinematic body, its
        // velocity and discrete collision detection.
        if (IsSplitJelly)
        {
            IsSplitJelly = false;
            TerrainCollider.gameObject.SetActive(false);
            RB.velocity = Vector3.zero;
            RB.isKinematic = true;
            RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        }

        base.UnregisterPooled();
    }
}
