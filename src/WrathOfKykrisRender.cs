/*
 * Lays a worm of segments along a spline, shrinking scale and spacing from head to tail.
 */
using System.Collections.Generic;
using UnityEngine;

public class WrathOfKykrisRender : MonoBehaviour
{
    [SerializeField]
    private List<Transform> SegmentList;
    [SerializeField]
    private float SegmentScaleStart = 0.3f;
    [SerializeField]
    private float SegmentScaleEnd = 0.15f;
    [SerializeField]
    private float SpacingStart = 0.35f;
    [SerializeField]
    private float SpacingEnd = 0.25f;

    [SerializeField]
    private SplinePath SplinePath;
    [SerializeField]
    private SplineMover SplineMover;

    public void BuildWorm()
    {
        SplinePath.CalculatePath();
        SplineMover.SetPath(SplinePath, null);
        
        // With four segments the normals are 0, 0.25, 0.5 and 0.75, so the tail never reaches the
        // End values.
        float length = 1f / SegmentList.Count;
        float moverPos = 0;

        for (int i = 0; i < SegmentList.Count; ++i)
        {
            float normal = length * i;
            
            var trans = SegmentList[i];
       
            float newSegmentScale = Mathf.Lerp(SegmentScaleStart, SegmentScaleEnd, normal);
            trans.transform.localScale = new Vector3(newSegmentScale, newSegmentScale, newSegmentScale);

            SplineMover.UpdateMovement(moverPos, true);
            // Spacing is added after the mover is read, so each segment's spacing places the next
            // one: segment 1 sits at 0.1, and segment 2 at 0.1 + Lerp(0.35, 0.25, 0.25) = 0.425.
            float spacing = Mathf.Lerp(SpacingStart, SpacingEnd, normal);

            //Give space for the head
            if (i > 0)
                moverPos += spacing;
            else
                moverPos += 0.1f;

            trans.transform.localPosition = SplineMover.MoverData.Position;
            // Each segment is flipped 180 degrees about x relative to the mover's rotation.
            trans.transform.localRotation = SplineMover.MoverData.Rotation * Quaternion.AngleAxis(180f, Vector3.right);
        }
    }
}
