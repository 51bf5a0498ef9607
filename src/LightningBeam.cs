/*
 * Builds a lightning weapon that chains from its muzzle through up to TargetLimit targets, each
 * link chosen as the nearest visible lock-on target inside a cone from the previous point. Fire
 * starts the RoutineFire coroutine. Each updating frame, that coroutine lays the spline nodes
 * either along a straight unconnected line to terrain or through weaving nodes between targets. It
 * also hits one target per damage tick in rotation and ramps PowerTime, which sets damage and
 * glow. ActiveLightningImpact pairs each chained collider with a pooled impact effect kept in
 * ActiveImpacts. StopFiring clears the flag; the coroutine then exits and cleans up.
 */
using DigitalRuby.ThunderAndLightning;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ActiveLightningImpact
{
    public HitCollider HitCollider;
    public PooledPTFX Impact;
    public float DamageTime;

    private const float DamageIncreaseDuration = 1.5f;
    public ActiveLightningImpact(HitCollider hitCollider, PooledPTFX impact)
    {
        DamageTime = 0f;
        HitCollider = hitCollider;
        Impact = impact;
    }

    /// <summary>
    /// Clears the collider and fades the effect out over 0.2 seconds; callers null the array slot
    /// themselves.
    /// </summary>
    public void Kill()
    {
        HitCollider = null;
        DamageTime = 0f;
        Impact.Stop(0.2f);
    }

}

public class LightningBeam : MonoBehaviour
{
    public int BaseDamage;
    public int MaxDamage;
    public LightningSplineScript LightningSpline;
    public List<GameObject> SplineList;
    public FlickeringLight MuzzleFlare;
    public PTFXPool ImpactPool;
    public Transform SplineHolder;

    public SoundData FireStartSound;
    public SoundData LoopSound;

    public float WeaveTimeOffsetInterval = 0.825f;
    public float WeaveDuration = 1f;
    public float WeaveVolume = 0.5f;

    /// <summary>
    /// Sets both the number of unconnected nodes and the size of ActiveImpacts, which is indexed
    /// per chained target, so TargetLimit must not exceed it.
    /// </summary>
    private const int UnconnectedNodeLength = 5;
    public int TargetLimit = 3;

    private const float UnconnectedDistance = 20f;
    public float DetectionDOTLimit = 0.5f;

    private const float BetweenNodeDistanceDec0 = 0.333f;
    private const float BetweenNodeDistanceDec1 = 0.666f;

    private float _PowerTime;
    private const float PowerLossDuration = 0.3f;
    private const float PowerGainDuration = 3.4f;
    private const float GracePeriodDuration = 0.15f;

    public DamageCollider DamageCollider;

    private SoundLooper OnSoundLoop { get; set; }
    public bool IsFiring { get; set; }

    private Entity Parent { get; set; }
    private RunnerStage RunnerStage { get; set; }
    private Transform TurretTrans { get; set; }
    /// <summary>
    /// A player-owned beam follows the player's facing vector, while other owners follow the
    /// turret's forward.
    /// </summary>
    private Vector3 TurretPoint { get { return TurretTrans.transform.position; } }
    private Vector3 ForwardDir
    {
        get
        {
            if (Parent.IsPlayer)
            {
                return RunnerStage.Player.FacingDirV3;
            }

            return TurretTrans.transform.forward;
        }
    }

    //Calculation Holders
    private float UnconnectedNodeDistanceMult { get; set; }
    public float WeavingTime { get; set; }
    private float[] WeavingTimeOffsetArray { get; set; }
    protected float WeaveTimeOffsetOverall { get; set; }
    private float PowerTime
    {
        get { return _PowerTime; }
        set
        {
            _PowerTime = value;
            // PowerTime 0..1 interpolates damage and glow, e.g. BaseDamage 10 and MaxDamage 20 at
            // 0.55 floors 15.5 to 15; glow width rises to 2.8 times base while intensity drops to
            // 0.6 times base.
            DamageCollider.Damage = Mathf.FloorToInt(Mathf.Lerp(BaseDamage, MaxDamage, value));
            LightningSpline.GlowWidthMultiplier = Mathf.Lerp(GlowWidthBase, GlowWidthMax, value);
            LightningSpline.GlowIntensity = Mathf.Lerp(GlowIntensityBase, GlowIntensityMax, value);
        }
    }
    private float GracePeriodTime { get; set; }

    public Function UsedEnergyFunction { get; set; }

    private float GlowWidthBase { get; set; }
    private float GlowWidthMax { get; set; }
    private float GlowIntensityBase { get; set; }
    private float GlowIntensityMax { get; set; }

