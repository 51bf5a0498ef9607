using UnityEngine;

/// <summary>
/// Arm-mounted destroyer weapon. Adds the turret, missile bay, rotating barrel and shell ejection
/// points and the shell pool that the destroyer actions fire from.
/// </summary>
public class DestroyerWeapon : EquippedWeapon
{
    public Transform TurretTrans, MissileHangTrans, RotatingPartTrans, ShellEjectionTrans;

    public ProjectileShellPool ShellPool;

    public Vector3 TurretPoint { get { return TurretTrans.transform.position; } }
}
