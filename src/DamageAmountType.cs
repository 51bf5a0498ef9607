/*
 * Damage amount is either the standard value or a custom one.
 */
using UnityEngine;

public enum DamageAmountType
{
    Standard,
    Custom
}
