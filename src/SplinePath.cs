/*
 * Builds a list of SplineNodes from a set of point transforms, in edit mode as well as in play.
 * CalculatePath collects control points through GetNodePath, gives subclasses a hook in
 * RunPathAction, samples a Catmull-Rom curve, and builds segment and running distances. It then
 * gives each sample a facing rotation, either full 3D or flattened to the horizontal plane. Roll,
 * speed and spacing from GetPathExtraData are combined into Nodes. PreviousPath and NextPath chain
 * paths for movers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[SerializeField]
public struct SplinePathEventTriggerData
{
    public EventTrigger EventTrigger;
    public float TriggerDistance;

    public SplinePathEventTriggerData(EventTrigger eventTrigger, float triggerDistance)
    {
        EventTrigger = eventTrigger;
        TriggerDistance = triggerDistance;
    }
}

[ExecuteInEditMode]
public class SplinePath : MonoBehaviour
{
    public SplinePathColourType PathColour;
    public bool IsVisible = true;
    public int BetweenNodeCount = 3;
    public List<Transform> Points = new List<Transform>();
    public bool Loop;
    public SplinePath PreviousPath;
    public SplinePath NextPath;
    public bool UsesFlattenedRotation;
    public float Width;
    public List<SplineNode> Nodes;
    public float PathLength;
    public List<SplinePathEventTriggerData> EventTriggerList;


    public Transform FirstPoint
    {
        get { return Points[0]; }
    }
    public Transform EndPoint
    {
        get { return Points[Points.Count - 1]; }
    }


    public void CalculatePath()
    {
        // Reset so repeated calculations do not add onto the old length.
        PathLength = 0;

        Transform[] path = GetNodePath();

        RunPathAction(path);

        IEnumerable<Vector3> catmullRomPath = Interpolate.NewCatmullRom(path, BetweenNodeCount, Loop);

        List<Vector3> splinePoints = new List<Vector3>();
        List<float> distanceToNodeList = new List<float>();
        List<float> cumulativeDistanceList = new List<float>();

        // Distances are measured from the first control point, so the first sample's distance is
        // its offset from that point.
        Vector3 firstPoint = path[0].transform.position;
        Vector3 previousPoint = firstPoint;

        bool loopFinished = false;
        int currentCount = 0;
        int nodeCount = BetweenNodeCount + 1;
        int nodeId = 0;
        int id = 0;
        foreach (Vector3 point in catmullRomPath)
        {
            splinePoints.Add(point);
            float distanceBetweenNodes = Vector3.Distance(previousPoint, point);
            distanceToNodeList.Add(distanceBetweenNodes);
            PathLength += distanceBetweenNodes;
            cumulativeDistanceList.Add(PathLength);
            previousPoint = point;

            currentCount++;
            id++;

            if (currentCount == nodeCount)
            {
                currentCount = 0;
                nodeId++;
            }

            // Vector3 == is Unity's approximate comparison; the first sample matching the start
            // sets the flag, and the next match ends sampling after that point has been added.
            if (previousPoint == firstPoint)
            {
                if (loopFinished)
                {
                    break;
                }

                loopFinished = true;
            }
        }



        Quaternion rot = Quaternion.identity;
        List<Quaternion> rotationList = new List<Quaternion>();

        if (!UsesFlattenedRotation)
        {
            for (int i = 0; i < splinePoints.Count; i++)
            {
                // Each sample faces the next one. The last faces the first sample's rotation on a
                // loop, or NextPath's second point when chained; otherwise it keeps the previous
                // sample's rotation.
                if (i < splinePoints.Count - 1) { rot = GetRotation(splinePoints[i], splinePoints[i + 1]); }
                else if (Loop) { rot = rotationList[0]; }
                else if (NextPath != null) { rot = GetRotation(splinePoints[i], NextPath.Points[1].transform.position); }
                rotationList.Add(rot);
            }
        }
        else
        {
            for (int i = 0; i < splinePoints.Count; i++)
            {
                Vector3 pos = new Vector3(splinePoints[i].x, 0, splinePoints[i].z);
                if (i < splinePoints.Count - 1)
                {
                    Vector3 posNext = new Vector3(splinePoints[i + 1].x, 0, splinePoints[i + 1].z);

                    // Samples less than 0.1 apart horizontally, as on a near-vertical stretch,
                    // keep the previous rotation.
                    if (Vector3.Distance(pos, posNext) > 0.1f)
                    {
                        rot = GetFlattenedRotation(pos, posNext);
                    }
                }
                else if (Loop) { rot = rotationList[0]; }
                else if (NextPath != null) { rot = GetFlattenedRotation(pos, new Vector3(NextPath.Points[1].transform.position.x, 0, NextPath.Points[1].transform.position.z)); }
                rotationList.Add(rot);
            }

        }

        SplinePathExtraData extraPathData = GetPathExtraData(splinePoints, cumulativeDistanceList);

        Nodes = new List<SplineNode>();
        for (int i = 0; i < splinePoints.Count; i++)
        {
            // Roll is applied about the node's own forward axis after the facing rotation.
            SplineNode node = new SplineNode(i, splinePoints[i], rotationList[i] * Quaternion.AngleAxis(extraPathData.RollList[i], Vector3.forward), Width, distanceToNodeList[i], cumulativeDistanceList[i],
                                                                extraPathData.SpeedMultiplierList[i], extraPathData.SpacingMultiplierList[i]);
            Nodes.Add(node);
        }
    }

    protected virtual Quaternion GetRotation(Vector3 point1, Vector3 point2)
    {
        Vector3 heading = Calculations.GetDirBetween2Vectors(point1, point2);
        // The up hint is world forward turned 90 degrees about the heading.
        Vector3 upwards = Quaternion.AngleAxis(90.0f, heading) * Vector3.forward;
        return Quaternion.LookRotation(heading, upwards);
    }

    private Quaternion GetFlattenedRotation(Vector3 point1, Vector3 point2)
    {
        return Quaternion.LookRotation(Calculations.GetDirBetween2Vectors(point1, point2), Vector3.up);
    }

    protected virtual SplinePathExtraData GetPathExtraData(List<Vector3> points, List<float> cumulativeDistanceList)
    {
        List<float> zeroList = new List<float>();
        for (int i = 0; i < points.Count; i++)
        {
            zeroList.Add(0);
        }
        // One zero-filled list is shared as roll, speed and spacing, so the default multipliers
        // are 0.
        return new SplinePathExtraData(zeroList, zeroList, zeroList);
    }

    protected virtual void RunPathAction(Transform[] path)
    {

    }

    public virtual void UpdatePoints()
    {
        // Rebuilds from direct children in hierarchy order and renames each with its index.
        Points = new List<Transform>();

        int index = 0;
        foreach (Transform t in transform)
        {
            t.name = "SplinePoint(" + (index++) + ")";
            Points.Add(t);
        }
    }

    public Transform[] GetNodePath()
    {
        // Rebuilds from children only when Points is null or empty.
        if (Points == null || Points.Count == 0)
        {
            UpdatePoints();
        }

        Transform[] nodePath = new Transform[Points.Count];
        for (int i = 0; i < nodePath.Length; i++)
        {
            nodePath[i] = Points[i];
        }

        return nodePath;
    }

}
