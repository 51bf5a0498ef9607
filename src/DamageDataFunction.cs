/*
 * Delegate type for a void callback receiving one DamageData value.
 */
using UnityEngine;

public delegate void DamageDataFunction(DamageData damageData);
