/*
 * Spawns drones from a fixed point when the stage's axis position comes within range, and swaps to
 * a destroyed mesh on death. Initiate sets the spawn limit and works out where new drones fly to
 * first. UpdateNonFixed and SetInActiveView start the spawn coroutine, which tops the spawner up
 * to its limit every SpawnTime seconds and may spawn a champion instead. Each spawned drone gets
 * the same area, spawn point, first destination and connected routes through SetupDrone.
 */
using System.Collections;
using UnityEngine;

public class DroneSpawner : EnemySpawner
{
    [SerializeField]
    private Transform SpawnPointTrans;
    [SerializeField]
    private SoundData SpawnSound;

    [SerializeField]
    private float SpawnTime = 2.0f;

    [SerializeField]
    private Transform ExplodePointTrans;
    [SerializeField]
    private Transform DestroyedMesh;

    [SerializeField]
    private bool CanFireBackwards = false;

    /// <summary>
    /// These are x-axis gaps (spawner x minus stage x) used by UpdateNonFixed. Spawning starts once
    /// the gap drops below 35, and the running flag clears once it drops below -10.
    /// </summary>
    private const float StartSpawningDistanceX = 35.0f;
    private const float StopSpawningDistanceX = -10.0f;

    private Vector3 SpawnPoint { get { return SpawnPointTrans.position; } }
    /// <summary>
    /// Axis position is not updated automatically; Initiate sets it with an explicit call.
    /// </summary>
    protected override bool AutomaticallyUpdateAxisPosition { get { return false; } }

    private Vector3 InitialDroneDestination { get; set; }

    private YieldInstruction YieldSpawnInterval { get; set; }
    private bool HasStartedSpawning { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        if (EnemyToken.UsesActiveViewSizeMultiplier)
        {
            ActiveViewSize *= EnemyToken.ActiveViewSizeMultiplier;
            UpdateTrueActiveViewSize(ActiveViewSize);
        }

        // By default at most two drones from this spawner are alive at once, unless the token
        // overrides the limit. RoutineSpawn and PreSpawnDrones read this limit back through
        // Spawner.ActiveSpawnLimit.
        int spawnLimit = 2;

        if (EnemyToken && EnemyToken.OverrideSpawnLimit)
        {
            spawnLimit = EnemyToken.SpawnLimitOverride;
        }

        Spawner.SetActiveSpawnLimit(spawnLimit);

        RouteData mainRouteData = EnemyToken.RouteTraveller.RouteData;
        // The plane passes through the main route's position and faces along its forward
        // direction. A ray cast from the spawn point along this object's up finds where it crosses
        // the route plane. For example, a crossing 4 units away gives a destination 4 units up. If
        // the ray is parallel to the plane or points away from it, the fallback is 2.5 units up.
        Plane mainRoutePlane = new Plane(mainRouteData.ForwardDir, mainRouteData.Position);
        Ray dirRay = new Ray(SpawnPoint, transform.up);
        float distance = 0.0f;

        if (mainRoutePlane.Raycast(dirRay, out distance))
        {
            InitialDroneDestination = SpawnPoint + (transform.up * (distance));
        }
        else
        {
            InitialDroneDestination = SpawnPoint + (transform.up * 2.5f);
        }

        UpdateAxisPosition(MainRouteRight, MainRouteUp);
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);

