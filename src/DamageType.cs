/*
 * Damage element: physical, fire, electric or cold; Physical is the default.
 */
using UnityEngine;

public enum DamageType
{
    Physical,
    Fire,
    Electric,
    Cold
}
