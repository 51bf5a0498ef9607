/*
 * Tags an attack's side: enemy, player, neutral, or no attacker at all.
 */
using UnityEngine;

public enum AttackerType
{
    Enemy,
    Player,
    Neutral,
    None
}