    private List<int> TargetLayers { get; set; }
    public ActiveLightningImpact[] ActiveImpacts { get; set; }

    private bool CanPlayFireSound { get; set; }

    private YieldInstruction YieldRestoreFireSound { get; set; }

    private Coroutine FireRoutine;

    private void OnDisable()
    {
        // Unity stops a behaviour's coroutines when it is disabled, so clearing the handle lets
        // the next Fire start a new RoutineFire.
        FireRoutine = null;
    }

    public void Initiate(Entity parent, Transform turretTrans, RunnerStage runnerStage)
    {
        Parent = parent;
        RunnerStage = runnerStage;
        TurretTrans = turretTrans;

        OnSoundLoop = runnerStage.CreateSoundLooper(LoopSound, transform, false, true, false);

        // The start sound is only used when assigned, with a 0.22 second cooldown between plays.
        if (FireStartSound)
        {
            CanPlayFireSound = true;
            YieldRestoreFireSound = new WaitForSeconds(0.22f);
        }

        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;

        // Detaches the spline holder so node positions are set in world space without moving with
        // the turret; Remove destroys it separately.
        SplineHolder.transform.SetParent(null);
        LightningSpline.Camera = runnerStage.CamStage.Cam;
        LightningSpline.ManualMode = true;
        LightningSpline.LightningPath = new List<GameObject>();
        WeaveSetup();

        TargetLayers = RunnerStage.ReferenceHolder.EnemyHitLayers;
        // With 5 nodes this is 0.25, so node i sits at i quarters of the distance and node 4
        // reaches the end.
        UnconnectedNodeDistanceMult = 1f / (UnconnectedNodeLength - 1);

        RunnerStage.ObjectPool.InitiatePTFXPool(ImpactPool, RunnerStage, true);
        ActiveImpacts = new ActiveLightningImpact[UnconnectedNodeLength];

        GlowWidthBase = LightningSpline.GlowWidthMultiplier;
        GlowWidthMax = GlowWidthBase * 2.8f;
        GlowIntensityBase = LightningSpline.GlowIntensity;
        GlowIntensityMax = GlowIntensityBase * 0.6f;
    }

    public void WeaveSetup()
    {
        // Builds 18 phase offsets of i times the interval, wrapped into [0, 2) to match
        // WeavingTime's range, e.g. i=3 gives 2.475, which wraps to 0.475.
        WeavingTimeOffsetArray = new float[18];
        for (int i = 0; i < WeavingTimeOffsetArray.Length; i++)
        {
            WeavingTimeOffsetArray[i] = WeaveTimeOffsetInterval * i;
            while (WeavingTimeOffsetArray[i] >= 2f)
            {
                WeavingTimeOffsetArray[i] -= 2f;
            }
            while (WeavingTimeOffsetArray[i] < 0f)
            {
                WeavingTimeOffsetArray[i] += 2f;
            }
        }
    }

    public bool Fire()
    {
        if (!IsFiring)
        {
            IsFiring = true;
            MuzzleFlare.Play();
            if (FireStartSound && CanPlayFireSound)
            {
                RunnerStage.SoundPlayer.PlaySound(FireStartSound);
                CanPlayFireSound = false;
                StartCoroutine(RoutineRestoreFireSound());
            }
            // If a StopFiring and Fire come before the old loop rechecks IsFiring, the
            // still-running routine simply continues instead of a second one starting.
            if (FireRoutine == null)
            {
                FireRoutine = StartCoroutine(RoutineFire());
            }
            return true;
        }
        return false;
    }

    private IEnumerator RoutineRestoreFireSound()
    {
        yield return YieldRestoreFireSound;
        CanPlayFireSound = true;
    }

    public void StopFiring()
    {
        if (IsFiring)
        {
            IsFiring = false;
            // Power and grace reset at once; the coroutine notices IsFiring on its next iteration.
            PowerTime = 0f;
            GracePeriodTime = 0f;
        }
    }

