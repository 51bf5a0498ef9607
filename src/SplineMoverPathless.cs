/*
 * Moves by distance along a node list supplied directly instead of through a SplinePath. SetNodes
 * stores the list, resets the current node and takes PathLength from the last node's cumulative
 * distance. UpdateMovement interpolates like the base class but never loops or chains, clamps at
 * the end, and fires neither the end callback nor event triggers.
 */
using UnityEngine;
using System.Collections.Generic;


public class SplineMoverPathless : SplineMover
{
    public override List<SplineNode> SplineNodes { get; set; }

    /// <summary>
    /// Stored values replace the base properties that read from Path.
    /// </summary>
    public override float PathLength { get; set; }

    public void SetNodes(List<SplineNode> splineNodeList)
    {
        SplineNodes = splineNodeList;
        NodeCurrent = splineNodeList[0];
        // The last node's cumulative distance is the length: a final node at 12.5 gives PathLength
        // 12.5.
        PathLength = SplineNodes[SplineNodes.Count - 1].CumulativeDistance;
    }

    public override float UpdateMovement(float distanceAlongPath, bool forwards = true)
    {
        if (forwards)
        {
            NodeCurrent = Calculations.GetCurrentNodeForwards(distanceAlongPath, SplineNodes, NodeCurrent.Id, false);
        }
        else
        {
            NodeCurrent = Calculations.GetCurrentNodeBackwards(distanceAlongPath, SplineNodes, NodeCurrent.Id);
        }


        // A negative distance matches neither branch, so MoverData keeps its previous value and
        // the distance is returned unchanged.
        if (NodeCurrent.Id < SplineNodes.Count - 1 && distanceAlongPath >= 0)
        {
            float nodeDist = 0;
            // This overload takes no path, so there is no loop or next-path lookup.
            SplineNode nodeNext = Calculations.GetNextNode(NodeCurrent.Id, SplineNodes, out nodeDist);

            float nodeProgress = (distanceAlongPath - NodeCurrent.CumulativeDistance) / nodeDist;
            Quaternion rot = Quaternion.identity;
            Vector3 pos = Vector3.Lerp(NodeCurrent.Position, nodeNext.Position, nodeProgress);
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
        else if(distanceAlongPath >= PathLength)
        {
            // Clamps to the last node without any callback.
            distanceAlongPath = PathLength;
            MoverData = new SplineMoverData(EndNode.Position, EndNode.Rotation, EndNode.SpeedMultiplier, EndNode.SpacingMultiplier);
        }



        return distanceAlongPath;
    }
}
