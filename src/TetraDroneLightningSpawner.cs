/*
 * On its first trigger, spawns two drones and runs a fixed-step coroutine. The coroutine flies the
 * drones in to either side of a center point, then creates a lightning object between them that
 * flickers on an interval. The center oscillates along the spawner's local up axis with easing.
 * The drones follow the center, and the lightning receives the center, rotation and a
 * route-relative distance each step. When the spawner falls more than 20 units behind the route
 * position along the route's right direction, everything is removed and IsActive is cleared, which
 * ends both coroutines.
 */
using System.Collections.Generic;
using UnityEngine;

public class TetraDroneLightningSpawner : EventTriggerBase
{
    [SerializeField]
    private float EnemySpacingRadius = 5;

    [SerializeField]
    private float MovementRadius = 5;
    [SerializeField]
    private float MovementSpeed = 7;
    [SerializeField]
    private EaseType MovementEaseType = EaseType.EaseInOutSine;

    /// <summary>
    /// The starting phase of the oscillation, mirrored to 1 minus this value when ReverseDir is
    /// set.
    /// </summary>
    [SerializeField, Range(0, 1)]
    private float StartMovementDistance;

    [SerializeField]
    private bool ReverseDir;
    [SerializeField]
    private float SpinSpeed;

    [SerializeField]
    private GameObject DroneObj;
    [SerializeField]
    private GameObject LightningObj;

    [SerializeField]
    private bool CanPlaySounds = true;
    [SerializeField]
    private SoundData FlyInSound;

    private const float GizmoSphereSize = 0.5f;
    private const float GizmoCubeSize = 0.4f;

    private TetraDrone[] TetraDroneArray { get; set; }

    private bool IsActive { get; set; }

    public override bool Trigger(Stage stage)
    {
        // AlreadyTriggered limits the spawn to one run; later calls return false.
        if (!AlreadyTriggered)
        {
            IsActive = true;
            AlreadyTriggered = true;


            // Always two slots. A failed spawn leaves a null entry, and the loops below skip it.
            TetraDroneArray = new TetraDrone[2];
            var runnerStage = stage.GetComponent<RunnerStage>();

            if (CanPlaySounds)
                runnerStage.SoundPlayer.PlaySound(FlyInSound);

            for (int i = 0; i < 2; i++)
            {
                var enemyControl = runnerStage.SpawnEnemy(DroneObj, null, false); // don't spawn champions, they can't be hurt from the blasts
                if (enemyControl)
                {
                    var tetraDrone = enemyControl.GetComponent<TetraDrone>();
                    TetraDroneArray[i] = tetraDrone;
                }
            }

            StartCoroutine(RoutineFixedUpdate(runnerStage));
            return true;
        }
        return false;
    }

    private IEnumerator<YieldInstruction> RoutineFixedUpdate(RunnerStage runnerStage)
    {
        // State 0 flies the drones in, and state 1 holds them while the lightning runs.
        int state = 0;

        Vector3 basePos = transform.position;
        float moveDistance = MovementRadius * 2;
        // One sweep covers the full diameter. For example, radius 5 at speed 7 takes 10 / 7 ≈ 1.43
        // seconds.
        float moveDuration = moveDistance / MovementSpeed;

        Quaternion rot = transform.rotation;
        float moveTimer = StartMovementDistance;
        int moveDir = 1;

        if (ReverseDir)
        {
            moveTimer = 1 - StartMovementDistance;
            moveDir = -1;
        }


        // The drones start 22 units further out sideways and 40 units back. The timer counts from
        // 1 down to 0 over 1.4 seconds.
        float droneTravelDistanceX = 22;
        float droneMoveToDestinationDuration = 1.4f;
        float droneMoveToDestinationTime = 1;
        float droneMoveToDestinationProgressX = 1;
        float droneTravelDistanceZ = 40;

        float distanceX = EnemySpacingRadius + droneTravelDistanceX;
        float distanceZ = droneTravelDistanceZ;
        int[] dirOffsetArray = new int[] { -1, 1 };

        CableLightning lightning = null;

        // The eased timer is mapped from 0..1 to -1..1, so the center moves between
        // -MovementRadius and +MovementRadius along the rotated up axis.
        var moveRads = (Calculations.GetEaseValue(moveTimer, MovementEaseType) - 0.5f) * 2;
        Vector3 pos = basePos + rot * Vector3.up * moveRads * MovementRadius;

        while (IsActive)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        // Move Drones to Destination
                        droneMoveToDestinationTime = Mathf.MoveTowards(droneMoveToDestinationTime, 0, Time.deltaTime / droneMoveToDestinationDuration);
                        droneMoveToDestinationProgressX = Calculations.GetEaseValue(droneMoveToDestinationTime, EaseType.EaseInSine);

                        // The side and back offsets shrink with the eased timer as it counts down.
                        distanceX = EnemySpacingRadius + droneMoveToDestinationProgressX * droneTravelDistanceX;

                        var easeProgressZ = Calculations.GetEaseValue(droneMoveToDestinationTime, EaseType.EaseInSine);
                        distanceZ = easeProgressZ * droneTravelDistanceZ;

                        if (Mathf.Approximately(droneMoveToDestinationTime, 0))
                        {
                            // Spawned far from the scene, then placed by UpdateFixed later in the
                            // same step.
                            var lightningObj = Instantiate(LightningObj, new Vector3(0, 10000, 0), Quaternion.identity);
                            lightning = lightningObj.GetComponent<CableLightning>();
                            lightning.InitiateFromTetraDrones(runnerStage, EnemySpacingRadius, CanPlaySounds);
                            StartCoroutine(RoutineLightningFlicker(lightning));
                            state++;
                        }
                        break;
                    case 1:
                        // Fire Lightning
                        break;
                }

