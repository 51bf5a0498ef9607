/*
 * Spawns a fixed set of enemies on a barricade when its route becomes active, and removes them
 * instantly when the route becomes inactive. Both happen only while the stage can spawn enemies.
 * While in view, it drives its members itself: one coroutine calls UpdateNonFixed every frame and
 * another calls UpdateFixed every fixed step. Both coroutines stop once the group leaves view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GroundedEnemyGroup : RouteDependant
{
    public MovementBarricade Barricade;
    public EnemyToken[] EnemyTokenArray;

    public List<GroundedEnemyGroupMember> EnemyList { get; set; }

    protected override float ViewRadius { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // The view radius reaches 2 units beyond either side of the barricade.
        ViewRadius = Barricade.WidthHalf + 2;
    }

    protected override void BecameInActiveRoute(bool inActiveRoute, bool isInstant)
    {
        if (Stage.CanSpawnEnemies)
        {
            if (inActiveRoute)
            {
                // A fresh list is made on each activation. Members take themselves out of it when
                // they unregister.
                EnemyList = new List<GroundedEnemyGroupMember>();

                for (int i = 0; i < EnemyTokenArray.Length; i++)
                {
                    EnemyToken token = EnemyTokenArray[i];

                    GroundedEnemyGroupMember member =
                        RunnerStage.SpawnEnemy(token.SpawnObj, token, true).GetComponent<GroundedEnemyGroupMember>();

                    // SetupGroundedEnemy uses RunnerStage.MainRouteData whatever route data is
                    // passed here.
                    member.SetupGroundedEnemy(this, RouteConnected.RouteTraveller.RouteData);
                    EnemyList.Add(member);
                }
            }
            else
            {
                // The loop iterates over a copy, so members that remove themselves from EnemyList
                // during removal cannot break it.
                foreach (GroundedEnemyGroupMember enemy in new List<GroundedEnemyGroupMember>(EnemyList))
                {
                    enemy.RemoveInstantly();
                }
            }
        }

        // The base handling runs after spawning or removal in every case.
        base.BecameInActiveRoute(inActiveRoute, isInstant);
    }

    protected override void SetInActiveView(bool inActiveView)
    {
        foreach (EnemyToken token in EnemyTokenArray)
        {
            // Only spawned, living members have their view flag set.
            if (token.EnemyControl != null && token.EnemyControl.Character.IsAlive)
            {
                token.EnemyControl.Character.InActiveView = inActiveView;
            }
        }

        if (inActiveView)
        {
            // Both loops start on each entry into view and end when IsInActiveView turns false.
            StartCoroutine(RoutineUpdate());
            StartCoroutine(RoutineUpdateFixed());
        }
    }

    private IEnumerator RoutineUpdate()
    {
        while (IsInActiveView)
        {
            // Yielding first means members update from the next frame onward.
            yield return null;

            foreach (GroundedEnemyGroupMember enemy in EnemyList)
            {
                enemy.UpdateNonFixed();
            }
        }
    }

    private IEnumerator RoutineUpdateFixed()
    {
        while (IsInActiveView)
        {
            yield return RunnerStage.YieldFixedUpdate;

            foreach (GroundedEnemyGroupMember enemy in EnemyList)
            {
                enemy.UpdateFixed();
            }
        }
    }
}
