/*
 * Spins one transform about a fixed world axis at a signed speed. The speed is in degrees per
 * second, applied on each UpdateSpin call.
 */
using UnityEngine;

public class ProjectileSpinElementRuntime
{
    public Transform SpinTrans;
    public Vector3 SpinAxisV3;
    public float SpinSpeed;

    public ProjectileSpinElementRuntime(Transform spinTrans, ProjectileSpinAxis spinAxis, float spinSpeed)
    {
        SpinTrans = spinTrans;
        SpinAxisV3 = SetAxisV3(spinAxis);
        SpinSpeed = spinSpeed;
    }

    private Vector3 SetAxisV3(ProjectileSpinAxis spinAxis)
    {
        switch (spinAxis)
        {
            case ProjectileSpinAxis.Forward:
                return Vector3.forward;

            case ProjectileSpinAxis.Right:
                return Vector3.right;

            case ProjectileSpinAxis.Up:
                return Vector3.up;

            // Any other axis value gives the zero vector.
            default:
                return Vector3.zero;
        }
    }

    public void UpdateSpin()
    {
        // The rotation is about the world axis, not the transform's own axes, so the spin keeps
        // its axis however the projectile is oriented.
        SpinTrans.gameObject.transform.Rotate(SpinAxisV3, Time.deltaTime * SpinSpeed, Space.World);
    }
}
