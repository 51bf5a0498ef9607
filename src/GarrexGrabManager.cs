/*
 * Runs a claw grab: Go picks a grab point and animation from the claw slot, then starts a
 * coroutine that pins the target to that point while steering a cinematic camera, plus, for a
 * player target, a button-mash coroutine that can break free. Both coroutines stop on the shared
 * IsGrabbing flag, so whichever ends the grab first also ends the other. Success comes when the
 * grab counter reaches 1, failure when the player's mash force reaches 1.
 */
using System.Collections;
using UnityEngine;

public class GarrexGrabManager : MonoBehaviour
{

    [SerializeField]
    public Transform[] GrabPointTransArray;

    [SerializeField]
    private Character Parent;


    private RunnerStage RunnerStage
    {
        get
        {
            return Parent.RunnerStage;
        }
    }


    private CamMotionModule CM
    {
        get
        {
            return RunnerStage.CamStage.CinematicModule;
        }
    }


    private Player Player
    {
        get
        {
            return RunnerStage.Player;
        }
    }

    private Transform ChosenGrabPointTrans
    {
        get;
        set;
    }

    private FunctionFloat UpdateGrabTimeFunction
    {
        get;
        set;
    }

    private CharacterFunction GrabSuccessFunction
    {
        get;
        set;
    }

    private Function GrabFailFunction
    {
        get;
        set;
    }

    private bool IsGrabbing
    {
        get;
        set;
    }


    /// <summary>
    /// clawSlot indexes GrabPointTransArray, so it must lie within its length; slot 0 plays the
    /// left claw animation and every other slot the right. The delegates are stored before the
    /// coroutines start because both coroutines call them.
    /// </summary>
    public void Go(int clawSlot, Character grabTarget, FunctionFloat updateGrabTimeFunction, CharacterFunction grabSuccessFunction, Function grabFailFunction)
    {
        float grabPullDuration = 0.15f;
        IsGrabbing = true;
        UpdateGrabTimeFunction = updateGrabTimeFunction;
        GrabSuccessFunction = grabSuccessFunction;
        GrabFailFunction = grabFailFunction;

        ChosenGrabPointTrans = GrabPointTransArray[clawSlot];

        if (clawSlot == 0)
        {
            Parent.PlayAnim(Constants.AnimationStates.Mech.ClawGrabL, grabPullDuration);
        }
        else
        {
            Parent.PlayAnim(Constants.AnimationStates.Mech.ClawGrabR, grabPullDuration);
        }


        // Only a player target gets the escape routine, so any other grab ends only when the grab
        // counter completes.
        if (grabTarget.IsPlayer)
        {
            StartCoroutine(RoutineInput());
        }
        StartCoroutine(RoutineGrabbed(grabTarget));
        grabTarget.BecomeGrabbed();
    }


    /// <summary>
    /// Camera focus sits ahead of the parent along its forward axis: 2 units at progress 0, closing
    /// to 1 unit at progress 1.
    /// </summary>
    private Vector3 LockCentre(float grabCounter)
    {
        return Parent.Position3D + (Parent.transform.forward * (2f - grabCounter));
    }


    /// <summary>
    /// Yaw goes from 15 to 25 degrees with its sign set by FacingDir, and pitch from 0 to -40
    /// degrees, both composed onto the main route's rotation.
    /// </summary>
    private Quaternion LockRotation(float grabCounter)
    {
        float rotY = Mathf.Lerp(15f, 25f, grabCounter) * -Parent.FacingDir;
        float rotX = Mathf.Lerp(0f, -40f, grabCounter);
        return RunnerStage.MainRouteData.Rotation * Quaternion.AngleAxis(rotY, Vector3.up) * Quaternion.AngleAxis(rotX, Vector3.right);
    }


    private float LockDepth(float grabCounter)
    {
        return Mathf.Lerp(4.5f, 3f, grabCounter);
    }


    private IEnumerator RoutineInput()
    {
        PlayerInputManager inputManager = RunnerStage.InputManager;

        // Starting at the 0.04-second gate lets the first press count at once; each counted press
        // resets the counter, so at most one press counts per 0.04 seconds.
        float counter = 0.04f;

        float force = 0f;
        float forcePerPress = 0f;
        // Presses needed are 1/forcePerPress rounded up: Easy 0.065 needs 16, Normal 0.055 needs
        // 19, Hard 0.045 needs 23. Any other difficulty leaves the per-press force at 0.
        switch (RunnerStage.CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                forcePerPress = 0.065f;
                break;
            case DifficultyType.Normal:
                forcePerPress = 0.055f;
                break;
            case DifficultyType.Hard:
                forcePerPress = 0.045f;
                break;
        }


        while (IsGrabbing)
        {

            if (Stage.CanUpdate)
            {
                counter += Time.deltaTime;
                if (counter >= 0.04f)
                {
                    if (inputManager.AttackWasPressed && Player.IsAlive)
                    {
                        counter = 0f;
                        force = Mathf.MoveTowards(force, 1f, forcePerPress);
                        Player.PlayerFX.UpdateCoreLight(force);
                        // MoveTowards stops exactly at 1, so this fires on the final press;
                        // clearing IsGrabbing also ends RoutineGrabbed before it can call the
                        // success delegate.
                        if (Mathf.Approximately(force, 1f))
                        {
                            IsGrabbing = false;
                            Player.EscapedFromGrab();
                            GrabFailFunction();
                            RunnerStage.CamStage.ShiftWeightToCinematicCam(false, 1.4f);
                        }
                    }
                }
            }

            yield return null;
        }
        Player.PlayerFX.SwitchOffCoreLight();
    }


