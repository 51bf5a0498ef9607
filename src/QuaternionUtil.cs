using UnityEngine;

public static class QuaternionUtil
{
    // Get a rotational derivative from a current rotation and an angular velocity, assuming the angular velocity is
    // the same for the entirety of one frame
    public static Quaternion AngVelToDeriv(Quaternion Current, Vector3 AngVel)
    {
        // Treats the angular velocity as a pure quaternion and multiplies on the left, which gives
        // a world-space spin.
        var Spin = new Quaternion(AngVel.x, AngVel.y, AngVel.z, 0.0f) * Current;
        // The half factor comes from the derivative formula dq/dt = 0.5 * w * q.
        return new Quaternion(0.5f * Spin.x, 0.5f * Spin.y, 0.5f * Spin.z, 0.5f * Spin.w);
    }

    // Get the angular velocity from a current rotation and a rotational derivative
    public static Vector3 DerivToAngVel(Quaternion Current, Quaternion Deriv)
    {
        // Reverses AngVelToDeriv, so the spin is recovered as Deriv times the inverse of Current,
        // then doubled.
        Quaternion Spin = Deriv * Quaternion.Inverse(Current);
        return new Vector3(2.0f * Spin.x, 2.0f * Spin.y, 2.0f * Spin.z);
    }

    // Rotate a rotation by a number of euler angles per second, for the time of deltatime
    public static Quaternion IntegrateRotation(Quaternion Rotation, Vector3 AngularVelocity, float DeltaTime)
    {
        Quaternion Deriv = AngVelToDeriv(Rotation, AngularVelocity);
        // One explicit Euler step, then normalize, because adding the step pushes the quaternion
        // off unit length.
        Vector4 Pred = new Vector4(
        Rotation.x + Deriv.x * DeltaTime,
        Rotation.y + Deriv.y * DeltaTime,
        Rotation.z + Deriv.z * DeltaTime,
        Rotation.w + Deriv.w * DeltaTime).normalized;

        return new Quaternion(Pred.x, Pred.y, Pred.z, Pred.w);
    }

    // Rotational SmoothDamp
    public static Quaternion SmoothDamp(
        Quaternion rot, 
        Quaternion target, 
        ref Quaternion deriv,
        float time)
    {
        // account for double-cover
        var Dot = Quaternion.Dot(rot, target);
        // q and -q give the same rotation; flipping the target onto the rot side makes damping
        // take the short path.
        var Multi = Dot > 0f ? 1f : -1f;
        target.x *= Multi;
        target.y *= Multi;
        target.z *= Multi;
        target.w *= Multi;

        // smooth damp (nlerp approx)
        var Result = new Vector4(
            Mathf.SmoothDamp(rot.x, target.x, ref deriv.x, time),
            Mathf.SmoothDamp(rot.y, target.y, ref deriv.y, time),
            Mathf.SmoothDamp(rot.z, target.z, ref deriv.z, time),
            Mathf.SmoothDamp(rot.w, target.w, ref deriv.w, time)
        ).normalized;

        // compute deriv
        var dtInv = 1f / Time.deltaTime;
        // The derivative is rebuilt from the normalized result so the next call starts from a
        // velocity that matches the real step. A deltaTime of zero makes dtInv infinite.
        deriv.x = (Result.x - rot.x) * dtInv;
        deriv.y = (Result.y - rot.y) * dtInv;
        deriv.z = (Result.z - rot.z) * dtInv;
        deriv.w = (Result.w - rot.w) * dtInv;
        return new Quaternion(Result.x, Result.y, Result.z, Result.w);
    }
}
