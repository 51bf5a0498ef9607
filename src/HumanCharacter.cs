/*
 * Extends Character with scripted walking and turning driven by coroutines, plus cycling footstep
 * sounds. MoveTo walks the rigidbody in a straight line at MoveSpeed while easing the facing
 * toward the walk direction, then switches to idle, fires the callback and can turn to a final
 * facing. RotateToFaceDir either snaps or eases the rotation over a duration. Both paths write
 * Rotation, RotationTarget and the rigidbody together so the three stay in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HumanCharacter : Character
{
    [SerializeField] float MoveSpeed = 2;

    [SerializeField] SoundData[] FootstepSoundArray;

    int FootstepCurrent { get; set; }

    protected Quaternion RotationTarget { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // Seeds the stored rotation and the target from the placed transform so the first move or
        // turn starts from where the character stands.
        Rotation = transform.rotation;
        RotationTarget = Rotation;
    }

    public void MoveTo(Vector3 destination, bool turnsAtTheEnd, Vector3 facingDirFinish, Function reachedDestinationFunction)
    {
        StartCoroutine(RoutineMoveTo(destination, turnsAtTheEnd, facingDirFinish, reachedDestinationFunction));
    }

    public void RotateToFaceDir(Quaternion rotTarget, float duration)
    {
        // A zero or negative duration snaps straight to the target, which also keeps the coroutine
        // from dividing by zero.
        if (duration > 0)
        {
            StartCoroutine(RoutineRotateToFaceDir(rotTarget, duration));
        }
        else
        {
            Rotation = rotTarget;
            RotationTarget = rotTarget;

            transform.rotation = Rotation;
        }
    }

    System.Collections.IEnumerator RoutineRotateToFaceDir(Quaternion rotTarget, float duration)
    {
        float timer = 0;
        var rotStart = Rotation;

        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);

                // Easing the 0..1 timer makes the turn start and end slowly; with a duration of
                // 0.5 the timer advances by twice the frame delta each step.
                var t = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                Rotation = Quaternion.Slerp(rotStart, rotTarget, t);
                RotationTarget = Rotation;

                RB.MoveRotation(Rotation);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    System.Collections.IEnumerator RoutineMoveTo(Vector3 destination, bool turnsAtTheEnd, Vector3 facingDirFinish, Function reachedDestinationFunction)
    {
        var startPoint = transform.position;
        var distance = Vector3.Distance(startPoint, destination);

        // Travel time follows from distance, e.g. 6 units at the default speed of 2 takes 3
        // seconds; a zero distance makes the step below infinite, so MoveTowards lands on 1 after
        // one step.
        var moveDuration = distance / MoveSpeed;

        var dirToGo = Calculations.GetFlattenedDirBetween2Vectors(startPoint, destination);
        RotationTarget = Quaternion.LookRotation(dirToGo);

        PlayAnim(Constants.AnimationStates.Walk, 0.25f);

        float timer = 0;
        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / moveDuration);

                // Position is interpolated from the fixed start point by the linear timer, so
                // speed is constant over the walk.
                Position3D = Vector3.Lerp(startPoint, destination, timer);
                RB.MovePosition(Position3D);

                // Closes a fraction of the remaining angle each step instead of turning at a fixed
                // rate, so the turn slows as it nears the walk direction.
                Rotation = Quaternion.Slerp(Rotation, RotationTarget, Time.deltaTime * 9);
                RB.MoveRotation(Rotation);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        PlayAnim(Constants.AnimationStates.Idle, 0.25f);

        // The callback runs after the walk ends but before any final turn.
        reachedDestinationFunction?.Invoke();

        if (turnsAtTheEnd)
        {
            float turnSpeed = 150;

            RotationTarget = Quaternion.LookRotation(facingDirFinish);
            timer = 0;

            // At 150 degrees per second over two seconds the turn can cover up to 300 degrees,
            // more than any rotation needs, so the facing settles on RotationTarget before the
            // loop ends.
            var turnDuration = 2;

            while (timer < turnDuration)
            {
                if (Stage.CanUpdate)
                {
                    timer += Time.deltaTime;

                    Rotation = Quaternion.RotateTowards(Rotation, RotationTarget, Time.deltaTime * turnSpeed);
                    RB.MoveRotation(Rotation);
                }

                yield return RunnerStage.YieldFixedUpdate;
            }
        }
    }

    public override void AE_Footstep(int i)
    {
        SoundPlayer.PlaySound(FootstepSoundArray[FootstepCurrent]);

        FootstepCurrent++;
        // Cycles through the sounds in order, e.g. with three clips: 0, 1, 2, 0.
        if (FootstepCurrent == FootstepSoundArray.Length)
        {
            FootstepCurrent = 0;
        }
    }
}