    private IEnumerator RoutineGrabbed(Character grabTarget)
    {
        // The camera is snapped to the progress-0 framing before its weight blends toward the
        // cinematic camera, so the blend starts from that framing.
        RunnerStage.CamStage.StartCinematicCamUpdate();
        CM.ForceDepth(LockDepth(0f));
        CM.ForceRotationAndTarget(LockRotation(0f));
        CM.ForcePosition(CM.GetPositionFromFocusPoint(LockCentre(0f)));
        CM.ForceFOV(65f);

        RunnerStage.CamStage.ShiftWeightToCinematicCam(true, 0.6f);

        float targetPosLerpTime = 0f;
        float targetLerpDuration = 0.18f;

        float vibrationTime = 0f;
        float vibrationDuration = 0.03f;
        float vibrationTarget = 1f;
        float vibrationVolume = 0.021f;

        float grabCounter = 0f;
        // The grab counter rises linearly from 0 to 1 over this many seconds: 6 for the player, 10
        // for any other target.
        float grabDuration = 6f;
        if (!grabTarget.IsPlayer)
        {
            grabDuration = 10f;
        }


        Vector3 targetPosStart = grabTarget.Position3D;
        Quaternion targetRotStart = grabTarget.Rotation;
        while (IsGrabbing && grabCounter < 1f)
        {
            if (Stage.CanUpdate)
            {
                // The vibration value sweeps between +1 and -1 at one unit per 0.03 seconds and
                // reverses on arrival, so a full swing takes 0.06 seconds; scaled by 0.021 it
                // jitters the grab time reported below, while the camera uses the eased counter
                // without jitter.
                vibrationTime = Mathf.MoveTowards(vibrationTime, vibrationTarget, Time.deltaTime / vibrationDuration);
                if (Mathf.Approximately(vibrationTime, vibrationTarget))
                {
                    vibrationTarget = -vibrationTarget;
                }

                float grabVibration = vibrationVolume * vibrationTime;
                grabCounter = Mathf.MoveTowards(grabCounter, 1f, Time.deltaTime / grabDuration);
                float currentGrabCounter = Calculations.GetEaseValue(grabCounter, EaseType.EaseInOutSine);

                UpdateGrabTimeFunction(Mathf.Clamp(grabCounter + grabVibration, 0f, 1f));

                Vector3 posToMove = Vector3.zero;
                Quaternion rotToSet = Quaternion.identity;
                // For the first 0.18 seconds the target blends from its starting pose to the grab
                // point; after that it follows the grab point each step.
                if(targetPosLerpTime < 1f)
                {
                    targetPosLerpTime = Mathf.MoveTowards(targetPosLerpTime, 1f, Time.deltaTime / targetLerpDuration);

                    posToMove = Vector3.Lerp(targetPosStart, ChosenGrabPointTrans.position, targetPosLerpTime);
                    rotToSet = Quaternion.Slerp(targetRotStart, ChosenGrabPointTrans.rotation, targetPosLerpTime);
                }
                else
                {
                    posToMove = ChosenGrabPointTrans.position;
                    rotToSet = ChosenGrabPointTrans.rotation;
                }


                Vector3 finalPos = posToMove;

                grabTarget.Position3D = finalPos;
                grabTarget.Rotation = rotToSet;
                grabTarget.RB.MovePosition(posToMove);
                grabTarget.RB.MoveRotation(rotToSet);


                CM.ForceDepth(LockDepth(currentGrabCounter));
                CM.ForceRotationAndTarget(LockRotation(currentGrabCounter));
                CM.ForcePosition(CM.GetPositionFromFocusPoint(LockCentre(currentGrabCounter)));
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
        // IsGrabbing is still set only if the counter reached 1 without an escape, so this is the
        // success path; clearing the flag also stops RoutineInput.
        if (IsGrabbing)
        {
            GrabSuccessFunction(grabTarget);
            IsGrabbing = false;
        }
    }
}
