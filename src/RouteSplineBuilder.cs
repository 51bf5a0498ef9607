/*
 * Places a route's child points in the editor. Build is an empty hook, BuildNode positions one
 * point per call with a shared counter, and RunCentraliseAtEnd can shift all points afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class RouteSplineBuilder : MonoBehaviour
{
    public int NumberOfPoints = 13;
    [Range(0,4)]
    public int LeadInNodeTotal = 1;
    public float LeadIn = 5;
    [Range(0,4)]
    public int LeadOutNodeTotal = 1;
    public float LeadOut = 5;
    public float Height = 0f;

    public EaseType HeightEase;

    public bool CentraliseAtEnd;

    public bool ReverseDir;

    public Vector3 OffsetPerPoint;
    public Vector3 OverallOffset;

    public virtual void Build() { }

    /// <summary>
    /// Takes the last transform GetComponentsInChildren returns (the root comes first) plus
    /// extraOffset, and subtracts it from every other transform; a last child at (0,0,12) ends at
    /// the origin.
    /// </summary>
    public void RunCentraliseAtEnd(Vector3 extraOffset)
    {
        if (CentraliseAtEnd)
        {
            Transform[] points = gameObject.GetComponentsInChildren<Transform>();
            Vector3 localOffset = points[points.Length - 1].localPosition + extraOffset;
            foreach (Transform child in points)
            {
                // Don't move the parent itself.
                if (child != transform)
                {
                    child.transform.localPosition -= localOffset;
                }
            }
        }
    }

    /// <summary>
    /// Reuses the child at index nodeCount or creates one. With nodeCount 3 and OffsetPerPoint
    /// (0,1,0), the point rises by 3.
    /// </summary>
    protected virtual void BuildNode(Vector3 pos, List<Transform> childList, ref int nodeCount)
    {
        GameObject newPoint = null;

        if (childList.Count <= nodeCount)
        {
            newPoint = new GameObject("Node");
        }
        else
        {
            newPoint = childList[nodeCount].gameObject;
        }

        newPoint.transform.SetParent(transform);
        newPoint.transform.localPosition = pos + (OffsetPerPoint * nodeCount) + OverallOffset;

        // Increment node count
        nodeCount++;
    }
}
