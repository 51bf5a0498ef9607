/*
 * A single flame piece of a chain. Go places it and starts its particles and collider. UpdatePos
 * moves its rigidbody to the point the spline mover gives at its fixed distance offset along the
 * supplied nodes. Finish stops both again.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlameSegment : MonoBehaviour
{
    [SerializeField] private Rigidbody RB;
    [SerializeField] private Collider Collider;
    [SerializeField] private ParticleSystem PTFX;
    [SerializeField] private SplineMoverPathless SplineMover;

    private RunnerStage RunnerStage { get; set; }
    private float DistanceOffset { get; set; }

    public void Initiate(float distanceOffset)
    {
        DistanceOffset = distanceOffset;
    }

    public void Go(Vector3 pos)
    {
        // Interpolation is off while snapping, so the jump is not smoothed.
        RB.interpolation = RigidbodyInterpolation.None;

        transform.position = pos;
        Collider.enabled = true;
        PTFX.Play();

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    public void UpdatePos(List<SplineNode> nodeList)
    {
        SplineMover.SetNodes(nodeList);
        SplineMover.UpdateMovement(DistanceOffset, true);

        // Moves through the rigidbody, so the collider follows the trail during physics steps.
        RB.MovePosition(SplineMover.MoverData.Position);
    }

    public void Finish()
    {
        PTFX.Stop();

        Collider.enabled = false;
        RB.interpolation = RigidbodyInterpolation.None;
    }
}
