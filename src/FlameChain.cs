/*
 * Builds a homing chain of flame segments. A lead point steers toward the player, its path is
 * recorded as a trail, and each segment is placed along that trail at its own fixed distance
 * behind the lead. Initiate creates the segments and must run before Go. Go starts one fixed-step
 * coroutine, which ends when Kill clears IsActive or the lead strays 20 units from its start;
 * every segment is then finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlameChain : MonoBehaviour
{
    /// <summary>
    /// Segment i sits i times ChainSpacing behind the lead, e.g. 0 to 9 units for 10 segments with
    /// spacing 1.
    /// </summary>
    [SerializeField] private int ChainTotal = 10;
    [SerializeField] private float ChainSpacing = 1f;
    [SerializeField] private float SpeedStart = 1f;
    [SerializeField] private float SpeedEnd = 5f;
    [SerializeField] private float TurnSpeedStart = 50;
    [SerializeField] private float TurnSpeedEnd = 200;
    [SerializeField] private float SpeedUpDuration = 1.5f;
    [SerializeField] private GameObject FlameSegmentObj = null;

    private RunnerStage RunnerStage { get; set; }
    private FlameSegment[] FlameSegmentArray { get; set; }
    private bool IsActive { get; set; }
    private Vector3 ForwardDir { get; set; }

    public void Initiate(RunnerStage runnerStage, Vector3 forwardDir)
    {
        RunnerStage = runnerStage;
        ForwardDir = forwardDir;

        FlameSegmentArray = new FlameSegment[ChainTotal];
        for (int i = 0; i < ChainTotal; i++)
        {
            var flameSegment = Instantiate(FlameSegmentObj).GetComponent<FlameSegment>();
            flameSegment.Initiate(i * ChainSpacing);
            FlameSegmentArray[i] = flameSegment;
        }
    }

    /// <summary>
    /// Ignored while a chain is running. The coroutine sets IsActive before its first yield.
    /// </summary>
    public void Go(Vector3 firePos, Vector3 fireDir, Vector3 finalDir)
    {
        if (IsActive == false)
        {
            StartCoroutine(RoutineUpdateFixed(firePos, fireDir, finalDir));
        }
    }

    /// <summary>
    /// Only clears the flag. The loop exits at its next resume, and the segments are finished
    /// there.
    /// </summary>
    public void Kill()
    {
        if (IsActive)
        {
            IsActive = false;
        }
    }

    private IEnumerator RoutineUpdateFixed(Vector3 firePos, Vector3 fireDir, Vector3 finalDir)
    {
        IsActive = true;

        var rot = Quaternion.LookRotation(fireDir);
        float speed = SpeedStart;
        float turnSpeed = TurnSpeedStart;
        float timer = 0;
        float minNodeDistance = 0.1f;
        var dir = fireDir;

        const float MaxDisanceFromStartPoint = 20f;
        var leadPos = firePos;
        var nodeList = new System.Collections.Generic.List<SplineNode>();
        var posRecordList = new System.Collections.Generic.List<Vector3>();
        posRecordList.Add(leadPos);

        foreach (var item in FlameSegmentArray)
        {
            item.Go(leadPos);
        }

        var startPoint = leadPos;

        // Homes on the player for 6 seconds, then turns toward finalDir.
        bool isFollowingTarget = true;
        float giveUpTimer = 0;
        const float giveUpDuration = 6f;
        var finalDirRot = Quaternion.LookRotation(finalDir, ForwardDir);

        while (IsActive)
        {
            if (Stage.CanUpdate)
            {
                if (isFollowingTarget)
                {
                    dir = Calculations.GetDirBetween2Vectors(leadPos, RunnerStage.Player.CentralPoint);
                    // turnSpeed is in degrees per second, so the heading lags behind sharp changes
                    // in the player's position.
                    rot = Quaternion.RotateTowards(rot, Quaternion.LookRotation(dir, ForwardDir), turnSpeed * Time.deltaTime);

                    giveUpTimer += Time.deltaTime;
                    if (giveUpTimer >= giveUpDuration)
                    {
                        isFollowingTarget = false;
                    }
                }
                else
                {
                    rot = Quaternion.RotateTowards(rot, finalDirRot, turnSpeed * Time.deltaTime);
                }

                // Camera velocity is added so the chain moves relative to the scrolling screen.
                var vel = rot * Vector3.forward * speed + RunnerStage.CameraVelocity;
                leadPos += vel * Time.deltaTime;

                if (Vector3.Distance(leadPos, startPoint) > MaxDisanceFromStartPoint)
                {
                    IsActive = false;
                }

                // Newest points go first, at index 0. A point is recorded only after the lead has
                // moved more than 0.1 units, which avoids duplicate points.
                if (Vector3.Distance(leadPos, posRecordList[0]) > minNodeDistance)
                {
                    posRecordList.Insert(0, leadPos);
                }

                //Calc nodes
                nodeList.Clear();
                // Each node holds its step from the previous point and the running total from the
                // lead. For example, points 0.2 apart give node 3 a total of 0.6. All nodes share
                // the current rotation.
                float distance = 0;
                float totalDistance = 0;
                for (int x = 0; x < posRecordList.Count; x++)
                {
                    if (x > 0)
                    {
                        distance = Vector3.Distance(posRecordList[x], posRecordList[x - 1]);
                        totalDistance += distance;
                    }

                    nodeList.Add(new SplineNode(x, posRecordList[x], rot, 0, distance, totalDistance, 1, 1));
                }


                //Update child segments
                foreach (var item in FlameSegmentArray)
                {
                    item.UpdatePos(nodeList);
                }

                //Speed up over time
                if (timer < 1 & isFollowingTarget)
                {
                    timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / SpeedUpDuration);
                    speed = Mathf.Lerp(SpeedStart, SpeedEnd, timer);
                    turnSpeed = Mathf.Lerp(TurnSpeedStart, TurnSpeedEnd, timer);
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        foreach (var item in FlameSegmentArray)
        {
            item.Finish();
        }
    }
}
