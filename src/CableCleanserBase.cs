/*
 * Drives a cleanser along a spline, keeping it about nine units ahead of the stage on the axis,
 * slowing it over the last seven units before a fixed end distance, and firing rings back along
 * the path on a difficulty-based timer. Spawn sets the distances, collects the cable segments,
 * starts the engine loop, creates the separate top object and starts the ring timer.
 * UpdateNonFixed picks a target speed, and UpdateFixed eases toward it, moves both bodies and
 * handles arrival. The body dies only once the top's connector is gone and the end has been
 * reached; Id 1 then also runs the pre-death explosion and its death trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CableCleanserBase : Character
{
    [SerializeField] private GameObject CleanserRingObj = null;
    [SerializeField] private SplineMover SplineMover = null;
    [SerializeField] private GameObject CableCleanserTopObj = null;
    [SerializeField] private Collider[] TerrainColliderArray = null;
    [HideInInspector] public SplinePath SplinePath = null;
    [SerializeField] private SoundData EngineSound = null;
    [SerializeField] private SoundData EnginePowerDownSound = null;
    [SerializeField] private SoundData[] RoarSoundArray = null;
    [SerializeField] private Transform TopConnectionPointTrans = null;
    [SerializeField] private Transform CableHolder = null;
    [SerializeField] private SplinePathConnected SplinePathConnected = null;
    [SerializeField] private PooledPTFX RingChargeUpPTFX = null;
    /// <summary>
    /// Path length to cover from the spawn point; the end distance is the spawn distance plus this.
    /// </summary>
    [SerializeField] private float TravelDistance = 0;
    [SerializeField] private int Id = 0;
    [SerializeField] private EventTrigger DeathTrigger = null;
    public CleanserState CleanserState { get; set; }
    private float EndDistance { get; set; }
    private bool HasReachedEnd { get; set; }
    private List<Transform> CableSegmentList { get; set; }
    private CableCleanserTop Top { get; set; }
    private float MoveSpeed { get; set; }
    private float MoveSpeedTarget { get; set; }
    private float Acc { get; set; }
    private float StartDistance { get; set; }
    private float TotalDistanceTravelled { get; set; }
    private float DistanceSlowDownMultiplier { get; set; }
    private float EndDistanceStart { get; set; }
    private SoundLooper EngineSoundLoop { get; set; }
    public float DistanceAlongPath { get; set; }
    private float FireRingInterval { get; set; }
    /// <summary>
    /// Wanted lead of the cleanser over the stage on the axis x; with the 0.4 wiggle room the hold
    /// band runs from 8.6 to 9.4.
    /// </summary>
    private const float IdealOffsetX = 9;
    private const float IdealOffsetWiggleRoom = 0.4f;
    private Vector3 TopOffset { get; set; }
    private bool EngineIsOn { get; set; }
    protected override bool CheckIfInViewAfterDeath => true;

    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        EngineIsOn = true;
        DistanceAlongPath = SplinePathConnected.DistanceAlongPath;
        EndDistance = DistanceAlongPath + TravelDistance;

        // Id 0 fires one second less often than other ids at every difficulty: 6, 5 and 4 seconds
        // against 5, 4 and 3 for easy, normal and hard.
        if (Id == 0)
        {
            switch (DifficultyLevel)
            {
                case DifficultyType.Easy:
                    FireRingInterval = 6f;
                    break;
                case DifficultyType.Normal:
                    FireRingInterval = 5f;
                    break;
                case DifficultyType.Hard:
                    FireRingInterval = 4f;
                    break;
            }
        }
        else
        {
            switch (DifficultyLevel)
            {
                case DifficultyType.Easy:
                    FireRingInterval = 5f;
                    break;
                case DifficultyType.Normal:
                    FireRingInterval = 4f;
                    break;
                case DifficultyType.Hard:
                    FireRingInterval = 3f;
                    break;
            }
        }
        
        // Slowdown begins seven units before the end; the multiplier 1/7 maps the distance past
        // that point onto 0 to 1 in UpdateFixed.
        const float EndDistanceSlowDown = 7f;
        EndDistanceStart = EndDistance - EndDistanceSlowDown;
        DistanceSlowDownMultiplier = 1f / EndDistanceSlowDown;
        
        StartDistance = DistanceAlongPath;
        CableSegmentList = new List<Transform>();
        // Enumerating a Transform yields its direct children, so the list holds the first-level
        // cable segments; each fired ring later tests and trims this same list.
        foreach (Transform item in CableHolder)
        {
            if (item != CableHolder) {
                CableSegmentList.Add(item);
            }
        }
        FacingDir = -1;
        // The mover is placed at the spawn distance before the top is created, since GetTopPos
        // reads the mover's position and rotation.
        SplineMover.SetPath(SplinePath, null);
        SplineMover.UpdateMovement(DistanceAlongPath, true);
        PersonalForward = MainRouteForward;
        PersonalUp = MainRouteUp;
        // Only the y of this local offset is used, as a height along the path's up in GetTopPos.
        TopOffset = TopConnectionPointTrans.transform.localPosition;
        Acc = 1.7f;

        EngineSoundLoop = RunnerStage.CreateSoundLooper(EngineSound, TopConnectionPointTrans.transform, true, true, false);
        EngineSoundLoop.FadeIn(2.5f);
        // Speed is still zero at spawn, so the engine starts at the minimum pitch of 0.8.
        UpdateEngineSoundPitch();

        // The top is its own instance with its own rigidbody; it gets GetTopPos as a delegate, and
        // this class calls its UpdateNonFixed and UpdateFixed each tick.
        Top = Instantiate(CableCleanserTopObj).GetComponent<CableCleanserTop>();
        Top.Initiate(RunnerStage);
        Top.CleanserSetup(this, GetTopPos);
        StartCoroutine(RoutineFireRingCycle());
    }
    const float EngineSoundPitchMin = 0.8f;
    const float EngineSoundPitchMax = 1.2f;

    public void PlayRoarSound(int slot)
    {
        SoundPlayer.PlaySound(RoarSoundArray[slot]);
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();
        // Speed target comes from the lead over the stage. Below 8.6 it heads for 7 at accel 2,
        // above 9.4 it backs off toward -2.5, and inside the band it matches the camera speed with
        // the quicker accel 4. Example: a lead of 8 gives target 7.
        float relativeXPos = AxisPosition.x - RunnerStage.AxisPosition.x;
        if (relativeXPos < IdealOffsetX - IdealOffsetWiggleRoom)
        {
            MoveSpeedTarget = 7f;
            Acc = 2f;
        }
        else if (relativeXPos > IdealOffsetX + IdealOffsetWiggleRoom)
        {
            MoveSpeedTarget = -2.5f;
            Acc = 2f;
        }
        else
        {
            MoveSpeedTarget = RunnerStage.CamSpeed;
            Acc = 4f;
        }

        Top.UpdateNonFixed();
    }

    public override void UpdateFixed()
    {
        base.UpdateFixed();

        // Speed moves toward the target by Acc per second; from 0 to 7 at Acc 2 takes 3.5 seconds.
        MoveSpeed = Mathf.MoveTowards(MoveSpeed, MoveSpeedTarget, Time.deltaTime * Acc);
        
        UpdateEngineSoundPitch();

        float finalSpeed = MoveSpeed;
        
        // Past the slowdown point the state changes once, and only from Normal. Id 0 stops its
        // actions, while other ids switch to special actions and warn the top. Leaving Normal also
        // ends the ring timer loop.
        if (DistanceAlongPath > EndDistanceStart)
        {
            if (CleanserState == CleanserState.Normal)
            {
                //this one stops after reaching end
                if (Id == 0)
                {
                    CleanserState = CleanserState.ReachedEndStopActions;
                }
                else
                {
                    CleanserState = CleanserState.ReachedEndSpecialActions;
                    Top.ReachedCloseToEnd();
                }
            }
            float distanceFromEnd = DistanceAlongPath - EndDistanceStart;
            // The scale falls linearly from 1 to 0 across the last seven units and is floored at
            // 0.1, so the cleanser still creeps up to the end. Example: 3.5 units past the start
            // gives 0.5, and from 6.3 units on it stays at 0.1.
            float slowDown = 1f - (distanceFromEnd * DistanceSlowDownMultiplier);
            slowDown = Mathf.Clamp(slowDown, 0.1f, 1f);
            finalSpeed *= slowDown;
            // Arrival counts within 0.05 of the end and runs once because of HasReachedEnd. The
            // end death check follows, then the top's alive-at-end reaction for an Id 1 that is
            // still alive.
            if (HasReachedEnd == false && EndDistance - DistanceAlongPath < 0.05f)
            {
                HasReachedEnd = true;
                ReachedEndDeathCheck();
                if (IsAlive && Id == 1)
                {
                    Top.ReachedEndAlive();
                }
            }
        }

        float travelDistance = finalSpeed * Time.deltaTime;
        // The clamp keeps the distance within 0 to EndDistance, so reverse speed cannot pass the
        // path start and forward speed stops exactly at the end.
        DistanceAlongPath = Mathf.Clamp(DistanceAlongPath + travelDistance, 0, EndDistance);

        bool forward = true;
        // Direction for the mover follows the sign of MoveSpeed; the slowdown factor is always
        // positive, so it cannot flip the sign.
        if (MoveSpeed < 0) {
            forward = false;
        }
        DistanceAlongPath = SplineMover.UpdateMovement(DistanceAlongPath, forward);

        RB.MovePosition(SplineMover.MoverData.Position);
        RB.MoveRotation(SplinePathConnected.GetRotFromPath);

        // The top follows the same path point, raised along the path's up, and is updated after
        // the body has moved.
        Top.RB.MovePosition(GetTopPos);
        Top.UpdateFixed();
        TotalDistanceTravelled = DistanceAlongPath - StartDistance;
    }


    /// <summary>
    /// Example: a TopOffset.y of 3 puts the top three units along the mover's rotated up from its
    /// position.
    /// </summary>
    private Vector3 GetTopPos => SplineMover.MoverData.Position + SplineMover.MoverData.Rotation * Vector3.up * TopOffset.y;

    private void UpdateEngineSoundPitch()
    {
        // Pitch rises with absolute speed, and Lerp clamps at 1, so every speed from about 4.55 up
        // gives 1.2. Example: speed 2.5 gives t 0.55 and pitch 1.02, and reversing at -2.5 sounds
        // the same.
        float convertedSpeed = Mathf.Abs(MoveSpeed) * 0.22f;
        float engineSoundPitch = Mathf.Lerp(EngineSoundPitchMin, EngineSoundPitchMax, convertedSpeed);
        EngineSoundLoop.AudioSource.pitch = engineSoundPitch;
    }
    private IEnumerator RoutineFireRingCycle()
    {
        float timer = 0;
        // The loop runs only while the state is Normal and the top's connector lives. The timer
        // advances only when the stage can update, so paused time does not count toward the
        // interval. Each fire appears as a ring one second later.
        while (CleanserState == CleanserState.Normal && Top.Connector.IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                if (timer >= FireRingInterval)
                {
                    timer = 0;
                    FireRing();
                }
            }
            yield return null;
        }
    }

    private void FireRing()
    {
        StartCoroutine(RoutineFireRing());
    }

    private IEnumerator RoutineFireRing()
    {
        RingChargeUpPTFX.Go(RunnerStage, true);
        yield return new WaitForSeconds(1f);
        // No ring spawns if the body or the connector died during the one-second charge.
        if (IsAlive && Top.Connector.IsAlive)
        {
            RingChargeUpPTFX.Stop(0.2f);
            const float SpawnOffset = 0f;
            // The ring starts at the current distance and gets the shared segment list itself; its
            // Initiate drops out-of-range segments from that list, so later rings test fewer
            // segments.
            Instantiate(CleanserRingObj).GetComponent<CableCleanserRing>().Initiate(RunnerStage, SplinePath, DistanceAlongPath + SpawnOffset, CableSegmentList);
        }
    }

    public void ConnectorDestroyed(Entity connector)
    {
        // Stops any charge in progress, notifies the top, roars and rechecks death. An Id 1 that
        // has already reached the end dies at once; otherwise death waits for arrival.
        RingChargeUpPTFX.Stop(0.2f);
        Top.ConnectorDestroyed();
        PlayRoarSound(1);
        DeathCheck();
    }

    public void CoreDestroyed(Entity core)
    {
        
    }

    private void DeathCheck()
    {
        if (IsAlive && Top.Connector.IsAlive == false && Id == 1 && HasReachedEnd)
        {
            ReachedEndDeathCheck();
        }
    }

    private void ReachedEndDeathCheck()
    {
        // Id 0 always powers down on arrival, alive or not. Either id dies here only if the
        // connector is already gone; Id 1 then runs the pre-death explosion and fires
        // DeathTrigger, while Id 0 only powers down.
        if (Id == 0)
        {
            EnginePowerDown();
        }
        if (IsAlive && Top.Connector.IsAlive == false)
        {
            IsAlive = false;
        }

        if (IsAlive == false)
        {
            EnginePowerDown();

            if (Id == 1)
            {
                Top.RunPreDeathExplosion();
                DeathTrigger.Trigger(RunnerStage);
            }
        }
    }

    private void EnginePowerDown()
    {
        // EngineIsOn makes the power-down happen once, so the second call for a dead Id 0 plays no
        // second sound.
        if (EngineIsOn)
        {
            EngineIsOn = false;
            SoundPlayer.PlaySound(EnginePowerDownSound);
            EngineSoundLoop.FadeOut(0.3f);
            Top.EnginePowerDown();
        }
    }

    public void ET_Explode()
    {
        // Moves the terrain colliders to the default layer before the top and the body explode.
        foreach (Collider item in TerrainColliderArray)
        {
            item.gameObject.layer = Constants.Layers.Default;
        }

        Top.Explode();
        ExplodingPartManager.Explode(RunnerStage, CentralPoint, default, false);
        EnemyControl.Activate(false, SpawnType.Instant);
    }

    public void ET_Remove()
    {
        StartCoroutine(RoutineRemove());
    }

    private IEnumerator RoutineRemove()
    {
        // Fades the engine over three seconds and waits half a second more, then removes the top
        // and then this body. Both are null-checked because they are only assigned in Spawn.
        float fadeOutDuration = 3f;

        if (EngineSoundLoop != null)
        {
            EngineSoundLoop.FadeOut(fadeOutDuration);
        }

        yield return new WaitForSeconds(fadeOutDuration + 0.5f);
        if (Top != null)
        {
            Top.RemoveInstantly();
        }
        RemoveInstantly();
    }

    public void ET_DestroyTest()
    {
    }

    private IEnumerator RoutineAutoKill()
    {
        yield return new WaitForSeconds(2.5f);
        Top.AutoDestroyPart(0);
        yield return new WaitForSeconds(IdealOffsetWiggleRoom);
        Top.AutoDestroyPart(1);
        yield return new WaitForSeconds(IdealOffsetWiggleRoom);
        Top.AutoDestroyPart(2);
    }
}