    private IEnumerator RoutineFire()
    {
        float damageCounter = 0f;
        float damageInterval = 0.085f;

        float energyUseCounter = 0f;
        float energyUseInterval = 0.05f;

        float lightningIntervalMin = LightningSpline.IntervalRange.Minimum;
        float lightningIntervalMax = LightningSpline.IntervalRange.Maximum;
        float lightningTarget = 1f;
        // Starting the counter at its target makes the first iteration trigger a bolt immediately.
        float lightningCounter = lightningTarget;
        int targetSlot = 0;

        OnSoundLoop.FadeIn(0.1f);

        // Starting as true makes the first frame without targets snap the unconnected nodes into a
        // straight line.
        bool hasTargets = true;
        float[] unconnectedVelRef = new float[UnconnectedNodeLength];
        SetSplineLength(UnconnectedNodeLength);
        // Holds the sway multipliers for the two middle nodes of each link; the third node sits on
        // the target.
        float[] weaveMultiplierPerTarget = new float[] { 0.6f, 1f };

        while (IsFiring && Parent.IsAlive)
        {
            if (Stage.CanUpdate)
            {
                var targetList = DetectTargets();

                if (targetList.Count == 0)
                {
                    damageCounter = 0f;
                    // Shortens the unconnected line to the terrain hit, if any, within 20 units.
                    float effectiveDistance = UnconnectedDistance;
                    {
                        RaycastHit groundRayHit;
                        if (Physics.SphereCast(transform.position, 0.1f, ForwardDir, out groundRayHit, effectiveDistance, RunnerStage.ReferenceHolder.LayerMaskTerrain, QueryTriggerInteraction.Ignore))
                        {
                            effectiveDistance = groundRayHit.distance;
                        }
                    }

                    // E.g. terrain at 12 units gives 3 units between nodes.
                    var individualUnconnectedDistance = effectiveDistance * UnconnectedNodeDistanceMult;

                    if (hasTargets)
                    {
                        hasTargets = false;
                        SetSplineLength(UnconnectedNodeLength);
                        unconnectedVelRef = new float[UnconnectedNodeLength];
                        for (int i = 1; i < UnconnectedNodeLength; i++)
                        {
                            SplineList[i].transform.position = transform.position + ForwardDir * i * individualUnconnectedDistance;
                        }
                    }

                    SplineList[0].transform.position = transform.position;

                    for (int i = 1; i < UnconnectedNodeLength; i++)
                    {
                        var destination = transform.position + ForwardDir * i * individualUnconnectedDistance;
                        var targetSplineHeight = Vector3.Dot(RunnerStage.MainRouteData.UpDir, destination);
                        // Only height along the route's up axis is smoothed; the other axes follow
                        // at once. Smoothing time grows with i (0.06, 0.12, ...), so farther nodes
                        // lag more and the line bends as it trails.
                        var heightDif = Mathf.SmoothDamp(Vector3.Dot(RunnerStage.MainRouteData.UpDir, SplineList[i].transform.position), targetSplineHeight, ref unconnectedVelRef[i], i * 0.06f) - targetSplineHeight;
                        SplineList[i].transform.position = destination + RunnerStage.MainRouteData.UpDir * heightDif;
                    }

                    ResetImpacts();
                    // Power only starts draining after 0.15 seconds continuously without targets,
                    // then falls from 1 to 0 over 0.3 seconds.
                    GracePeriodTime = Mathf.MoveTowards(GracePeriodTime, 1f, Time.deltaTime / GracePeriodDuration);
                    if (Mathf.Approximately(GracePeriodTime, 1f))
                    {
                        PowerTime = Mathf.MoveTowards(PowerTime, 0f, Time.deltaTime / PowerLossDuration);
                    }
                }
                else
                {
                    UpdateWeave();
                    if (!hasTargets)
                    {
                        hasTargets = true;
                    }

                    // Each target adds three nodes: two weave points at one third and two thirds
                    // of the link, then the target. E.g. 2 targets make 7 nodes.
                    SetSplineLength(1 + targetList.Count * 3);
                    SplineList[0].transform.position = transform.position;
                    var startPos = SplineList[0].transform.position;

                    for (int i = 0; i < targetList.Count; i++)
                    {
                        var dest = targetList[i].CentralPoint;
                        var impactTarget = targetList[i];
                        // The impact effect is kept while the same collider stays in the same
                        // slot; otherwise it is replaced, and the slot stays null if the pool is
                        // empty.
                        if (ActiveImpacts[i] == null || ActiveImpacts[i].HitCollider != impactTarget)
                        {
                            if (ActiveImpacts[i] != null)
                            {
                                ActiveImpacts[i].Kill();
                            }

                            ActiveImpacts[i] = null;
                            PooledPTFX impact = ImpactPool.PullPTFX();
                            if (impact != null)
                            {
                                impact.Go(impactTarget.CentralPoint, Quaternion.identity);
                                ActiveImpacts[i] = new ActiveLightningImpact(impactTarget, impact);
                            }
                        }


                        var slot = i * 3 + 1;


                        var distBetween = Vector3.Distance(startPos, dest);
                        var dir = Calculations.GetDirBetween2Vectors(startPos, dest);
                        // Sway is perpendicular to the link around the route's forward axis, with
                        // a magnitude of 12.5% of the link length clamped to 0.5..3.5, e.g. 10
                        // units gives 1.25.
                        var weaveDir = Quaternion.AngleAxis(90, RunnerStage.MainRouteData.ForwardDir) * dir;
                        var weaveMag = Mathf.Clamp(0.125f * distBetween, 0.5f, 3.5f);
                        for (int weaveIndex = 0; weaveIndex < 3; weaveIndex++)
                        {
                            var timeCount = slot + weaveIndex;
                            // Each node reads its own phase offset by slot, so neighbouring nodes
                            // sway out of step.
                            var point = Calculations.GetMotionTime(WeavingTimeOffsetArray[timeCount] + WeavingTime, EaseType.EaseInOutSine) * weaveMag;
                            switch (weaveIndex)
                            {
                                case 0:
                                    SplineList[slot + weaveIndex].transform.position = Vector3.Lerp(startPos, dest, BetweenNodeDistanceDec0) + weaveDir * point * weaveMultiplierPerTarget[weaveIndex];
                                    break;
                                case 1:
                                    SplineList[slot + weaveIndex].transform.position = Vector3.Lerp(startPos, dest, BetweenNodeDistanceDec1) + weaveDir * point * weaveMultiplierPerTarget[weaveIndex];
                                    break;
                                case 2:
                                    SplineList[slot + weaveIndex].transform.position = dest;
                                    break;
                            }
                        }
                        startPos = dest;
                    }

                    // Frees impact slots beyond the current chain length.
                    for (int i = targetList.Count; i < ActiveImpacts.Length; i++)
                    {
                        if (ActiveImpacts[i] != null)
                        {
                            ActiveImpacts[i].Kill();
                            ActiveImpacts[i] = null;
                        }
                    }

                    damageCounter += Time.deltaTime;
                    if (damageCounter >= damageInterval)
                    {
                        damageCounter = 0f;
                        // Damage rotates through the chain, one target per 0.085 second tick,
                        // wrapping when the chain has shrunk.
                        if (targetSlot >= targetList.Count)
                        {
                            targetSlot = 0;
                        }
                        var impactTarget = targetList[targetSlot];
                        Vector3 lightningVector = Vector3.zero;
                        // The hit direction runs from the previous link, or from the muzzle for
                        // the first target.
                        if (targetSlot == 0)
                        {
                            lightningVector = Calculations.GetDirBetween2Vectors(transform.position, impactTarget.CentralPoint);
                        }
                        else
                        {
                            lightningVector = Calculations.GetDirBetween2Vectors(targetList[targetSlot - 1].CentralPoint, impactTarget.CentralPoint);
                        }
                        // Longer chains hit harder, e.g. 3 targets give 2.4.
                        DamageCollider.DamageMultiplier = 1f + (targetList.Count - 1) * 0.7f;
                        DamageCollider.Collision(impactTarget, impactTarget.CentralPoint, lightningVector);
                        targetSlot++;
                    }

                    GracePeriodTime = 0f;

                    // With targets, the grace timer resets and power climbs from 0 to 1 over 3.4
                    // seconds.
                    PowerTime = Mathf.MoveTowards(PowerTime, 1f, Time.deltaTime / PowerGainDuration);
                }

                // Keeps impact effects on their colliders, and frees any slot whose collider was
                // cleared.
                for (int i = 0; i < ActiveImpacts.Length; i++)
                {
                    if (ActiveImpacts[i] != null)
                    {
                        if (ActiveImpacts[i].HitCollider != null)
                        {
                            ActiveImpacts[i].Impact.transform.position = ActiveImpacts[i].HitCollider.CentralPoint;
                        }
                        else
                        {
                            ActiveImpacts[i].Kill();
                            ActiveImpacts[i] = null;
                        }
                    }
                }

                if (UsedEnergyFunction != null)
                {
                    energyUseCounter += Time.deltaTime;
                    // Long frames catch up, e.g. a 0.12 second frame invokes twice and carries
                    // 0.02.
                    while (energyUseCounter >= energyUseInterval)
                    {
                        energyUseCounter -= energyUseInterval;
                        UsedEnergyFunction.Invoke();
                    }
                }
            }
            // Bolt timing advances even on frames where Stage.CanUpdate is false.
            lightningCounter += Time.deltaTime;

            if (lightningCounter >= lightningTarget)
            {
                lightningCounter = 0f;
                lightningTarget = Random.Range(lightningIntervalMin, lightningIntervalMax);

                LightningSpline.Trigger();
            }

            yield return null;
        }
        // Runs once the loop ends, whether firing stopped or the parent died.
        FireRoutine = null;
        ResetImpacts();
        MuzzleFlare.Stop();
        OnSoundLoop.FadeOut(0.225f);
    }

