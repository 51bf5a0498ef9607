/*
 * Serializable flying enemy step: activity, attack, screen point, duration, depth, speed and turn
 * flag.
 */
using UnityEngine;

[System.Serializable]
public struct FlyingEnemyActivityData
{
    public FlyingEnemyActivityType ActivityType;
    public FlyingEnemyAttackType AttackType;
    /// <summary>
    /// Range limits only Inspector editing, not values assigned in code.
    /// </summary>
    [Range(-1.0f, 1.0f)]
    public float ScreenPointX;
    [Range(-1.0f, 1.0f)]
    public float ScreenPointY;
    public float Duration;
    [Range(-3, 3)]
    public int DepthZ;
    public FlyingEnemySpeedType SpeedType;
    public bool Turn;
}
