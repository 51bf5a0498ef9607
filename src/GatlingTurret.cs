/*
 * Runs a turret that fires a short spray of pooled shots each time the base class fires. Shot
 * count and projectile speed are set from the difficulty level at initiate. The volley coroutine
 * fires every 0.2 s and walks a fixed table of angle offsets from a random starting slot.
 * KillOnAwake puts the turret directly into a dead, non-colliding state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GatlingTurret : SingleAxisTurret
{
    public float Timer { get; set; }

    public float TimerRec { get; set; }

    private int ShotTotal { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // A difficulty not listed keeps ShotTotal at 0, so volleys fire nothing, and
        // ProjectileSpeed keeps its earlier value.
        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                ShotTotal = 3;
                ProjectileSpeed = 7.5f;
                break;
            case DifficultyType.Normal:
                ShotTotal = 4;
                ProjectileSpeed = 7.5f;
                break;
            case DifficultyType.Hard:
                ShotTotal = 4;
                ProjectileSpeed = 10f;
                break;
            default:
                break;
        }
    }

    protected override void UpdateTurretAngle()
    {
        TurretAngle = Mathf.MoveTowards(TurretAngle, TurretAngleTarget, 90f * Time.deltaTime);
        PivotTrans.transform.localEulerAngles = new Vector3(-90f - TurretAngle, 0f, 0f);
    }

    protected override void Fire()
    {
        base.Fire();
        StartCoroutine(RoutineFireVolley());
    }

    private IEnumerator RoutineFireVolley()
    {
        int shotCount = 0;
        YieldInstruction shotInterval = new WaitForSeconds(0.2f);

        // Each offset is scaled by angleLimit, which gives spreads of -2.5, 2.5, -5, 0 and 5
        // degrees around PersonalForward.
        float[] shotAngleOffsetArray = { -0.5f, 0.5f, -1f, 0f, 1f };

        // randomize starting point
        int shotSlot = UnityEngine.Random.Range(0, shotAngleOffsetArray.Length);

        float angleLimit = 5f;

        // The alive check runs before each shot, so a turret that dies during the wait fires no
        // further shots.
        while (shotCount < ShotTotal && IsAlive)
        {
            RunnerStage.FirePooledProjectile(PooledProjectileType.GatlingTurretShot, TurretPoint, 
                Quaternion.AngleAxis(shotAngleOffsetArray[shotSlot] * angleLimit, PersonalForward) * TurretDir, -PersonalForward,
                Turret, AttackerType.Enemy, ProjectileSpeed, playFireSound: true, damageMultiplier: 1f);

            shotCount++;
            // The slot wraps to 0 after the last entry. For example, a start slot of 3 with
            // ShotTotal 4 uses offsets 0, 1, -0.5 and 0.5, which gives angles of 0, 5, -2.5 and
            // 2.5 degrees.
            shotSlot++;

            if (shotSlot == shotAngleOffsetArray.Length)
            {
                shotSlot = 0;
            }

            yield return shotInterval;
        }
    }

    public void KillOnAwake()
    {
        UnregisterEnemy();

        IsVisible = true;

        IsAlive = false;
        EnableAllColliders(false);
        DeathPTFX.Play();
        ExplodingPartManager.RemoveAllExplodingParts();
    }
}