                // Only runs when MovementRadius is positive. The timer ping-pongs, reversing
                // direction each time it reaches 0 or 1.
                if (moveDistance > 0)
                {
                    // Move Center Object
                    var moveSpeed = Time.deltaTime / moveDuration;

                    if (moveDir == 1)
                    {
                        moveTimer = Mathf.MoveTowards(moveTimer, 1, moveSpeed);

                        if (Mathf.Approximately(moveTimer, 1))
                            moveDir = -1;
                    }
                    else
                    {
                        moveTimer = Mathf.MoveTowards(moveTimer, 0, moveSpeed);

                        if (Mathf.Approximately(moveTimer, 0))
                            moveDir = 1;
                    }

                    var moveRads2 = (Calculations.GetEaseValue(moveTimer, MovementEaseType) - 0.5f) * 2;

                    pos = basePos + rot * Vector3.up * moveRads2 * MovementRadius;
                }

                // Drone Movement
                for (int i = 0; i < TetraDroneArray.Length; i++)
                {
                    if (TetraDroneArray[i] != null && TetraDroneArray[i].IsAlive)
                    {
                        // Drone i is offset sideways by -distanceX or +distanceX along the rotated
                        // right axis, and pulled back by distanceZ along the rotated forward axis.
                        var dronePos = pos + rot * Vector3.right * dirOffsetArray[i] * distanceX + rot * Vector3.forward * -distanceZ;

                        // The drones spin in opposite directions while flying in, turning by
                        // progress times 360 degrees, which comes to rest as progress falls.
                        var droneRot = Quaternion.AngleAxis(droneMoveToDestinationProgressX * 360 * dirOffsetArray[i], rot * -Vector3.forward);

                        TetraDroneArray[i].LightningDroneUdpate(dronePos, droneRot);
                    }
                }

                var offset = basePos - runnerStage.RoutePosition;
                // Negative when the route position has passed the spawner along the route's right
                // direction; the check below removes everything at -20.
                var distForward = Vector3.Dot(runnerStage.MainRouteData.RightDir, offset);

                // Update Lightning Position
                if (lightning != null)
                    lightning.UpdateFixed(pos, rot, distForward);

                if (distForward < -20)
                {
                    for (int i = 0; i < TetraDroneArray.Length; i++)
                    {
                        if (TetraDroneArray[i] != null && TetraDroneArray[i].IsAlive)
                            TetraDroneArray[i].RemoveInstantly();
                    }

                    if (lightning != null)
                        Destroy(lightning.gameObject, 1);

                    IsActive = false;
                }
            }
            // Yields every physics step, even while the stage cannot update.
            yield return runnerStage.YieldFixedUpdate;
        }
    }

    private IEnumerator<YieldInstruction> RoutineLightningFlicker(CableLightning lightning)
    {
        // The interval is read once, so later changes to it do not affect this loop.
        var yieldFlicker = new WaitForSeconds(lightning.GetInterval);
        while (lightning != null && IsActive)
        {
            yield return yieldFlicker;
            // Checked again because the lightning object can be destroyed during the wait.
            if (lightning != null)
                lightning.TriggerBolt();
        }
    }

    private void OnDrawGizmos()
    {
        // Drawn in local space: orange marks the drone spacing, and green marks the movement range
        // only when that range is positive.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = new Color(1, 0.6f, 0.15f, 0.6f);

        var sphereRadius = Vector3.right * EnemySpacingRadius;
        Gizmos.DrawLine(-sphereRadius, sphereRadius);

        Gizmos.DrawSphere(-sphereRadius, GizmoSphereSize);
        Gizmos.DrawSphere(sphereRadius, GizmoSphereSize);

        if (MovementRadius > 0)
        {
            var cubeRadius = new Vector3(GizmoCubeSize, GizmoCubeSize, GizmoCubeSize);
            var radius = Vector3.up * MovementRadius;
            Gizmos.color = new Color(0.2f, 1, 0.5f, 0.6f);

            Gizmos.DrawLine(-radius, radius);
            Gizmos.DrawCube(-radius, cubeRadius);
            Gizmos.DrawCube(radius, cubeRadius);
        }
    }
}
