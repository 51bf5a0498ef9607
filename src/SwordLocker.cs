/*
 * Connects one character to a sword lock. StartSwordLock caches the manager and weapon and must be
 * called before UpdateFixed, which blends pose and position from weight on every step.
 */
using UnityEngine;

public class SwordLocker : MonoBehaviour
{
    public Character Parent;
    public Vector3 OffsetForceMin;
    public Vector3 OffsetForceMax;

    private SwordLockManager SwordLockManager { get; set; }
    public MeleeWeapon MeleeWeapon { get; set; }

    public void StartSwordLock(SwordLockManager swordLockManager, float startWeight)
    {
        SwordLockManager = swordLockManager;
        MeleeWeapon = Parent.GetMeleeWeaponForSwordLock;
        Parent.StartSwordLock(startWeight);
    }

    public void Win()
    {
        Parent.FinishSwordLock(true);
    }

    public void Lose()
    {
        Parent.FinishSwordLock(false);
    }

    public void UpdateFixed(float weight)
    {
        Parent.Animator.SetFloat("SwordLock", weight);
        // The offset blends between the combined min and max offsets. offset.z maps to route right
        // and offset.x to route forward, and both are flipped by FacingDir.
        Vector3 offset = Vector3.Lerp(OffsetForceMin + MeleeWeapon.SwordLockOffsetMin, OffsetForceMax + MeleeWeapon.SwordLockOffsetMax, weight);
        Vector3 wantedPos = SwordLockManager.LockCentre + Parent.MainRouteRight * Parent.FacingDir * offset.z + Parent.MainRouteUp * offset.y + Parent.MainRouteForward * Parent.FacingDir * offset.x;
        // Each step closes 8 times deltaTime of the remaining gap, about 13 percent at 60 steps
        // per second.
        Parent.Position3D = Vector3.Lerp(Parent.Position3D, wantedPos, Time.deltaTime * 8.0f);
        Parent.RB.MovePosition(Parent.Position3D);
        Parent.UpdateSwordLock(weight);
    }
}
