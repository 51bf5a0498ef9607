/*
 * Edit-mode route builder with a Length setting, whose BuildNode places route nodes as children.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class RouteLeapSplineBuilder : RouteSplineBuilder
{
    public float Length = 0;

    public override void Build()
    {
        
    }

    protected override void BuildNode(Vector3 pos, List<Transform> childList, ref int nodeCount)
    {
        // Reuses the child at index nodeCount when one exists, otherwise creates a new one;
        // nodeCount advances through ref for the caller's next call.
        GameObject node = null;

        //Create a new node
        if (childList.Count <= nodeCount)
        {
            node = new GameObject("Node");            
        }
        else //Reuse of the existing nodes
        {
            node = childList[nodeCount].gameObject;
        }

        // pos is added without this transform's rotation or scale.
        node.transform.transform.position = transform.position + pos;
        node.transform.SetParent(transform);

        nodeCount++;
    }
}
