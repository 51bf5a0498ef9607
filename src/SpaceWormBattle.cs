/*
 * Sequences a boss encounter on the runner route. ET_SlowDown slows the camera route while State
 * is still 0, and ET_CloseToWorm starts a coroutine that waits for the spawned worm to die. If the
 * BunkerBuster auxiliary weapon is not owned yet, the coroutine spawns it as a floating pickup and
 * waits for the collect callback. Then it sets State to 1, which blocks further slow-downs, and
 * resumes route movement.
 */
using System.Collections;
using UnityEngine;

public class SpaceWormBattle : MonoBehaviour
{
    [SerializeField]
    private RunnerStage RunnerStage;
    [SerializeField]
    private RouteSplineEventNode SlowDownStartNode;
    [SerializeField]
    private EnemySpawnPoint WormSpawnPoint;
    [SerializeField]
    private PooledPTFX SpawnWeaponPTFX;

    private CamRouteTraveller MainRouteTraveller { get { return RunnerStage.MainRouteTraveller; } }

    private BossItemCollectState BossWeaponCollectState { get; set; }
    private int State { get; set; }

    public void ET_CloseToWorm()
    {
        StartCoroutine(RoutineUpdate());
    }

    public void ET_SlowDown()
    {
        if (State == 0)
        {
            MainRouteTraveller.SlowDown(SlowDownStartNode.Distance, 4.5f);
        }
    }

    private IEnumerator RoutineUpdate()
    {
        // A null spawned worm ends this wait at once.
        while (WormSpawnPoint.SpawnedWorm != null && WormSpawnPoint.SpawnedWorm.IsAlive)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.75f);

        if (RunnerStage.CurrentGameData.AuxiliaryWeapons[AuxiliaryType.BunkerBuster].Owned == false)
        {
            yield return new WaitForSeconds(0.5f);

            BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
            RunnerStage.SpawnWeaponItem(AuxiliaryType.BunkerBuster, SpawnWeaponPTFX.transform.position, Vector3.up, 1f, WeaponDropMovementMode.Static, BossItemCollected);
            SpawnWeaponPTFX.Go((Stage)RunnerStage);

            // BossItemCollected sets either the collected or the failed state, and both end this
            // wait.
            while (BossWeaponCollectState == BossItemCollectState.ItemIsFloating)
            {
                yield return null;
            }
        }

        State = 1;
        RunnerStage.ContinueRouteMovement(1.5f);
    }

    private void BossItemCollected(bool com)
    {
        if (com)
        {
            BossWeaponCollectState = BossItemCollectState.ItemCollected;
            return;
        }
        BossWeaponCollectState = BossItemCollectState.FailedToCollected;
    }
}
