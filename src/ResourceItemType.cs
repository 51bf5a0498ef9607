/*
 * Two resource item kinds; BloodMetal is value zero and the default.
 */
using UnityEngine;

public enum ResourceItemType
{
    BloodMetal,
    BloodOfValfaris
}
