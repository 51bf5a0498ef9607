/*
 * Edit-mode component holding pipe settings such as collider mode, spline, segment object, depth
 * limit, spacing, mover and parent. ClearAll deletes every child under ParentTrans.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class PipeBuilder : MonoBehaviour
{
    private enum PipeBuilderCollider
    {
        AllCollisions,
        CollisionsWithinZRange,
        NonCollisions
    }

    [SerializeField]
    private PipeBuilderCollider ColliderType;

    [SerializeField]
    private SplinePath SplinePath;

    [SerializeField]
    private GameObject PipeSegmentObj;

    [SerializeField]
    private float ColliderDepthZLimit = 5.0f;

    [SerializeField]
    private float PipeSpacing = 10.0f;

    [SerializeField]
    private SplineMover SplineMover;

    [SerializeField]
    private Transform ParentTrans;

    public void Build()
    {

    }

    public void ClearAll()
    {
        ClearAllSegments();
    }

    private void ClearAllSegments()
    {
        // Children are gathered first and destroyed afterwards, so the transform's child set isn't
        // changed while it is being enumerated.
        List<Transform> transList = new List<Transform>();

        foreach (Transform trans in ParentTrans)
        {
            if(trans != ParentTrans)
            {
                transList.Add(trans);
            }
        }

        for(int i = 0; i < transList.Count; ++i)
        {
            // DestroyImmediate is used because Destroy cannot be used in edit mode.
            DestroyImmediate(transList[i].gameObject);
        }
    }
}