        // Entering the view with spawning on may pre-fill the spawner and starts the spawn loop.
        // That loop keeps running only while HasStartedSpawning is set.
        if (inView && SpawningOn)
        {
            if (EnemyToken != null && EnemyToken.PreSpawnDrones)
            {
                PreSpawnDrones();
            }

            StartCoroutine(RoutineSpawn());
        }
    }

    private void PreSpawnDrones()
    {
        // Fills straight up to the active limit at the spawner's position. It passes true as the
        // last SetupDrone argument, where the regular loop passes false.
        for (int i = 0; i < Spawner.ActiveSpawnLimit; ++i)
        {
            EnemyControl drone = Spawner.SpawnEnemy(EnemyPool.EnemyType, transform.position, true, true);

            if (drone != null)
            {
                drone.GetComponent<DroneBase>().SetupDrone(EnemyToken.DroneArea, SpawnPoint, InitialDroneDestination, CanFireBackwards, EnemyToken.ConnectedRouteList, true);
            }
        }
    }

    private IEnumerator RoutineSpawn()
    {
        YieldSpawnInterval = new WaitForSeconds(SpawnTime);

        // The champion window is set on the axis gap (spawner minus stage): x between -1.5 and 15
        // and y between -1.5 and 10. The lower bound on the axis the token is not on is widened,
        // so off the y axis the y range becomes -10 to 10. For example, a gap of (10, -5) with
        // IsOnYAxis false passes.
        float championSpawnLimitX = 15.0f;
        float championSpawnLimitY = 10.0f;
        float championPosDifferenceMinX = -1.5f;
        float championPosDifferenceMinY = -1.5f;

        if (!EnemyToken.IsOnYAxis)
        {
            championPosDifferenceMinY = -championSpawnLimitY;
        }
        else
        {
            championPosDifferenceMinX = -championSpawnLimitX;
        }

        // The loop ends when the spawner leaves the view, spawning is switched off or
        // HasStartedSpawning clears. Each pass waits SpawnTime seconds whether or not a drone was
        // spawned.
        while (InActiveView && SpawningOn && HasStartedSpawning)
        {
            // This only tops up: with a limit of 2 and two drones alive, the pass just waits.
            if (Spawner.ActiveEnemyTotal < Spawner.ActiveSpawnLimit)
            {
                PlayAnimForced(Constants.AnimationStates.Spawn, 0.0f);
                SoundPlayer.PlaySound(SpawnSound, CentralPoint);
                EnemyControl drone = null;

                bool isChampionSpawn = false;

                if (RunnerStage.ChampionSpawnIsReady 
                    && EnemyToken.SpawnedEnemyCanBeChampion)
                {
                    Vector3 axisDifference = AxisPosition - RunnerStage.AxisPosition;

                    if (axisDifference.x < championSpawnLimitX && axisDifference.x > championPosDifferenceMinX 
                        && axisDifference.y < championSpawnLimitY && axisDifference.y > championPosDifferenceMinY)
                    {
                        isChampionSpawn = true;
                    }
                }

                if (isChampionSpawn == false)
                {
                    if (EnemyPool != null)
                    {
                        drone = Spawner.SpawnEnemy(EnemyPool.EnemyType, transform.position, false, EnemyToken.SpawnedEnemyGivesBloodMetal);
                    }
                    else
                    {
                        drone = Spawner.SpawnEnemy(EnemyObj, transform.position, EnemyToken.SpawnedEnemyGivesBloodMetal, true);
                    }
                }
                else
                {
                    // The champion prefab is looked up by the token's champion type, and
                    // RunChampionSpawnedEvents follows straight after the spawn.
                    GameObject championObject = RunnerStage.ReferenceHolder.ChampionObjDictionary[EnemyToken.ChampionReference.ChampionType];
                    drone = Spawner.SpawnEnemy(championObject, transform.position, true, true);

                    RunnerStage.RunChampionSpawnedEvents();
                }

                if (drone != null)
                {
                    drone.GetComponent<DroneBase>().SetupDrone(EnemyToken.DroneArea, SpawnPoint, InitialDroneDestination, CanFireBackwards, EnemyToken.ConnectedRouteList, false);
                }
            }

            yield return YieldSpawnInterval;
        }
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        // For example, a spawner at x 130 with the stage at x 100 gives 30, which is under 35, so
        // spawning starts.
        float axisDifference = AxisPosition.x - RunnerStage.AxisPosition.x;

        if (HasStartedSpawning == false)
        {
            if (SpawningOn && axisDifference < StartSpawningDistanceX)
            {
                HasStartedSpawning = true;
                StartCoroutine(RoutineSpawn());
            }
        }
        else if (axisDifference < StopSpawningDistanceX)
        {
            HasStartedSpawning = false;
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        SoundPlayer.PlaySound(DeathSound, GorePoint);
        RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, GorePoint, Quaternion.identity);
        MeshFX.StopDamageFlash();
        MeshFX.Shaker.Shake(0.2f, 0.2f);
        ExplodingPartManager.Explode(RunnerStage, ExplodePointTrans.transform.position, damageData, false);

        // The intact first mesh is hidden and marked invisible, and the destroyed mesh, if
        // assigned, is shown in its place.
        MeshFX.MeshList[0].Renderer.enabled = false;
        _IsVisible = false;

        if(DestroyedMesh != null)
        {
            DestroyedMesh.gameObject.SetActive(true);
        }
    }
}
