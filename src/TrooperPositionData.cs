/*
 * A value type that groups a trooper's spawn point, target point, facing direction, permission to
 * run, id, and shot timer with its offset. The constructor sets all seven fields.
 */
using UnityEngine;

public struct TrooperPositionData
{
    public Vector3 SpawnPoint;
    public UniversalTimer ShotTimer;
    public float ShotTimerOffset;
    public Vector3 TargetPoint;
    public Vector3 FacingDir;
    public bool CanRun;
    public int Id;

    public TrooperPositionData(int id, Vector3 spawnPoint, bool canRun, Vector3 targetPoint, Vector3 facingDir, UniversalTimer shotTimer, float shotTimerOffset)
    {
        SpawnPoint = spawnPoint;
        ShotTimer = shotTimer;
        ShotTimerOffset = shotTimerOffset;
        TargetPoint = targetPoint;
        FacingDir = facingDir;
        CanRun = canRun;
        Id = id;
    }
}
