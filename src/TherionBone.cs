/*
 * Turns one bone smoothly toward a direction each frame, blended from a forward direction by
 * FollowMultiplier and given a fixed yaw and roll offset. UpdateParentAngle caches the parent's
 * local angles, and UpdateAngle adds them back after setting the world rotation, so the cache
 * should be updated first.
 */
using UnityEngine;

[System.Serializable]
public class TherionBone
{
    private Quaternion Rotation { get; set; }
    private Quaternion RotationTarget { get; set; }
    [SerializeField] private Transform BoneTrans;
    [SerializeField] private float FollowMultiplier = 1;

    [SerializeField] public bool UseParentLocalRotation = false;

    [SerializeField] private Vector3 RotationOffset;
    private Vector3 RotationVelRef;
    private Vector3 ParentLocalEulerAngles { get; set; }

    public void UpdateParentAngle()
    {
        ParentLocalEulerAngles = BoneTrans.transform.parent.localEulerAngles;
    }

    public void UpdateAngle(Vector3 forwardDir, Vector3 newDir, float rotSpeed)
    {
        Vector3 OriginalLocalEulerAngle = BoneTrans.transform.localEulerAngles;

        // A FollowMultiplier of 0 keeps forwardDir, 1 uses newDir fully and 0.5 lands halfway
        // between them.
        newDir = Vector3.Lerp(forwardDir, newDir, FollowMultiplier);

        RotationTarget = Quaternion.LookRotation(newDir, Vector3.up) * Quaternion.AngleAxis(RotationOffset.x, Vector3.up)
            * Quaternion.AngleAxis(RotationOffset.y, Vector3.forward);

        Rotation = Quaternion.Slerp(Rotation, RotationTarget, Time.deltaTime * rotSpeed);

        BoneTrans.transform.rotation = Rotation;

        BoneTrans.transform.localEulerAngles += OriginalLocalEulerAngle + ParentLocalEulerAngles; //this must be the last thing we did after rotating the thing, otherwise the local euler
        //angles will go wrong every time.
    }


}
