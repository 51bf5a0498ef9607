/*
 * Moves a platform between a lowered point and its placed position, carrying enemies spawned from
 * its tokens. Rise registers the platform with the battle, spawns and parents each enemy, and
 * moves the rigidbody up. When the last enemy unregisters, the platform asks the battle whether
 * another set remains. After a delay it lowers, and if allowed it rises again once lowering has
 * finished. Setup must run first, since it records both positions and the battle reference.
 */
using UnityEngine;
using System.Collections.Generic;

public class RisingEnemyPlatform : MonoBehaviour
{
    [SerializeField]
    private Rigidbody RB;
    [SerializeField]
    private Transform LoweredPointTrans;
    [SerializeField]
    private EnemyToken[] EnemyTokenArray;
    [SerializeField]
    private UniversalTimer TurretTimer;
    [SerializeField, Range(0, 1)]
    private float TurretTimerOffset;
    [SerializeField]
    private SoundData RiseSound;
    [SerializeField]
    private Shaker Shaker;

    private Vector3 RisenPos { get; set; }
    private Vector3 LoweredPos { get; set; }

    private RunnerStage RunnerStage { get; set; }

    private List<Entity> EnemyList { get; set; }
    private List<Entity> EnemyBaseList { get; set; }

    private RisingEnemyPlatformBattle BattleMaster { get; set; }

    #region Setup
    public void Setup(RunnerStage runnerStage, RisingEnemyPlatformBattle battleMaster)
    {
        RunnerStage = runnerStage;
        BattleMaster = battleMaster;

        // All of this platform's tokens share one timer.
        foreach (var enemyToken in EnemyTokenArray)
            enemyToken.UniversalTimer = TurretTimer;

        // The position the platform was placed at becomes its risen target, and it then starts at
        // the lowered point.
        RisenPos = transform.position;
        LoweredPos = LoweredPointTrans.transform.position;

        transform.position = LoweredPos;
    }
    #endregion


    #region Rising
    public void Rise(bool canSpawnChampion)
    {
        // Counted once per rise; PlatformFullyLowered undoes the count after each lowering.
        BattleMaster.PlatformsActive++;
        FinishedLowering = false;

        EnemyList = new List<Entity>();
        EnemyBaseList = new List<Entity>();

        foreach (var enemyToken in EnemyTokenArray)
        {
            // Failed spawns are skipped. EnemyList shrinks as enemies unregister, while
            // EnemyBaseList keeps every enemy so they can be destroyed after lowering.
            var enemyControl = RunnerStage.SpawnEnemy(enemyToken.SpawnObj, enemyToken, canSpawnChampion);
            if (enemyControl != null)
            {
                enemyControl.Character.EntityUnregisteredFunction = TurretDestroyed;
                // Parented so the enemies move with the platform.
                enemyControl.transform.SetParent(transform);

                EnemyList.Add(enemyControl.Character);
                EnemyBaseList.Add(enemyControl.Character);
            }
        }

        StartCoroutine(RoutineMove(true));
        RunnerStage.SoundPlayer.PlaySound(RiseSound);
    }
    #endregion

    #region Lowering
    public void Lower()
    {
        StartCoroutine(RoutineMove(false));
    }

    private IEnumerator<YieldInstruction> RoutineMove(bool rise)
    {
        float speed = 2;

        Vector3 startPos = RB.position;
        Vector3 targetPos = Vector3.zero;

        if (rise)
            targetPos = RisenPos;
        else
            targetPos = LoweredPos;

        float distance = Vector3.Distance(RB.position, targetPos);
        // Travel runs at a fixed 2 units per second, so a 6-unit move takes 3 seconds. A zero
        // distance gives an infinite step, and the timer reaches 1 at once.
        float duration = distance / speed;
        float timer = 0;

        while (timer < 1)
        {
            // Progress holds still while the stage cannot update, but the loop keeps yielding each
            // physics step.
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
                Vector3 pos = Vector3.Lerp(startPos, targetPos, timer);

                RB.MovePosition(pos);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }

        // Lowered
        if (!rise)
        {
            // After lowering, the battle is told, each enemy object is destroyed one second later,
            // and FinishedLowering releases RoutineLowerDelay.
            BattleMaster.PlatformFullyLowered();

            foreach (var enemy in EnemyBaseList)
                Destroy(enemy.gameObject, 1);

            EnemyBaseList.Clear();
            FinishedLowering = true;
        }
    }
    #endregion

    #region Battle Flow
    private void TurretDestroyed(Entity entity)
    {
        if (EnemyList.Contains(entity))
            EnemyList.Remove(entity);

        // Runs when the last spawned enemy is gone, and also when no enemy spawned and any
        // unregister arrives.
        if (EnemyList.Count == 0)
        {
            var canRefresh = BattleMaster.PlatformDefeated();
            StartCoroutine(RoutineLowerDelay(canRefresh));
        }
    }

    private bool FinishedLowering { get; set; }
    private IEnumerator<YieldInstruction> RoutineLowerDelay(bool canRefresh)
    {
        yield return new WaitForSeconds(2);
        Lower();

        // Rise with new turrets
        if (canRefresh)
        {
            // Waits at least 3.5 seconds and then until lowering has finished. It rises again with
            // champions allowed only if the battle still has sets left.
            yield return new WaitForSeconds(3.5f);

            while (!FinishedLowering)
                yield return null;

            if (BattleMaster.PlatformSetTotal > 0)
                Rise(true);
        }
    }
    #endregion
}
