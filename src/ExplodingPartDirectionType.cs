/*
 * Exploding parts fly relative to a central point or to damage direction.
 */
using UnityEngine;

public enum ExplodingPartDirectionType
{
    RelativeToCentralPoint,
    RelativeToDamageDir
}
