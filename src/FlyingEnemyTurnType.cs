/*
 * A flying enemy turn is either a half turn or a full turn.
 */
using UnityEngine;

public enum FlyingEnemyTurnType
{
    HalfTurn,
    FullTurn
}
