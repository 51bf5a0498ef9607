/*
 * Runs a worm that bursts out along a series of leap spline paths and travels underground between
 * them, driven by a list of LeapingWormEvent entries indexed by EventSlot. SetupLeaping starts the
 * first event. A Leap event runs RoutineLeap until the spline mover's end callback switches to
 * MovingToNextLeap, and RoutineMoveToNextLeap then drags an underground particle trail to the next
 * leap start. A Wait event holds until the stage's axis position comes within the trigger
 * distance. Each finished step calls RunNextEvent, which advances EventSlot and picks the next
 * activity, and the final event's path end removes the worm after three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LeapingWorm : SegmentedWorm
{
    private enum LeapingWormActivityType
    {
        None = 0,
        Waiting = 1,
        Leaping = 2,
        MovingToNextLeap = 3
    }

    [SerializeField]
    private SoundData BurstFromGroundSound;
    [SerializeField]
    private SoundData EnterGroundSound;

    [SerializeField]
    private GameObject SurfaceSplashSandObj;
    [SerializeField]
    private GameObject UndergroundMovementSandObj;

    [SerializeField]
    private GameObject SurfaceSplashSaltFlatsObj;
    [SerializeField]
    private GameObject UndergroundMovementSaltFlatsObj;

    [SerializeField]
    private float UndergroundMovementPTFXDepth;

    [SerializeField]
    private SoundData[] VocalSoundArray;

    private float Speed { get; set; }
    private List<LeapingWormEvent> EventList { get; set; }
    private LeapingWormActivityType ActivityType { get; set; }
    private int EventSlot { get; set; }
    /// <summary>
    /// These read relative to EventSlot and throw past the list end, so reading NextNextEvent needs
    /// two events after the current one.
    /// </summary>
    private LeapingWormEvent PreviousEvent { get { return EventList[EventSlot - 1]; } }
    private LeapingWormEvent CurrentEvent { get { return EventList[EventSlot]; } }
    private LeapingWormEvent NextEvent { get { return EventList[EventSlot + 1]; } }
    private LeapingWormEvent NextNextEvent { get { return EventList[EventSlot + 2]; } }
    private ParticleSystem SurfaceSplashPTFX { get; set; }
    private ParticleSystem UndergroundMovementPTFX { get; set; }
    private bool IsFinalEvent { get { return EventSlot == (EventList.Count - 1); } }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        SplineMover.EndOfPathFunction = ReachedEndOfPath;
    }

    public override void SetSpeed(float speed)
    {
        Speed = speed;
    }

    public void SetupLeaping(List<LeapingWormEvent> eventList, LeapingWormSurfaceType surfaceType)
    {
        GameObject swSurface = null;
        GameObject swUnderground = null;

        switch (surfaceType)
        {
            case LeapingWormSurfaceType.Sand:
                swSurface = SurfaceSplashSandObj;
                swUnderground = UndergroundMovementSandObj;
                break;

            case LeapingWormSurfaceType.SaltFlats:
                swSurface = SurfaceSplashSaltFlatsObj;
                swUnderground = UndergroundMovementSaltFlatsObj;
                break;
        }

        GameObject surfaceSplashObj = Instantiate(swSurface);
        SurfaceSplashPTFX = surfaceSplashObj.GetComponent<ParticleSystem>();

        GameObject undergroundMovementObj = Instantiate(swUnderground);
        UndergroundMovementPTFX = undergroundMovementObj.GetComponent<ParticleSystem>();

        EventList = eventList;

        SetActivityFromEvent();

        // Head colliders stay off until the first leap breaks the surface in RoutineLeap.
        HeadSegment.EnableAllColliders(false);
    }

    private void SetActivityFromEvent()
    {
        // Instructions other than Leap and Wait leave the activity unchanged.
        switch (CurrentEvent.Instruction)
        {
            case LeapingWormEventInstruction.Leap: SetActivityType(LeapingWormActivityType.Leaping); return;
            case LeapingWormEventInstruction.Wait: SetActivityType(LeapingWormActivityType.Waiting); return;
        }
    }

    private void RunNextEvent()
    {
        EventSlot++;

        SetActivityFromEvent();
    }

    private void SetActivityType(LeapingWormActivityType activityType)
    {
        // Asking for the current activity again does nothing, so no second coroutine starts for
        // it.
        if (ActivityType != activityType)
        {
            ActivityType = activityType;

            switch (activityType)
            {
                case LeapingWormActivityType.Leaping:
                    StartCoroutine(RoutineLeap(CurrentEvent));

                    break;

                case LeapingWormActivityType.MovingToNextLeap:

                    // A Wait event has no leap of its own, so the trail heads straight for the
                    // start of the leap after it.
                    switch (NextEvent.Instruction)
                    {
                        case LeapingWormEventInstruction.Leap:
                            StartCoroutine(RoutineMoveToNextLeap(CurrentEvent.LeapTo.transform.position, NextEvent.LeapFrom.transform.position));
                            break;

                        case LeapingWormEventInstruction.Wait:
                            StartCoroutine(RoutineMoveToNextLeap(CurrentEvent.LeapTo.transform.position, NextNextEvent.LeapFrom.transform.position));
                            break;
                    }

                    break;

                case LeapingWormActivityType.Waiting:
                    StartCoroutine(RoutineWait());

                    break;
            }
        }
    }

    private IEnumerator RoutineLeap(LeapingWormEvent leapEvent)
    {
        SplineMover.SetPath(leapEvent.SplinePath);

        // The head starts at distance 0 and each later segment is placed one scaled length further
        // back; e.g. lengths of 1.5 give 0, -1.5 and -3. Negative distances don't move until they
        // reach the path start.
        DistanceAlongPath = 0f;
        float distanceAlongPathOffset = DistanceAlongPath;

        foreach (WormSegment s in Segments)
        {
            s.SetNewPath(leapEvent.SplinePath, distanceAlongPathOffset);
            distanceAlongPathOffset -= s.SegmentLength * s.ScaleMultiplier;
        }

        // Effect points along the path: burst out at distance 2, stop that splash at 9, dive 10
        // short of the end, then stop that splash 7 later; e.g. a path of length 40 dives at 30
        // and stops at 37.
        const float exitingGroundUpdateDistance = 2f;
        const float exitingGroundDuration = 7f;
        const float finState1UpdateDistance = exitingGroundUpdateDistance + exitingGroundDuration;
        float enteredGroundUpdateDistance = (-10f) + leapEvent.SplinePath.PathLength;
        const float enteredGroundDuration = 7f;
        float finState2UpdateDistance = enteredGroundUpdateDistance + enteredGroundDuration;

        int sandSplashState = 0;

        // The loop ends when ReachedEndOfPath switches the activity. On the final event the
        // activity stays Leaping, so the worm keeps moving until it is removed.
        while (ActivityType == LeapingWormActivityType.Leaping)
        {
            if (Stage.CanUpdate)
            {
                float deltaMovement = Speed * MoverData.SpeedMultiplier * Time.deltaTime;

                DistanceAlongPath += deltaMovement;
                DistanceAlongPath = SplineMover.UpdateMovement(DistanceAlongPath);

                for (int i = 0; i < Segments.Count; i++)
                {
                    // A killed segment destroys its own object, and Unity's null check is true for
                    // destroyed objects, so those entries are skipped.
                    if (Segments[i] != null)
                    {
                        Segments[i].UpdateWormMovement(deltaMovement);
                    }
                }

                // Effects only advance while the worm is alive; a dead worm stays at whatever
                // splash state it had reached.
                if (IsAlive)
                {
                    switch (sandSplashState)
                    {
                        case 0:
                            if (DistanceAlongPath >= exitingGroundUpdateDistance)
                            {
                                HeadSegment.EnableAllColliders(true);

                                SurfaceSplashPTFX.transform.position = leapEvent.LeapFrom.transform.position;
                                SurfaceSplashPTFX.Play();

                                SoundPlayer.PlaySound(BurstFromGroundSound, CurrentEvent.LeapFrom.transform.position);
                                RunnerStage.ShakeCamera(0.12f, 0.3f, CurrentEvent.LeapFrom.transform.position, null);

                                // Appear plays the vocal without a position and Leap plays it at
                                // the head; other sound types stay silent.
                                switch (leapEvent.SoundType)
                                {
                                    case LeapingWormSoundType.Appear:
                                        SoundPlayer.PlaySound(VocalSoundArray[0]);
                                        break;

                                    case LeapingWormSoundType.Leap:
                                        SoundPlayer.PlaySound(VocalSoundArray[1], HeadSegment.transform.position);
                                        break;
                                }

                                sandSplashState++;
                            }

                            break;

                        case 1:
                            if (DistanceAlongPath >= finState1UpdateDistance)
                            {
                                SurfaceSplashPTFX.Stop();

                                sandSplashState++;
                            }

                            break;

                        case 2:
                            if (DistanceAlongPath >= enteredGroundUpdateDistance)
                            {
                                // Colliders go off and burning is cooled off as the head goes
                                // under.
                                HeadSegment.EnableAllColliders(false);
                                HeadSegment.BurnHandler.CoolOff();

                                SurfaceSplashPTFX.transform.position = leapEvent.LeapTo.transform.position;
                                SurfaceSplashPTFX.Play();

                                SoundPlayer.PlaySound(EnterGroundSound, CurrentEvent.LeapTo.transform.position);
                                RunnerStage.ShakeCamera(0.12f, 0.3f, CurrentEvent.LeapTo.transform.position, null);

                                sandSplashState++;
                            }

                            break;

                        case 3:
                            if (DistanceAlongPath >= finState2UpdateDistance)
                            {
                                SurfaceSplashPTFX.Stop();

                                sandSplashState++;
                            }

                            break;
                    }
                }
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    private IEnumerator RoutineMoveToNextLeap(Vector3 startPoint, Vector3 endPoint)
    {
        float distance = Vector3.Distance(startPoint, endPoint);

        float timer = 0f;

        float speed = 0f;

        switch (CurrentEvent.UndergroundSpeed)
        {
            case LeapingWormUndergroundSpeedType.Normal:
                speed = 7f;
                break;

            case LeapingWormUndergroundSpeedType.Slow:
                speed = 3f;
                break;

            case LeapingWormUndergroundSpeedType.Fast:
                speed = 26f;
                break;
        }

        // Travel time in seconds from the straight-line distance; e.g. 21 units at Normal speed 7
        // takes 3 s, and at Fast speed 26 about 0.81 s.
        float duration = distance / speed;

        Vector3 undergroundPos = startPoint;

        UndergroundMovementPTFX.Play();

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                // With zero distance the duration is 0, the step becomes infinite and the timer
                // reaches 1 on the first update.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

                float easedTimer = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                undergroundPos = Vector3.Lerp(startPoint, endPoint, easedTimer);

                UndergroundMovementPTFX.transform.position = undergroundPos - (Vector3.up * UndergroundMovementPTFXDepth);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }

        // Before a Wait the underground trail keeps playing; RoutineWait stops it when the wait
        // ends.
        if (NextEvent.Instruction != LeapingWormEventInstruction.Wait)
        {
            UndergroundMovementPTFX.Stop();
        }

        RunNextEvent();
    }

    private IEnumerator RoutineWait()
    {
        // The next leap start projected on the main route's right axis is compared with the
        // stage's axis x; e.g. 50 against 38 gives 12, which keeps waiting with a trigger distance
        // of 10 until x reaches 40.
        float leapFromX = Vector3.Dot(MainRouteRight, NextEvent.LeapFrom.transform.position);
        // Starting at infinity makes the loop run at least one frame before the stage position is
        // read.
        float distanceToLeap = Mathf.Infinity;

        while (distanceToLeap > CurrentEvent.TriggerDistance)
        {
            if (Stage.CanUpdate)
            {
                distanceToLeap = (leapFromX - RunnerStage.AxisPosition.x);
            }
            yield return null;
        }

        UndergroundMovementPTFX.Stop();

        RunNextEvent();
    }

    // :: Events

    private void ReachedEndOfPath()
    {
        // The last event has no next leap to move toward, so the worm is removed after a delay
        // instead of going underground.
        if (IsFinalEvent)
        {
            StartCoroutine(RoutineRemoveDelay());
            return;
        }

        SetActivityType(LeapingWormActivityType.MovingToNextLeap);
    }

    private IEnumerator RoutineRemoveDelay()
    {
        yield return new WaitForSeconds(3f);

        if (IsAlive)
        {
            RemoveInstantly();
        }
    }

    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();

        // Both effect objects were instantiated without a parent in SetupLeaping, so they would
        // outlive the worm unless destroyed here.
        ReleasePTFX(SurfaceSplashPTFX, 3f);
        Destroy(SurfaceSplashPTFX.gameObject);
        Destroy(UndergroundMovementPTFX.gameObject);
    }

    // :: Death

    protected override void WormKilled()
    {
        base.WormKilled();

        SurfaceSplashPTFX.Stop();
    }
}