    private void ResetImpacts()
    {
        for (int i = 0; i < ActiveImpacts.Length; i++)
        {
            if (ActiveImpacts[i] != null)
            {
                ActiveImpacts[i].Kill();
                ActiveImpacts[i] = null;
            }
        }
    }

    private void SetSplineLength(int length)
    {
        // Rebuilds the path only when the node count changes, always taking SplineList entries
        // from index 0.
        if (LightningSpline.LightningPath.Count != length)
        {
            LightningSpline.LightningPath.Clear();
            for (int i = 0; i < length; i++)
            {
                LightningSpline.LightningPath.Add(SplineList[i]);
            }
        }
    }

    private List<HitCollider> DetectTargets()
    {
        // Each found target becomes the next origin, and the search direction becomes the
        // direction of the link just made; the chain stops at the first miss.
        List<HitCollider> targetList = new List<HitCollider>();

        var currentPos = transform.position;
        var currentForward = ForwardDir;
        for (int i = 0; i < TargetLimit; i++)
        {
            var target = FindTarget(currentPos, currentForward, targetList, i);
            if (target != null)
            {
                targetList.Add(target);
                currentForward = Calculations.GetDirBetween2Vectors(currentPos, target.CentralPoint);
                currentPos = target.CentralPoint;
            }
            else
            {
                return targetList;
            }
        }

        return targetList;
    }

