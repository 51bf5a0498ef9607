/*
 * Moves along the nodes of a SplinePath by distance. UpdateMovement finds the current node,
 * searching from the cached NodeCurrent, then interpolates position and, when enabled, rotation
 * and speed and spacing multipliers into MoverData. Outside the range it can interpolate, it wraps
 * looping paths, moves onto NextPath or PreviousPath through SetPath, or clamps to an end node.
 * After moving, it fires at most one pending event trigger from the path's list. SetPath must be
 * called before UpdateMovement.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public struct SplineMoverData
{
    public Vector3 Position;
    public Quaternion Rotation;
    public float SpeedMultiplier;
    public float SpacingMultiplier;
    public Vector3 SidewaysDir;

    public SplineMoverData(Vector3 position, Quaternion rotation, float speedMultiplier, float spacingMultiplier)
    {
        Position = position;
        Rotation = rotation;
        SpeedMultiplier = speedMultiplier;
        SpacingMultiplier = spacingMultiplier;

        // When rotation is identity, as it is with RotatesToFaceDir off, this is world up.
        SidewaysDir = rotation * Vector3.up;
    }
}

public class SplineMover : MonoBehaviour
{
    [SerializeField]
    public bool RotatesToFaceDir;
    [SerializeField]
    protected bool UsesSpeedAndSpacing;
    public Function EndOfPathFunction;



    protected SplinePath Path { get; set; }

    /// <summary>
    /// Virtual with an empty setter so a subclass can replace it with a stored node list.
    /// </summary>
    public virtual List<SplineNode> SplineNodes { get { return Path.Nodes; } set { } }

    protected SplineNode FirstNode { get { return SplineNodes[0]; } }
    protected SplineNode EndNode { get { return SplineNodes[SplineNodes.Count - 1]; } }

    public virtual float PathLength { get { return Path.PathLength; } set { } }

    public SplineMoverData MoverData { get; set; }

    private RunnerStage RunnerStage { get; set; }

    protected SplineNode NodeCurrent { get; set; }

    private int AttemptCount { get; set; }

    public void SetPath(SplinePath path, RunnerStage runnerStage = null)
    {
        Path = path;

        // Restarts node searches from the first node of the new path.
        NodeCurrent = path.Nodes[0];

        // A chained SetPath call without a stage keeps the stage already stored.
        if (runnerStage != null)
        {
            RunnerStage = runnerStage;
        }
    }

    public SplinePath GetPath { get { return Path; } }


    public virtual float UpdateMovement(float distanceAlongPath, bool forwards = true)
    {
        if (forwards)
        {
            // The forward search starts at the cached node's Id and honours the path's Loop flag;
            // the backward search has no loop flag.
            NodeCurrent = Calculations.GetCurrentNodeForwards(distanceAlongPath, SplineNodes, NodeCurrent.Id, Path.Loop);
        }
        else
        {
            NodeCurrent = Calculations.GetCurrentNodeBackwards(distanceAlongPath, SplineNodes, NodeCurrent.Id);
        }


        // Interpolation needs a following node and a non-negative distance; everything else goes
        // to the wrap, chain and clamp handling.
        if (NodeCurrent.Id < SplineNodes.Count - 1 && distanceAlongPath >= 0)
        {
            float nodeDist = 0;
            SplineNode nodeNext = Calculations.GetNextNode(NodeCurrent.Id, SplineNodes, Path, out nodeDist);

            // GetNextNode supplies the segment length: current node at 10, segment 5, distance 12
            // gives progress 0.4.
            float nodeProgress = (distanceAlongPath - NodeCurrent.CumulativeDistance) / nodeDist;
            Quaternion rot = Quaternion.identity;
            Vector3 pos = Vector3.Lerp(NodeCurrent.Position, nodeNext.Position, nodeProgress);
            // Multipliers stay at 1 unless UsesSpeedAndSpacing is set.
            float speedMult = 1;    
            float spacingMult = 1;

            if (RotatesToFaceDir) { rot = Quaternion.Lerp(NodeCurrent.Rotation, nodeNext.Rotation, nodeProgress); }

            if (UsesSpeedAndSpacing)
            {
                speedMult = Mathf.Lerp(NodeCurrent.SpeedMultiplier, nodeNext.SpeedMultiplier, nodeProgress);
                spacingMult = Mathf.Lerp(NodeCurrent.SpacingMultiplier, nodeNext.SpacingMultiplier, nodeProgress);
            }    

            MoverData = new SplineMoverData(pos, rot, speedMult, spacingMult);
        }
        else
        {
            if (Path != null)
            {
                if (Path.Loop)
                {
                    // Wraps forward: PathLength 20 and distance 23 restart from the first node at
                    // 3.
                    if (distanceAlongPath >= PathLength)
                    {
                        NodeCurrent = FirstNode;
                        distanceAlongPath -= PathLength;
                    }
                    else if (distanceAlongPath < 0)
                    {
                        // Moving backwards past the start restarts the search from the end node.
                        NodeCurrent = forwards ? FirstNode : EndNode;
                        distanceAlongPath += PathLength;
                    }

                    // AttemptCount tracks the depth of this recursion, so this check stops it.
                    if (AttemptCount < 10)
                    {
                        AttemptCount++;
                        UpdateMovement(distanceAlongPath, forwards);
                        // Decrements after the recursive call so the count reflects only the
                        // current depth.
                        AttemptCount--;
                    }
                    else
                    {
                        // Gives up with 0 when ten nested wraps still leave the distance out of
                        // range, such as when PathLength is 0.
                        return 0;
                    }
                }
                else if (distanceAlongPath >= PathLength)
                {
                    if (Path.NextPath != null)
                    {
                        // The overflow carries into the next path, and SetPath resets the current
                        // node to its start.
                        distanceAlongPath -= PathLength;
                        SetPath(Path.NextPath);

                        UpdateMovement(distanceAlongPath, forwards);
                    }
                    else
                    {
                        // Clamps to the last node and calls the end callback on every such update.
                        distanceAlongPath = PathLength;
                        MoverData = new SplineMoverData(EndNode.Position, EndNode.Rotation, EndNode.SpeedMultiplier, EndNode.SpacingMultiplier);

                        ReachedEndOfPath();
                    }
                }
                else
                {
                    if (Path.PreviousPath != null)
                    {
                        // A negative distance counts back from the previous path's end: a length
                        // of 30 and a distance of -2 give 28.
                        distanceAlongPath = Path.PreviousPath.PathLength + distanceAlongPath;
                        SetPath(Path.PreviousPath);

                        UpdateMovement(distanceAlongPath, forwards);
                    }
                    else
                    {
                        // Clamps to the first node; ReachedStartOfPath does nothing at present.
                        distanceAlongPath = 0;
                        MoverData = new SplineMoverData(FirstNode.Position, FirstNode.Rotation, FirstNode.SpeedMultiplier, FirstNode.SpacingMultiplier);

                        ReachedStartOfPath();
                    }
                }
            }
            else
            {
                if (distanceAlongPath >= PathLength)
                {
                    distanceAlongPath = PathLength;
                    MoverData = new SplineMoverData(EndNode.Position, EndNode.Rotation, EndNode.SpeedMultiplier, EndNode.SpacingMultiplier);

                    ReachedEndOfPath();
                }
                else
                {
                    distanceAlongPath = 0;
                    MoverData = new SplineMoverData(FirstNode.Position, FirstNode.Rotation, FirstNode.SpeedMultiplier, FirstNode.SpacingMultiplier);

                    ReachedStartOfPath();
                }
            }
        }

        // Only the first entry is checked, so triggers fire in list order and at most one per
        // call; removing it from the path's own list means each trigger fires once for that path.
        if (Path.EventTriggerList != null && Path.EventTriggerList.Count > 0)
        {
            if(distanceAlongPath >= Path.EventTriggerList[0].TriggerDistance)
            {
                Path.EventTriggerList[0].EventTrigger.Trigger(RunnerStage);
                Path.EventTriggerList.RemoveAt(0);
            }
        }


        return distanceAlongPath;
    }

    private void ReachedEndOfPath()
    {
        if (EndOfPathFunction != null)
        {
            EndOfPathFunction();
        }
    }

    /// <summary>
    /// Empty, so clamping at the start has no side effect.
    /// </summary>
    private void ReachedStartOfPath()
    {

    }
}
