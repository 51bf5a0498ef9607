/*
 * Keeps prefab instances ready for reuse. Initiate moves the pool to the scene root and checks the
 * prefab's components to decide whether it pools plain projectiles, laser beams or lightning
 * strikes. It then creates only that type's lists and fills them either at once or one instance
 * every 0.15 seconds. The Pull methods hand instances out first-in first-out and return null when
 * the list is empty; the matching Return methods take them back. Plain projectiles are also
 * tracked in AllProjectileList, which the kill and destroy controls walk.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ProjectilePool : MonoBehaviour
{
    private enum PooledProjectileType
    {
        Projectile,
        LaserBeam,
        LightningStrike
    }

    public GameObject ProjectileObj;
    public int ProjectileTotal;
    public AttackerType AttackerType;

    /// <summary>
    /// Holds every spawned plain projectile, pulled or not; the available list holds only those
    /// waiting to be pulled.
    /// </summary>
    public List<Projectile> AllProjectileList { get; set; }

    private List<Projectile> AvailableProjectileList { get; set; }

    public List<LaserBeam> AvailableLaserBeamList { get; private set; }

    private List<LightningStrike> AvailableLightningStrikeList { get; set; }

    #region Initiation

    //I'll just instantiate all no matter what.
    public void Initiate(RunnerStage runnerStage, bool instantly = true)
    {
        // Detaching and zeroing the transform leaves the spawned children, which are parented to
        // the pool, at a fixed origin that no parent moves.
        this.transform.SetParent(null);
        this.transform.position = Vector3.zero;
        this.transform.localEulerAngles = Vector3.zero;

        //Setup pool collections.
        PooledProjectileType type = PooledProjectileType.Projectile;
        // LaserBeam is checked first, so a prefab carrying both LaserBeam and LightningStrike is
        // pooled as a laser; a prefab with neither is pooled as a plain Projectile.
        if (ProjectileObj.GetComponent<LaserBeam>())
        {
            type = PooledProjectileType.LaserBeam;
        }
        else if (ProjectileObj.GetComponent<LightningStrike>())
        {
            type = PooledProjectileType.LightningStrike;
        }
        switch (type)
        {
            case PooledProjectileType.Projectile:
                AvailableProjectileList = new List<Projectile>();
                AllProjectileList = new List<Projectile>();
                break;
            case PooledProjectileType.LaserBeam:
                AvailableLaserBeamList = new List<LaserBeam>();
                break;
            case PooledProjectileType.LightningStrike:
                AvailableLightningStrikeList = new List<LightningStrike>();
                break;
        }

        //This is called when initiating stage. But projectile coroutines are run on a separate poolmanager.
        //So let's move to that.
        //https://forum.unity3d.com/threads/co-routine-not-running-from-within-scene-and-controller.61778/
        if (instantly)
        {
            for (int i = 0; i < ProjectileTotal; i++)
            {
                SpawnProjectile(i, type, runnerStage);
            }
        }
        else
        {
            StartCoroutine(RoutineSpawnProjectiles(type, runnerStage));
        }
    }

    IEnumerator RoutineSpawnProjectiles(PooledProjectileType type, RunnerStage runnerStage)
    {
        float timerInterval = 0.15f;
        // The counter starts at the interval, so the first instance spawns on the first frame.
        // With 4 instances and steady frames they appear near 0, 0.15, 0.30 and 0.45 seconds.
        float counter = timerInterval;

        int i = 0;
        // Spawning stops early if runnerStage becomes null, which leaves fewer than
        // ProjectileTotal instances.
        while (i < ProjectileTotal && runnerStage != null)
        {
            counter += Time.deltaTime;
            if (counter >= timerInterval)
            {
                SpawnProjectile(i, type, runnerStage);
                i++;
                counter = 0;
            }

            yield return null;
        }
        yield break;
    }

    private void SpawnProjectile(int i, PooledProjectileType type, RunnerStage runnerStage)
    {
        //Create pooled stuff.
        GameObject obj = Instantiate(ProjectileObj, transform);
        // Each instance is parented to the pool and named with its index, for example "Bolt 3" for
        // index 3 of a prefab named Bolt.
        obj.name = ProjectileObj.name + " " + i.ToString();
        switch (type)
        {
            case PooledProjectileType.Projectile:
                Projectile projectile = obj.GetComponent<Projectile>();
                {
                    // InitiatePooled receives this pool and the pool's AttackerType before the
                    // instance is listed as available.
                    projectile.InitiatePooled(this, runnerStage, AttackerType);
                    AvailableProjectileList.Add(projectile);
                    AllProjectileList.Add(projectile);
                }
                break;
            case PooledProjectileType.LaserBeam:
                LaserBeam laserBeam = obj.GetComponent<LaserBeam>();
                {
                    laserBeam.InitiatePooled(this, runnerStage, AttackerType);
                    AvailableLaserBeamList.Add(laserBeam);
                }
                break;
            case PooledProjectileType.LightningStrike:
                LightningStrike lightningStrike = obj.GetComponent<LightningStrike>();
                {
                    lightningStrike.InitiatePooled(this, runnerStage, AttackerType);
                    AvailableLightningStrikeList.Add(lightningStrike);
                }
                break;
        }
    }

    #endregion

    #region Projectiles

    public void ReturnProjectile(Projectile projectile)
    {
        // Appends to the end with no duplicate check, so an instance returned twice can be handed
        // out twice.
        AvailableProjectileList.Add(projectile);
    }

    public Projectile PullProjectile()
    {
        if (AvailableProjectileList.Count > 0)
        {
            // Pulling takes the front entry, so returned instances wait behind older ones;
            // RemoveAt(0) shifts the remaining entries each time.
            Projectile projectile = AvailableProjectileList[0];
            AvailableProjectileList.RemoveAt(0);
            return projectile;
        }
        return null;
    }

    public void ReturnLaser(LaserBeam laserBeam)
    {
        AvailableLaserBeamList.Add(laserBeam);
    }

    /// <summary>
    /// Same first-in first-out rule as PullProjectile, returning null when no laser is waiting.
    /// </summary>
    public LaserBeam PullLaser()
    {
        if (AvailableLaserBeamList.Count > 0)
        {
            LaserBeam laserBeam = AvailableLaserBeamList[0];
            AvailableLaserBeamList.RemoveAt(0);
            return laserBeam;
        }
        return null;
    }

    public void ReturnLightningStrike(LightningStrike lightningStrike)
    {
        AvailableLightningStrikeList.Add(lightningStrike);
    }

    /// <summary>
    /// Same first-in first-out rule as PullProjectile, returning null when no strike is waiting.
    /// </summary>
    public LightningStrike PullLightningStrike()
    {
        if (AvailableLightningStrikeList.Count > 0)
        {
            LightningStrike lightningStrike = AvailableLightningStrikeList[0];
            AvailableLightningStrikeList.RemoveAt(0);
            return lightningStrike;
        }
        return null;
    }

    #endregion

    #region Controls

    public void KillAllProjectiles()
    {
        for (int i = 0; i < AllProjectileList.Count; i++)
        {
            // Only live projectiles are removed; instances already waiting in the pool are left as
            // they are.
            if (AllProjectileList[i].IsAlive)
            {
                AllProjectileList[i].RemoveInstantly();
            }
        }
    }

    public void KillAndDestroyAllProjectiles()
    {
        // Live projectiles are removed first. Then each tracked GameObject is destroyed and both
        // lists are emptied, so later pulls return null until new instances are spawned.
        KillAllProjectiles();
        for (int i = 0; i < AllProjectileList.Count;i ++)
        {
            Destroy(AllProjectileList[i].gameObject);
        }
        AllProjectileList.Clear();
        AvailableProjectileList.Clear();
    }

    #endregion
}