    private HitCollider FindTarget(Vector3 origin, Vector3 forward, List<HitCollider> targetList, int id)
    {
        HitCollider target = null;
        float lastDist = float.PositiveInfinity;

        foreach (var hitCollider in RunnerStage.HitCollidersInView)
        {
            // The cone limit loosens by 0.15 per link, e.g. 0.5, 0.35, 0.2; targets already
            // chained or within 0.15 units are skipped, and the nearest remaining target wins.
            if (hitCollider.LockOnLevel >= LockOnLevel.On && !targetList.Contains(hitCollider) && TargetLayers.Contains(hitCollider.gameObject.layer) && Calculations.CastDetectionCone(origin, hitCollider.CentralPoint, forward, DetectionDOTLimit - (id * GracePeriodDuration)) && HasLineOfSight(origin, hitCollider.CentralPoint))
            {
                float dist = Vector3.Distance(origin, hitCollider.CentralPoint);
                if (dist > GracePeriodDuration && dist < lastDist)
                {
                    lastDist = dist;
                    target = hitCollider;
                }
            }
        }

        return target;
    }

    private bool HasLineOfSight(Vector3 fromPos, Vector3 toPos)
    {
        var dist = Vector3.Distance(fromPos, toPos);
        var dir = Calculations.GetDirBetween2Vectors(fromPos, toPos);
        // Hits are checked nearest first. The first lock-on collider gives true, and the first
        // surface collider decides by its penetration flag. Hits with neither component are
        // skipped, and no deciding hit gives false.
        var rayHitArray = Physics.RaycastAll(fromPos, dir, dist, RunnerStage.ReferenceHolder.LayerMaskEnemyAndTerrainHit, QueryTriggerInteraction.Collide).OrderBy(h => h.distance).ToArray();
        if (rayHitArray != null)
        {
            for (int i = 0; i < rayHitArray.Length; i++)
            {
                var col = rayHitArray[i].collider.GetComponent<HitCollider>();
                if (col)
                {
                    if (col.LockOnLevel >= LockOnLevel.On)
                    {
                        return true;
                    }
                }
                else
                {
                    var surfaceCol = rayHitArray[i].collider.GetComponent<SurfaceCollider>();
                    if (surfaceCol)
                    {
                        return surfaceCol.AllowBOMPenetration;
                    }
                }
            }
        }

        return false;
    }

    private void UpdateWeave()
    {
        UpdateWeavingTime();
    }

    private void UpdateWeavingTime()
    {
        // Wraps at 2, the same range as the phase offsets.
        WeavingTime += Time.deltaTime / WeaveDuration;
        if (WeavingTime > 2f)
        {
            WeavingTime -= 2f;
        }
    }

    public void Remove()
    {
        // The spline holder is no longer a child, so it must be destroyed explicitly.
        ImpactPool.Remove();
        Destroy(SplineHolder.gameObject);
    }
}
