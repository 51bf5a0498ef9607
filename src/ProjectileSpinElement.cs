/*
 * Serializable spinning part: transform, minimum and maximum spin speed, and spin axis.
 */
using UnityEngine;

[System.Serializable]
public struct ProjectileSpinElement
{
    public Transform SpinTrans;
    public float SpinSpeedMin;
    public float SpinSpeedMax;
    public ProjectileSpinAxis SpinAxis;
}
