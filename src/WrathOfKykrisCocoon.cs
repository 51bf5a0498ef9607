/*
 * An equipped weapon that adds one assignable turret transform.
 */
using UnityEngine;

public class WrathOfKykrisCocoon : EquippedWeapon
{
    public Transform TurretTrans;
}
