/*
 * Flying enemy step kinds: move, wait, turn into or out of, or attack.
 */
using UnityEngine;

public enum FlyingEnemyActivityType
{
    Move,
    Wait,
    TurnInto,
    TurnOutOf,
    Attack
}
