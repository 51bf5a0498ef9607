/*
 * Size of a blood spray; Standard is value zero, so it is the default.
 */
using UnityEngine;

public enum BloodSpraySize
{
    Standard,
    Large,
    Small
}
