/*
 * A pooled effect that, when played, fires one enemy projectile per launch transform, flattening
 * each position and direction onto the route plane. With a nonzero InvulnerabilityTime, the
 * projectiles start with their colliders disabled, and a coroutine re-enables the survivors after
 * that delay.
 */
using System.Collections;
using UnityEngine;

public class ExplosionProjectileLauncher : PooledPTFX
{
    [SerializeField] private Transform[] LaunchTransArray = null;
    [SerializeField] private PooledProjectileReference ProjectileRef;
    [SerializeField] private float LaunchSpeed = 0f;
    [SerializeField] private float InvulnerabilityTime = 0f;

    protected override void GoPrivate(bool playSound = true)
    {
        base.GoPrivate(playSound);

        var forward = Stage.MainRouteForward;

        var projectileList = new System.Collections.Generic.List<Projectile>();

        var hasInvulnerability = false;
        // Treats near-zero times as no invulnerability, so no colliders are disabled and no
        // coroutine starts.
        if (!Mathf.Approximately(InvulnerabilityTime, 0f))
        {
            hasInvulnerability = true;
        }

        var runnerStage = Stage.GetComponent<RunnerStage>();

        for (int i = 0; i < LaunchTransArray.Length; i++)
        {
            var pos = runnerStage.GetFlattenedZPosition(LaunchTransArray[i].transform.position, forward);
            var dir = runnerStage.GetFlattenedZDir(LaunchTransArray[i].transform.forward, forward);

            var projectile = runnerStage.FirePooledProjectile(ProjectileRef.ProjectileType, pos, dir, forward, transform, AttackerType.Enemy, LaunchSpeed, false);
            // Only projectiles that exist and are alive after firing are tracked for re-enabling.
            if (hasInvulnerability && projectile != null && projectile.IsAlive)
            {
                projectile.EnableAllColliders(false);
                projectileList.Add(projectile);
            }
        }

        if (hasInvulnerability)
        {
            StartCoroutine(RoutineInvulnerable(projectileList));
        }
    }

    private IEnumerator RoutineInvulnerable(System.Collections.Generic.List<Projectile> projectileList)
    {
        // Projectiles that were destroyed or died during the delay are skipped.
        yield return new WaitForSeconds(InvulnerabilityTime);

        foreach (var item in projectileList)
        {
            if (item != null && item.IsAlive)
            {
                item.EnableAllColliders(true);
            }
        }
    }
}
