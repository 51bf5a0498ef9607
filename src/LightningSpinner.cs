/*
 * Spawns a hazard that grows a column of lightning bolts and then spins it about its forward axis
 * while it drifts sideways and eases toward a target height. Initiate places the entity, assigns
 * its axes and the bolt camera, and starts the central particle effect. It then starts three
 * coroutines: one retriggers every bolt on a fixed period, one grows the collider and bolt
 * endpoints over one second, and one moves and rotates the rigidbody each physics step. All three
 * loops end once IsAlive is false. Leaving the active view kills the entity through
 * RemoveInstantly, and death moves the collider out of the hit layers and destroys the object one
 * second later.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.ThunderAndLightning;
using UnityEngine;

public class LightningSpinner : Entity {
    #region Serialized Fields
    // On Awake
    [SerializeField] private PooledPTFX CentralPTFX;
    [SerializeField] private LightningBoltPrefabScript[] BoltArray;
    [SerializeField] private CapsuleCollider CapsuleCollider;
    [SerializeField] private SoundData SpawnSound;
    #endregion

    #region Properties
    /// <summary>
    /// Settable override so Initiate can store the sideways drift direction that RoutineMoveAndSpin
    /// adds to the position every step.
    /// </summary>
    public override Vector3 PersonalRight { get; set; }

    #endregion

    #region Public Functions
    public void Initiate(RunnerStage runnerStage, Vector3 startPos, float targetY, Vector3 up, Vector3 right, Vector3 forward, float startAngle, float spinSpeed, float moveSpeed, EntityFunction outOfViewFunction) {
        Initiate(runnerStage);

        Position3D = startPos;
        transform.position = startPos;
        transform.rotation = Quaternion.AngleAxis(startAngle, PersonalForward);

        // This callback runs when the entity is unregistered; the caller supplies it as the
        // out-of-view handler.
        EntityUnregisteredFunction = outOfViewFunction;
        SoundPlayer.PlaySound(SpawnSound);

        // Set Camera
        foreach (LightningBoltPrefabScript bolt in BoltArray) {
            // Every bolt gets the stage camera before the flicker coroutine first calls Trigger.
            bolt.Camera = runnerStage.CamBase.Cam;
        }

        PersonalUp = up;
        PersonalRight = right;
        PersonalForward = forward;

        CentralPTFX.Go(runnerStage, true);
        StartCoroutine(RoutineLightningFlicker());

        StartCoroutine(RoutineGrow());
        StartCoroutine(RoutineMoveAndSpin(startAngle, spinSpeed, moveSpeed, startPos, targetY));
    }

    private IEnumerator RoutineLightningFlicker() {
        // The wait is built once and reused, so every flicker uses the first bolt's minimum
        // interval. BoltArray must therefore hold at least one bolt, and all bolts fire in step on
        // that one period.
        YieldInstruction yieldFlicker = new WaitForSeconds(BoltArray[0].IntervalRange.Minimum);

        // The wait comes before the trigger, so the first flicker happens one interval after
        // spawn.
        while (IsAlive) {
            yield return yieldFlicker;

            foreach (LightningBoltPrefabScript bolt in BoltArray) {
                bolt.Trigger();
            }
        }
    }

    /// <summary>
    /// Grows the column height from 2 to 10 over growthDuration seconds of unpaused time. For
    /// example, at timer 0.5 the height is Lerp(2, 10, 0.5) = 6. Frames where Stage.CanUpdate is
    /// false do not advance the timer, so a pause stretches the growth.
    /// </summary>
    private IEnumerator RoutineGrow() {
        float timer = 0f;
        float growthDuration = 1f;
        
        float startY = 2f;
        float endY = 10f;

        UpdateSize(startY);

        while (timer < 1f && IsAlive) {
            if (global::Stage.CanUpdate) {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / growthDuration);

                float currentHeight = Mathf.Lerp(startY, endY, timer);

                UpdateSize(currentHeight);
            }

            yield return null;
        }
    }

    /// <summary>
    /// The collider height is set to sizeY, and each bolt's destination is placed at half that
    /// height on local y. At a height of 10, for example, the endpoints sit at y = 5.
    /// </summary>
    private void UpdateSize(float sizeY) {
        CapsuleCollider.height = sizeY;

        float halfSize = sizeY * 0.5f;

        foreach (LightningBoltPrefabScript bolt in BoltArray) {
            bolt.Destination.transform.localPosition = new Vector3(0f, halfSize, 0f);
        }
    }

    /// <summary>
    /// Runs once per fixed update while alive. Each step advances the spin by spinSpeed degrees per
    /// second, rotates the rigidbody about PersonalForward, eases y toward targetY, and slides
    /// along PersonalRight at moveSpeed units per second.
    /// </summary>
    private IEnumerator RoutineMoveAndSpin(float spinAngle, float spinSpeed, float moveSpeed, Vector3 startPos, float targetY) {
        float yMovementVel = 0f;
        float yMovementTime = 0.5f;
        
        while (IsAlive) {
            if (global::Stage.CanUpdate) {
                spinAngle += spinSpeed * Time.deltaTime;

                // Each branch wraps at most one full turn per step, which keeps the angle in [0,
                // 360) for small steps. For example, 365 becomes 5, and -10 (from a negative
                // spinSpeed) becomes 350.
                if (spinAngle >= 360f) {
                    spinAngle -= 360f;
                }
                if (spinAngle < 0f) {
                    spinAngle += 360f;
                }

                RB.MoveRotation(Quaternion.AngleAxis(spinAngle, PersonalForward));

                Vector3 moveVector = Position3D;
                // yMovementVel is passed by ref and carried across iterations, so SmoothDamp keeps
                // its velocity and settles on targetY in roughly 0.5 seconds.
                moveVector.y = Mathf.SmoothDamp(moveVector.y, targetY, ref yMovementVel, yMovementTime);
                moveVector += PersonalRight * moveSpeed * Time.deltaTime;
                // Position3D is written before MovePosition, so the axis update and view check
                // below read the new point.
                Position3D = moveVector;
                RB.MovePosition(Position3D);

                UpdateAxisPosition(PersonalRight, PersonalUp);

                // Check if in view
                CheckIfInView();
            }

            // Resuming on the fixed-update yield keeps the rigidbody moves in step with physics.
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    #endregion

    #region Private Functions
    /// <summary>
    /// Leaving the active view removes the spinner at once rather than leaving it running off
    /// screen.
    /// </summary>
    protected override void SetInActiveView(bool inView) {
        base.SetInActiveView(inView);

        if (!inView) {
            RemoveInstantly();
        }
    }

    protected override void RunDeathAction(DamageData damageData) {
        base.RunDeathAction(damageData);

        // Stopping the central effect and destroying the object only after one second leaves the
        // column visible briefly after death.
        CentralPTFX.Stop();

        // Set the layer so that we cant take damage or hit things
        CapsuleCollider.gameObject.layer = Constants.Layers.Default;

        Destroy(gameObject, 1f);
    }

    public override void RemoveInstantly() {
        // An empty DamageData is passed, so removal goes through the same death path as being
        // killed.
        Kill(new DamageData());
    }

    #endregion
}
