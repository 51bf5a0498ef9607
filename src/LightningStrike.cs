/*
 * Drives a lightning beam along a chain of spline point objects. It lays out the point positions,
 * renders a targeting bolt and then a strike bolt along them, and sweeps damage down a spline
 * path. InitiatePooled or InitiateNonPooled must run first: either one assigns the camera,
 * detaches the spline holder and impact effect into world space, and caches the hit layer mask.
 * Points are then placed by SetupSplines, SetupSplineTarget or SetPreMadeSpline, after which
 * FireTargetingLightning, StartChargeUp and FireStrikeLightning can run. StrikeMode is the state
 * the looping coroutines poll: setting it to Off ends them, and the strike routines hand the
 * object back to its pool when one was given.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.ThunderAndLightning;
using UnityEngine;

public class LightningStrike : MonoBehaviour {
    #region Serialized Fields
    // On Awake
    public LightningSplineScript TargetingLightning;
    public LightningSplineScript StrikeLightning;
    public FlickeringLight MuzzleFlare;
    public List<GameObject> SplineList;
    public Transform SplineHolder;
    /// <summary>
    /// When true, SetupSplines skips the terrain raycast and the beam always spans the full
    /// MaxDistance.
    /// </summary>
    public bool IgnoreTerrain;
    public bool ShakesScreen;
    public ShakeInstruction ShakeInstruction;
    public PooledPTFX ChargeUpPTFX;
    public PooledPTFX ImpactPTFX;
    public SoundData ChargeUpSound;
    public SoundData StrikeSound;

    // Damage
    public bool SingleHitPerTarget;
    /// <summary>
    /// Optional. When null, the strike still renders, but no damage coroutine is started.
    /// </summary>
    public DamageCollider DamageCollider;
    /// <summary>
    /// Path whose nodes the damage sweep casts along and whose end point places the impact and
    /// charge effects. SetPreMadeSpline replaces it.
    /// </summary>
    public SplinePath DamageSplinePath;
    #endregion

    // Definitions
    private const float LightningIntervalMin = 0.01f;

    #region Poroperties

    /// <summary>
    /// Off, Targeting or Strike. The coroutines loop only while this matches their own mode.
    /// </summary>
    private LightningStrikeModeType StrikeMode {
        get;
        set;
    }

    /// <summary>
    /// This entity is pre-added to the hit list, so the sweep never damages it.
    /// </summary>
    public Entity EntityToIgnore {
        get;
        set;
    }

    // Runtime
    private Transform ConnectedTrans {
        get;
        set;
    }

    /// <summary>
    /// Step in t between neighbouring points. With 5 points it is 1 / 4 = 0.25, so point i sits at
    /// t = i * 0.25 along the line. It needs at least two points.
    /// </summary>
    private float DistanceMultiplier {
        get;
        set;
    }

    private RunnerStage RunnerStage {
        get;
        set;
    }

    private ProjectilePool Pool {
        get;
        set;
    }

    public Vector3 LightningCentre {
        get;
        set;
    }

    private int HitLayerMask {
        get;
        set;
    }

    /// <summary>
    /// Random range for each point's sideways offset, as a fraction of beam length scaled by the
    /// point's t.
    /// </summary>
    public float ChaosMultiplierMin = 0.5f;
    public float ChaosMultiplierMax = 0.7f;
    public float MaxDistance = 15f;
    public float CollisionRadius = 0.25f;

    /// <summary>
    /// Per-point offset multiplier. Index 0 keeps its default of 0, so the first point stays on the
    /// origin.
    /// </summary>
    private float[] ChaosArray {
        get;
        set;
    }

    /// <summary>
    /// Sign of the first sideways offset, taken from the stage. The sign then alternates point by
    /// point.
    /// </summary>
    private int InitialOffsetDir {
        get;
        set;
    }

    private Vector3 ForwardDir {
        get;
        set;
    }

    private Transform StrikeDestinationTrans {
        get;
        set;
    }

    private Vector3 StrikeDestinationV3 {
        get;
        set;
    }

    /// <summary>
    /// Set only by SetupSplineTarget. It makes SetupSplineChaos leave the last point unoffset and
    /// makes RoutineConstantLightning track the target.
    /// </summary>
    private bool IsTargetToTargetStrike {
        get;
        set;
    }
    #endregion

    #region Pooling
    /// <summary>
    /// Storing the pool lets the finishing and stop routines hand this strike back with
    /// ReturnLightningStrike.
    /// </summary>
    public void InitiatePooled(ProjectilePool pool, RunnerStage runnerStage, AttackerType attackerType) {
        Pool = pool;
        RunnerStage = runnerStage;
        InitiatePrivate(attackerType);
    }

    /// <summary>
    /// Without a pool, finishing only sets StrikeMode to Off. The object stays until Remove is
    /// called.
    /// </summary>
    public void InitiateNonPooled(RunnerStage runnerStage, AttackerType attackerType) {
        RunnerStage = runnerStage;
        InitiatePrivate(attackerType);
    }

    private void InitiatePrivate(AttackerType attackerType) {
        Camera cam = RunnerStage.CamBase.Cam;

        if (TargetingLightning != null) {
            TargetingLightning.Camera = cam;
            // Both bolts run in manual mode and take SplineList as their path, so moving the
            // list's objects reshapes both bolts.
            TargetingLightning.ManualMode = true;
            TargetingLightning.LightningPath = SplineList;
        }
        if (StrikeLightning != null) {
            StrikeLightning.Camera = cam;
            StrikeLightning.ManualMode = true;
            StrikeLightning.LightningPath = SplineList;
        }
        if (ImpactPTFX != null) {
            // The impact effect is unparented so it stays where it was placed in the world.
            ImpactPTFX.transform.SetParent(null);
        }

        DistanceMultiplier = 1f / (SplineList.Count - 1);

        // The holder is moved to the world origin and detached, so point positions written in
        // world space do not follow this object's transform.
        SplineHolder.transform.SetParent(null);
        SplineHolder.transform.position = Vector3.zero;
        SplineHolder.transform.localEulerAngles = Vector3.zero;

        HitLayerMask = RunnerStage.ReferenceHolder.GetAttackLayerMask(attackerType);
    }

    #endregion

    #region Setup
    /// <summary>
    /// Rolls a fresh multiplier for every point into a new zeroed array. Index 0 stays 0 so the
    /// beam leaves the origin exactly. For target-to-target strikes the last index also stays 0, so
    /// the beam ends on the target. With 5 points, for example, a free strike randomizes indices 1
    /// to 4 and a targeted one indices 1 to 3.
    /// </summary>
    public void SetupSplineChaos() {
        InitialOffsetDir = RunnerStage.GetEnemyCircularMotionDir;

        ChaosArray = new float[SplineList.Count];

        int max = 0;
        if (IsTargetToTargetStrike) {
            max = 1;
        }

        for (int i = 1; i < SplineList.Count - max; i++) {
            ChaosArray[i] = Random.Range(ChaosMultiplierMin, ChaosMultiplierMax);
        }
    }

    /// <summary>
    /// Only stores the source transform and forward direction and rolls offsets. The points are
    /// placed later by UpdateSplinesFromConnectedTrans, which rereads the transform each time it
    /// runs.
    /// </summary>
    public void SetupSplines(Transform connectedTrans, Vector3 forwardDir) {
        // Ok so here we setup the spline with a connected transform
        ConnectedTrans = connectedTrans;
        ForwardDir = forwardDir;
        SetupSplineChaos();
    }

    public void UpdateSplinesFromConnectedTrans() {
        // The origin and direction are taken from the connected transform through the stage's
        // flattening helpers. They are passed with updateChaos false, so the offsets rolled once
        // in SetupSplines stay fixed while the beam follows the transform.
        Vector3 origin = RunnerStage.GetFlattenedZPosition(ConnectedTrans.transform.position, ForwardDir);
        Vector3 dir = RunnerStage.GetFlattenedZDir(ConnectedTrans.transform.forward, ForwardDir);

        SetupSplines(origin, dir, ForwardDir, false);
    }

    /// <summary>
    /// The beam runs MaxDistance along dir, cut short at the first terrain hit unless IgnoreTerrain
    /// is set. Triggers count as hits. For example, with MaxDistance 15 and terrain 6 units away,
    /// the beam is 6 long.
    /// </summary>
    public void SetupSplines(Vector3 origin, Vector3 dir, Vector3 forwardDir, bool updateChaos = true) {
        if (updateChaos) {
            SetupSplineChaos();
        }

        Vector3 endPoint = origin + (dir * MaxDistance);
        if (!IgnoreTerrain && Physics.Raycast(origin, dir, out RaycastHit hit, MaxDistance, RunnerStage.ReferenceHolder.LayerMaskBasicTerrain, QueryTriggerInteraction.Collide)) {
            endPoint = hit.point;
        }
        SetupSplinesPrivate(origin, endPoint, dir, forwardDir);
    }

    /// <summary>
    /// Links a source transform to a target. Both the spline holder and this object are parented to
    /// the source so they move with it.
    /// </summary>
    public void SetupSplineTarget(Transform connectedTrans, Transform targetTrans, Vector3 forwardDir, bool updateChaos = true) {
        IsTargetToTargetStrike = true;

        if (updateChaos) {
            SetupSplineChaos();
        }

        ConnectedTrans = connectedTrans;

        SplineHolder.transform.SetParent(connectedTrans);

        transform.SetParent(connectedTrans);

        ForwardDir = forwardDir;
        StrikeDestinationTrans = targetTrans;
        // Snapshot of the target position. RoutineConstantLightning refreshes it while the target
        // transform still exists.
        StrikeDestinationV3 = targetTrans.transform.position;

        Vector3 dir = Calculations.GetDirBetween2Vectors(connectedTrans.transform.position, StrikeDestinationV3);
        SetupSplinesPrivate(connectedTrans.transform.position, StrikeDestinationV3, dir, forwardDir);
    }

    /// <summary>
    /// Places each point at t along the straight line from origin to endPoint. It then pushes each
    /// point sideways along upDir, which is dir turned 90 degrees about forwardDir, by
    /// ChaosArray[i] * distance * t, flipping the sign each time. For example, on a 10-unit beam, a
    /// point at t 0.5 with chaos 0.6 moves 3 units.
    /// </summary>
    private void SetupSplinesPrivate(Vector3 origin, Vector3 endPoint, Vector3 dir, Vector3 forwardDir) {
        float distance = Vector3.Distance(origin, endPoint);

        // Straight-line midpoint. The strike sound, charge sound and camera shake are positioned
        // here.
        LightningCentre = Vector3.Lerp(origin, endPoint, 0.5f);

        int offsetDir = InitialOffsetDir;

        // So this is what the lightning works from
        // Basically the lightning places points along a straight line between the player and up to (or close to) a stand onle surface
        Vector3 upDir = Quaternion.AngleAxis(90f, forwardDir) * dir;
        for (int i = 0; i < SplineList.Count; i++) {
            GameObject pointHolder = SplineList[i];
            float t = i * DistanceMultiplier;

            pointHolder.transform.position = Vector3.Lerp(origin, endPoint, t);

            // Point 0 stays on the origin. offsetDir flips after every other point, giving the
            // zigzag.
            if (i > 0) {
                float upDirLength = ChaosArray[i] * distance * t;
                pointHolder.transform.position += (upDir * offsetDir * upDirLength);

                offsetDir = -offsetDir;
            }
        }
    }

    /// <summary>
    /// Switches both bolts' paths to the point objects of a ready-made spline and makes that spline
    /// the damage path.
    /// </summary>
    public void SetPreMadeSpline(SplinePath splinePath) {
        DamageSplinePath = splinePath;
        DamageSplinePath.CalculatePath();

        if (TargetingLightning != null) {
            TargetingLightning.LightningPath.Clear();
        }
        if (StrikeLightning != null) {
            StrikeLightning.LightningPath.Clear();
        }

        foreach (Transform trans in DamageSplinePath.Points) {
            if (TargetingLightning != null) {
                TargetingLightning.LightningPath.Add(trans.gameObject);
            }

            if (StrikeLightning != null) {
                StrikeLightning.LightningPath.Add(trans.gameObject);
            }
        }

        // The centre is the midpoint between the first and end points, not a point measured along
        // the curve.
        LightningCentre = Vector3.Lerp(DamageSplinePath.FirstPoint.position, DamageSplinePath.EndPoint.position, 0.5f);
    }
    #endregion

    #region Targeting / Charge Up Lightning
    public void FireTargetingLightning(bool playSound = true) {
        StrikeMode = LightningStrikeModeType.Targeting;

        if (playSound && ChargeUpSound != null) {
            RunnerStage.SoundPlayer.PlaySound(ChargeUpSound, LightningCentre);
        }

        StartCoroutine(RoutineTargetingLightning());
    }

    private IEnumerator RoutineTargetingLightning() {
        // While targeting, each pass re-places the points on the connected transform if there is
        // one, fires the bolt, and waits a fresh random interval from the bolt's range.
        while (StrikeMode == LightningStrikeModeType.Targeting) {
            if (ConnectedTrans != null) {
                UpdateSplinesFromConnectedTrans();
            }

            TargetingLightning.Trigger();

            yield return new WaitForSeconds(Random.Range(TargetingLightning.IntervalRange.Minimum, TargetingLightning.IntervalRange.Maximum));
        }
    }

    /// <summary>
    /// The targeting loop ends after its current wait, because it rechecks StrikeMode only then.
    /// </summary>
    public void PauseTargetingLightning() {
        StrikeMode = LightningStrikeModeType.Off;
    }

    public void StartChargeUp() {
        // Puts the charge effect on the last point of DamageSplinePath, so that path must already
        // hold points.
        ChargeUpPTFX.transform.position = DamageSplinePath.Points[DamageSplinePath.Points.Count - 1].transform.position;
        ChargeUpPTFX.Go(RunnerStage, true);
    }
    #endregion

    #region Strike Lightning

    /// <summary>
    /// Non-held strikes fire once, optionally run one damage pass, and finish through
    /// RoutineFinish. Held strikes last until StopLightning or Stop, or until holdDuration runs out
    /// when it is positive. They retrigger through RoutineConstantLightning when the bolt's minimum
    /// interval exceeds LightningIntervalMin; otherwise they are placed and triggered once here.
    /// </summary>
    public void FireStrikeLightning(bool playSound = true, bool holdBeam = false, float holdDuration = 0f) {
        if (ChargeUpPTFX) {
            ChargeUpPTFX.Stop();
        }

        StrikeMode = LightningStrikeModeType.Strike;

        // Play sound
        if (playSound && StrikeSound != null) {
            RunnerStage.SoundPlayer.PlaySound(StrikeSound, LightningCentre);
        }

        // Set shake
        if (ShakesScreen) {
            RunnerStage.ShakeCamera(ShakeInstruction, LightningCentre);
        }

        // Place final ptfx
        if (ImpactPTFX != null) {
            ImpactPTFX.Go(RunnerStage, DamageSplinePath.EndPoint.transform.position, Quaternion.identity);
        }

        // Calculate damage is needed
        if (!holdBeam) {
            StrikeLightning.Trigger();

            if (DamageCollider != null) {
                StartCoroutine(RoutineDamage(false));
            }

            // Use finish for non held beam
            StartCoroutine(RoutineFinish());
        } else {
            // A holdDuration of 0 starts no timer, so the beam holds until it is stopped from
            // outside.
            if (holdDuration > 0f) {
                StartCoroutine(RoutineTimeLightningStrike(holdDuration));
            }

            if (StrikeLightning.IntervalRange.Minimum > LightningIntervalMin) {
                StartCoroutine(RoutineConstantLightning());
            } else {
                // This branch reads ConnectedTrans without a null check, so these held beams need
                // a connected transform set beforehand.
                UpdateSplinesFromConnectedTrans();
                StrikeLightning.Trigger();

                DamageSplinePath.CalculatePath();
            }

            if (DamageCollider != null) {
                StartCoroutine(RoutineDamage(true));
            }
        }
    }

    /// <summary>
    /// From Strike, this ends every strike loop, returns the object to its pool and stops any
    /// camera shake. From Targeting, it only pauses targeting.
    /// </summary>
    public void StopLightning() {
        // Stop attacking
        if (StrikeMode == LightningStrikeModeType.Strike) {
            StrikeMode = LightningStrikeModeType.Off;
            
            if (Pool != null) {
                Pool.ReturnLightningStrike(this);
            }

            // Check for a shake, if our strike has one, stop it
            if (ShakesScreen) {
                RunnerStage.StopCameraShake(ShakeInstruction.ShakeID);
            }
        }
        // Stop targeting, but don't return to pool because we might play strike again
        else if (StrikeMode == LightningStrikeModeType.Targeting) {
            PauseTargetingLightning();
        }
    }

    /// <summary>
    /// Each unpaused frame moves the impact effect to the path's end and adds to the timer. Once
    /// the timer reaches duration, state latches to 1 so the return to the pool happens once and
    /// the loop exits.
    /// </summary>
    private IEnumerator RoutineTimeLightningStrike(float duration) {
        float timer = 0f;
        int state = 0;

        while (StrikeMode == LightningStrikeModeType.Strike && state == 0) {
            if (Stage.CanUpdate) {
                // Move final PTFX down track
                if (ImpactPTFX != null) {
                    ImpactPTFX.transform.position = DamageSplinePath.EndPoint.transform.position;
                }

                timer += Time.deltaTime;

                if (timer >= duration) {
                    state = 1;

                    if (Pool != null) {
                        Pool.ReturnLightningStrike(this);
                    }
                    StrikeMode = LightningStrikeModeType.Off;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Each cycle re-places the points, keeps the muzzle flare on the source, triggers the bolt and
    /// recomputes the damage path. It then waits a random interval from the bolt's range. The flare
    /// stops after StrikeMode leaves Strike.
    /// </summary>
    private IEnumerator RoutineConstantLightning() {
        if (MuzzleFlare != null) {
            MuzzleFlare.Play();
        }

        while (StrikeMode == LightningStrikeModeType.Strike) {
            if (ConnectedTrans != null) {
                if (!IsTargetToTargetStrike) {
                    UpdateSplinesFromConnectedTrans();
                } else {
                    // If the target transform is gone, the beam keeps aiming at the last recorded
                    // position.
                    if (StrikeDestinationTrans != null) {
                        StrikeDestinationV3 = StrikeDestinationTrans.transform.position;
                    }

                    Vector3 dir = Calculations.GetDirBetween2Vectors(ConnectedTrans.transform.position, StrikeDestinationV3);
                    SetupSplinesPrivate(ConnectedTrans.transform.position, StrikeDestinationV3, dir, ForwardDir);
                }

                if (MuzzleFlare != null) {
                    MuzzleFlare.transform.position = ConnectedTrans.transform.position;
                    MuzzleFlare.transform.rotation = ConnectedTrans.transform.rotation;
                }
            }

            StrikeLightning.Trigger();
            // Recomputing after every re-placement lets the damage sweep cast along the beam's
            // current shape.
            DamageSplinePath.CalculatePath();

            yield return new WaitForSeconds(Random.Range(StrikeLightning.IntervalRange.Minimum, StrikeLightning.IntervalRange.Maximum));
        }

        if (MuzzleFlare != null) {
            MuzzleFlare.Stop();
        }
    }

    /// <summary>
    /// Waits the bolt's longest duration plus 0.3 seconds of unpaused time before handing the
    /// object back. For example, a maximum of 0.5 gives 0.8 seconds.
    /// </summary>
    private IEnumerator RoutineFinish() {
        float timer = 0f;
        float duration = StrikeLightning.DurationRange.Maximum + 0.3f;

        while(StrikeMode == LightningStrikeModeType.Strike) {
            if (Stage.CanUpdate) {
                timer += Time.deltaTime;

                if (timer >= duration) {
                    if (Pool != null) {
                        Pool.ReturnLightningStrike(this);
                    }
                    StrikeMode = LightningStrikeModeType.Off;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Damage sweep. duration is 0.8 of the bolt's longest duration. A non-held strike moves timer
    /// from 0 to 1 over that time; a held strike keeps timer at 0, so the sweep lasts until
    /// StrikeMode leaves Strike. A front grows from 0 to PathLength over duration *
    /// GrowthMultiplier. Every 0.11 seconds, each segment behind the front is sphere-cast. For
    /// example, with nodes at 0, 3 and 6 and the front at 4, the first segment is cast for its full
    /// 3 units and the next for 1.
    /// </summary>
    private IEnumerator RoutineDamage(bool isHeld) {
        float duration = StrikeLightning.DurationRange.Maximum * 0.8f;
        float timer = 0f;

        float hitInterval = 0.11f;
        // Starting hitTimer at the interval makes the first check run on the first unpaused frame.
        float hitTimer = hitInterval;

        float growthDuration = 0f;
        float growthTimer = 0f;

        float distanceAlongPath = 0f;

        // A zero GrowthMultiplier covers the whole path at once by starting growthTimer at 1. That
        // also keeps MoveTowards from dividing by the zero growthDuration.
        if (!Mathf.Approximately(StrikeLightning.GrowthMultiplier, 0f)) {
            growthDuration = duration * StrikeLightning.GrowthMultiplier;
        } else {
            growthTimer = 1f;
        }

        DamageSplinePath.CalculatePath();

        List<Entity> entityHitList = new List<Entity>();
        // In single-hit mode the list persists for the whole sweep, so each entity is damaged at
        // most once.
        if (SingleHitPerTarget && EntityToIgnore != null) {
            entityHitList.Add(EntityToIgnore);
        }

        while (StrikeMode == LightningStrikeModeType.Strike && timer < 1f) {
            if (Stage.CanUpdate) {
                if (!isHeld) {
                    timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                }

                if (growthTimer < 1f) {
                    growthTimer = Mathf.MoveTowards(growthTimer, 1f, Time.deltaTime / growthDuration);
                }
                distanceAlongPath = growthTimer * DamageSplinePath.PathLength;

                hitTimer += Time.deltaTime;
                if (hitTimer >= hitInterval) {
                    hitTimer = 0;

                    // Otherwise the list is cleared on each check, so an entity can be hit again
                    // every 0.11 seconds but only once per check.
                    if (!SingleHitPerTarget) {
                        entityHitList.Clear();

                        if (EntityToIgnore != null) {
                            entityHitList.Add(EntityToIgnore);
                        }
                        entityHitList.Add(EntityToIgnore);
                    }

                    for (int i = 0; i < DamageSplinePath.Nodes.Count - 1; i++) {
                        SplineNode nodeCurrent = DamageSplinePath.Nodes[i];
                        SplineNode nodeNext = DamageSplinePath.Nodes[i + 1];

                        // Only segments whose start lies behind the front are cast. A segment the
                        // front is inside is cast just up to the front.
                        if (distanceAlongPath > nodeCurrent.CumulativeDistance) {
                            float distanceToCheck = nodeNext.DistanceToPreviousNode;

                            if (distanceAlongPath < nodeNext.CumulativeDistance) {
                                distanceToCheck = distanceAlongPath - nodeCurrent.CumulativeDistance;
                            }

                            // Check if anything within this length
                            RaycastHit[] hits = Physics.SphereCastAll(nodeCurrent.Position, CollisionRadius, nodeCurrent.ForwardDir, distanceToCheck, HitLayerMask, QueryTriggerInteraction.Collide);

                            if (hits != null && hits.Length > 0) {
                                foreach (RaycastHit hit in hits) {
                                    HitCollider hitCollider = hit.collider.GetComponent<HitCollider>();

                                    // Hits are deduplicated by the HitCollider's parent, so an
                                    // entity with several colliders takes one hit per check.
                                    if (hitCollider && !entityHitList.Contains(hitCollider.Parent)) {
                                        entityHitList.Add(hitCollider.Parent);

                                        Vector3 hitPoint = nodeCurrent.Position;
                                        // Unity reports distance 0 and no usable point for
                                        // colliders already overlapping the sphere where the cast
                                        // starts, so those hits use the node position.
                                        if (hit.distance > 0f) {
                                            hitPoint = hit.point;
                                        }

                                        DamageCollider.Collision(hitCollider, hitPoint, nodeCurrent.ForwardDir);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            yield return null;
        }
    }
    #endregion

    #region Stop
    /// <summary>
    /// Only an active strike is stopped. Setting Off ends the loops, and the object returns to the
    /// pool after the targeting bolt's longest duration plus 0.2 seconds, which requires
    /// TargetingLightning to be set.
    /// </summary>
    public void Stop() {
        if (StrikeMode != LightningStrikeModeType.Off) {
            StartCoroutine(RoutineReturnToPool());
            StrikeMode = LightningStrikeModeType.Off;
        }
    }

    private IEnumerator RoutineReturnToPool() {
        yield return new WaitForSeconds(TargetingLightning.DurationRange.Maximum + 0.2f);

        if (Pool != null) {
            Pool.ReturnLightningStrike(this);
        }
    }
    #endregion

    #region Removal

    // Removes it from everything
    public void Remove() {
        // The spline holder and impact effect were unparented during initiation, so they are
        // destroyed here separately from this object.
        if (SplineHolder != null) {
            Destroy(SplineHolder.gameObject);
        }

        if (ImpactPTFX != null) {
            Destroy(ImpactPTFX.gameObject);
        }

        Destroy(gameObject);
    }
    #endregion

    private enum LightningStrikeModeType {
        Off,
        Targeting,
        Strike
    }
}
