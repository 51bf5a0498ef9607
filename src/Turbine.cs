/*
 * Turns a rigidbody about its up axis, with the angle taken from a shared timer. When it turns
 * active in view, it spawns turret enemies from tokens, gives them the firing timer and updates
 * their angled positions every frame. When it is not in view, it removes them. TurretList holds
 * the live turrets, and each turret's unregister callback takes it out of that list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Turbine : RouteDependant {

    [SerializeField] private Rigidbody RB;
    [SerializeField] private Transform[] BladeArray;
    [SerializeField] private EnemyToken[] TurretTokenArray;
    [SerializeField] private UniversalTimer RotationTimer;
    [SerializeField] private UniversalTimer FiringTimer;
    [HideInInspector] public float TurretShotTimerInterval;
    [SerializeField, Range(0, 1)] private float TimerOffset = 0.1f;
    [SerializeField] private int Dir = 1;

    private List<TurbineBladeTurret> TurretList { get; set; }
    private Quaternion BaseRotation { get; set; }

    public override void Initiate(RunnerStage runnerStage) {
        base.Initiate(runnerStage);

        // Every rotation step is applied on top of this captured orientation, so the initial pose
        // is kept.
        BaseRotation = transform.rotation;
    }

    protected override void BecameInActiveRoute(bool inView, bool isInstant) {
        base.BecameInActiveRoute(inView, isInstant);

        if (inView) {
            if (TurretTokenArray != null && TurretTokenArray.Length > 0) {
                // A fresh list is made on each entry into view.
                TurretList = new List<TurbineBladeTurret>();

                foreach (EnemyToken token in TurretTokenArray) {
                    TurbineBladeTurret newTurret = RunnerStage.SpawnEnemy(token.SpawnObj, token, false).GetComponent<TurbineBladeTurret>();
                    newTurret.EntityUnregisteredFunction = TurretDestroyed;
                    newTurret.SetupTurbineTurret(FiringTimer);

                    TurretList.Add(newTurret);
                }

                // This coroutine only starts when turrets were spawned, since it iterates
                // TurretList.
                StartCoroutine(RoutineUpdate());
            }

            StartCoroutine(RoutineRotateFixed());
        }
        else {
            if (TurretList != null && TurretList.Count > 0) {
                // Iterates a copy, so TurretList can change during the loop without breaking the
                // enumeration.
                List<TurbineBladeTurret> sizeTurretList = new List<TurbineBladeTurret>(TurretList);

                foreach (TurbineBladeTurret item in sizeTurretList) {
                    item.RemoveInstantly();
                }
            }
        }
    }

    private void TurretDestroyed(Entity entity) {
        TurbineBladeTurret turret = entity.GetComponent<TurbineBladeTurret>();
        // Turrets not in the list are ignored.
        if (TurretList.Contains(turret)) {
            TurretList.Remove(turret);
        }
    }

    private IEnumerator RoutineUpdate() {
        while (IsInActiveRoute) {
            if (Stage.CanUpdate) {
                foreach (TurbineBladeTurret item in TurretList) {
                    item.UpdateAngledPosition();
                }
            }

            yield return null;
        }
    }

    private IEnumerator RoutineRotateFixed() {
        float angle360 = 360;

        while (IsInActiveRoute) {
            if (Stage.CanUpdate) {
                // The timer counter times 360 gives the angle. A counter of 0.25 turns the rotor
                // 90 degrees about up, or -90 when Dir is -1.
                float rotationCounter = RotationTimer.GetCounterFromOffset(TimerOffset);
                float rotationRealtimeAngle = rotationCounter * angle360;
                RB.MoveRotation(BaseRotation * Quaternion.AngleAxis(Dir * rotationRealtimeAngle, Vector3.up));
            }

            // Steps on fixed updates, matching the physics MoveRotation.
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

}
