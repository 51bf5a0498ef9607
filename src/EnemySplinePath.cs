/*
 * Turns the event nodes placed on an enemy's spline into per-point data. RunPathAction collects
 * the SplinePathEventNode components from the control transforms in path order and stamps each
 * with its index in the densified point list. GetPathExtraData then walks every point, blending
 * speed, spacing and roll between consecutive event nodes and recording node triggers by distance.
 * GetRotation chooses the orientation according to RotationStyle.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemySplinePath : SplinePath
{
    /// <summary>
    /// Built by RunPathAction in path order; GetPathExtraData relies on the ascending Node values
    /// that this order gives.
    /// </summary>
    public List<SplinePathEventNode> EventNodeList;
    public int SplineNodeStart;
    public float StartDistanceOffset;
    public RotationStyleType RotationStyle;
    /// <summary>
    /// Read only by the Spider style, so it must be set when that style is chosen.
    /// </summary>
    public Transform RotationReferenceTrans;

    protected override void RunPathAction(Transform[] path)
    {
        EventNodeList = new List<SplinePathEventNode>();

        int nodeCounter = 0;
        foreach(Transform trans in path)
        {
            // Index of this transform once BetweenNodeCount points are inserted between each pair:
            // with BetweenNodeCount 3, counter 2 gives point 8.
            int nodeValue = nodeCounter * (BetweenNodeCount + 1);

            SplinePathEventNode eventNode = path[nodeCounter].GetComponent<SplinePathEventNode>();            

            if (eventNode)
            {
                eventNode.Node = nodeValue;

                SplinePathEventNode prevEventNode = null;

                if(EventNodeList.Count > 0)
                {
                    prevEventNode = EventNodeList[EventNodeList.Count - 1];
                }

                // A node that doesn't flag a change inherits the previous node's multiplier, so a
                // value carries forward until some node sets ChangeSpeed or ChangeSpacing.
                if (prevEventNode != null)
                {
                    if(!eventNode.ChangeSpeed)
                    {
                        eventNode.SpeedMultiplier = prevEventNode.SpeedMultiplier;
                    }

                    if(!eventNode.ChangeSpacing)
                    {
                        eventNode.SpacingMultiplier = prevEventNode.SpacingMultiplier;
                    }
                }

                EventNodeList.Add(eventNode);
            }

            nodeCounter++;
        }
    }

    protected override SplinePathExtraData GetPathExtraData(List<Vector3> points, List<float> cumulativeDistanceList)
    {
        List<float> speedMultiList = new List<float>();
        List<float> spacingMultiList = new List<float>();
        List<float> rollList = new List<float>();

        EventTriggerList = new List<SplinePathEventTriggerData>();

        int eventNodeCount = 0;

        SplinePathEventNode startENode = null;
        SplinePathEventNode endENode = null;
        float increment = 0;
        int count = 0;

        // With no event nodes, all three lists come back empty.
        if(EventNodeList != null && EventNodeList.Count > 0)
        {
            for (int i = 0; i < points.Count; i++)
            {
                bool eNodeFlag = false;

                //LOCATED AT AN EVENT NODE

                if (endENode == null || i == endENode.Node)
                {
                    eNodeFlag = true;

                    startENode = EventNodeList[eventNodeCount];

                    count = 0;

                    eventNodeCount++;

                    //If not at the end of start and end EventNodes
                    if (eventNodeCount < EventNodeList.Count)
                    {
                        endENode = EventNodeList[eventNodeCount];

                        int diffInt = endENode.Node - startENode.Node;
                        // Per-point step across the segment: nodes at 0 and 4 give 0.25, so point
                        // 2 gets percent 0.5.
                        increment = 1.0f / (float)diffInt;
                    }
                    else //Reached the end of the list
                    {
                        // Start and end are now the same node, so later points keep its values,
                        // and i never matches its Node again.
                        endENode = startENode;

                        increment = 1.0f;
                    }
                }

                float speed = 0.0f;
                float spacing = 0.0f;
                float roll = 0.0f;

                if (eNodeFlag)
                {
                    speed = startENode.SpeedMultiplier;
                    spacing = startENode.SpacingMultiplier;
                    roll = startENode.Roll;

                    if(startENode.EventTrigger != null)
                    {
                        // The trigger is recorded with the spline distance at this point.
                        EventTriggerList.Add(new SplinePathEventTriggerData(startENode.EventTrigger, cumulativeDistanceList[i]));
                    }
                }
                else
                {
                    // count is reset at each event node, so the first point after it gets one
                    // increment.
                    float percent = (count * increment);

                    speed = Mathf.Lerp(startENode.SpeedMultiplier, endENode.SpeedMultiplier, percent);
                    spacing = Mathf.Lerp(startENode.SpacingMultiplier, endENode.SpacingMultiplier, percent);
                    roll = Mathf.Lerp(startENode.Roll, endENode.Roll, percent);
                }

                speedMultiList.Add(speed);
                spacingMultiList.Add(spacing);
                rollList.Add(roll);

                count++;
            }
        }

        return new SplinePathExtraData(speedMultiList, spacingMultiList, rollList);
    }

    public override void UpdatePoints()
    {
        base.UpdatePoints();

        if(Points != null && Points.Count > 0)
        {
            // Ensures the first point carries an event node.
            if(Points[0].transform.GetComponent<SplinePathEventNode>() == null)
            {
                Points[0].gameObject.AddComponent<SplinePathEventNode>();
            }
        }
    }

    protected override Quaternion GetRotation(Vector3 point1, Vector3 point2)
    {
        Quaternion rotation; 
        {
            switch (RotationStyle)
            {
                case RotationStyleType.Default:
                    rotation = base.GetRotation(point1, point2);
                    break;
                case RotationStyleType.Spider:
                    Vector3 dir = Calculations.GetDirBetween2Vectors(point1, point2);

                    //Projecting dir onto spider's fwd
                    Vector3 spiderFwd = RotationReferenceTrans.transform.forward;
                    float value = Vector3.Dot(spiderFwd, dir);
                    // Removes the component along the reference forward, leaving dir in the plane
                    // perpendicular to it.
                    Vector3 rotationFwd = (dir - spiderFwd * value).normalized;

                    Vector3 rotationRightVector = spiderFwd;
                    // Applied right to left: the reference rotation, then -90° about x, then 90°
                    // about z, then a turn about the reference forward by the signed angle from
                    // world up.
                    rotation = Quaternion.AngleAxis(Vector3.SignedAngle(Vector3.up, rotationFwd, rotationRightVector), rotationRightVector) * Quaternion.AngleAxis(90, Vector3.forward) * Quaternion.AngleAxis(-90, Vector3.right) * RotationReferenceTrans.transform.rotation; //Fixing upside down rotation
                    break;
                case RotationStyleType.Worm:
                    Vector3 wormDir = Calculations.GetDirBetween2Vectors(point1, point2);

                    //Getting the up vector from fwd
                    Vector3 wormUpVector = Quaternion.AngleAxis(-90, transform.right) * wormDir;

                    rotation = Quaternion.LookRotation(wormDir, wormUpVector);
                    break;
                default:
                    rotation = Quaternion.identity;
                    break;
            }

            return rotation;
        }
    }
}
