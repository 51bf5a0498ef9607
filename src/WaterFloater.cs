/*
 * Makes a rigidbody bob vertically and rock about the forward axis while it is in active view.
 * Both motions come from a shared timer, eased with a sine curve. The base pose is captured
 * whenever it becomes active in view, and the motion is applied relative to that pose. The rocking
 * is read with a phase shift of 0.75 from the bob.
 */
using System.Collections;
using UnityEngine;

public class WaterFloater : RouteDependant {

    [SerializeField] private Rigidbody RB;
    [SerializeField] private UniversalTimer UniversalTimer;
    [SerializeField] private float Radius = 5;
    [SerializeField, Range(0, 2)] private float TimerOffset;
    [SerializeField] private float BobHeight = 0.5f;
    [SerializeField] private float BobAngle = 3;

    private const float RotationTimeOffset = 0.75f;

    private Vector3 BasePosition { get; set; }
    private Quaternion BaseRotation { get; set; }

    /// <summary>
    /// The view check uses the configurable Radius, 5 by default.
    /// </summary>
    protected override float ViewRadius {
        get {
            return Radius;
        }
    }

    public override void Initiate(RunnerStage runnerStage) {
        base.Initiate(runnerStage);

    }

    protected override void BecameInActiveRoute(bool inView, bool isInstant) {
        base.BecameInActiveRoute(inView, isInstant);

        if (inView) {
            // Captured on each entry, so bobbing stays relative to where the object is at that
            // moment.
            BasePosition = transform.position;
            BaseRotation = transform.rotation;
        }
    }

    protected override void SetInActiveView(bool inActiveView) {
        if (inActiveView) {
            // A coroutine starts on each true call and ends once IsInActiveView turns false.
            StartCoroutine(RoutineUpdate());
        }
    }

    private IEnumerator RoutineUpdate() {
        while (IsInActiveView) {
            if (Stage.CanUpdate) {
                float easedCounter = Calculations.GetMotionTime(UniversalTimer.GetCounterFromOffset(TimerOffset), EaseType.EaseInOutSine);
                // The rise is the eased counter times BobHeight. An eased value of 0.5 with the
                // default 0.5 gives 0.25 units.
                RB.MovePosition(BasePosition + (Vector3.up * easedCounter * BobHeight));

                // The extra 0.75 shifts the rocking phase, so the tilt peaks at a different moment
                // from the height.
                float rotEasedCounter = Calculations.GetMotionTime(UniversalTimer.GetCounterFromOffset(TimerOffset + RotationTimeOffset), EaseType.EaseInOutSine);
                RB.MoveRotation(BaseRotation * Quaternion.AngleAxis(rotEasedCounter * BobAngle, Vector3.forward));
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }
}
