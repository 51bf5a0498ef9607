/*
 * Scripts a ship used in cutscenes. It can arrive at lightspeed and smash through a megaship,
 * glide between two points, open and close its hatch while the player warps aboard, and fly off in
 * an ending sequence. Initiate must be called before any other method, because every routine uses
 * RunnerStage, the particle effects and the engine sound loop that it sets up. Each routine is a
 * coroutine that only advances while Stage.CanUpdate is true. RoutineOpenHatch is shared by the
 * opening and ending sequences to animate both flaps.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.Security.AccessControl;
using System.Collections.Generic;
using TMPro;

public class Wolfship : MonoBehaviour
{
    #region SERIALIZED FIELDS

    [SerializeField] private Rigidbody RB;
    [SerializeField] public Transform PlayerSpawnPoint;
    [SerializeField] private SoundData HatchOpenSound;
    [SerializeField] private PooledPTFX PlayerWarpPTFX;
    [SerializeField] private PooledPTFX JetEnginePTFX;
    [SerializeField] private Transform HatchFlapL;
    [SerializeField] private Transform HatchFlapR;
    [SerializeField] private SoundData TherionWarpInSound;
    [SerializeField] private SoundData EngineSound;
    [SerializeField] private MeshFX MeshFX;
    [SerializeField] private Collider TerrainCollision;
    [SerializeField] private CircularMotionModule CircularMotion;

    #endregion

    #region PROPERTIES

    private RunnerStage RunnerStage { get; set; }
    private SoundLooper JetEngineLoop { get; set; }

    #endregion

    /// <summary>
    /// The mesh starts hidden. The engine loop is created once here, and the flight routines fade
    /// it in and out.
    /// </summary>
    public void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
        PlayerWarpPTFX.Initiate(null, runnerStage);
        JetEnginePTFX.Initiate(null, runnerStage);
        MeshFX.Initiate(RunnerStage.ReferenceHolder);
        MeshFX.IsVisible = false;
        JetEngineLoop = runnerStage.CreateSoundLooper(EngineSound, transform, false, true, false);
    }

    /// <summary>
    /// Interpolation is switched off while the transform jumps, so the body does not slide over
    /// from its previous spot, and it is restored afterwards.
    /// </summary>
    public void SetPosition(Vector3 pos)
    {
        RB.interpolation = RigidbodyInterpolation.None;
        transform.position = pos;
        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    public void OpenHatch()
    {
        RunnerStage.SoundPlayer.PlaySound(HatchOpenSound);
        PlayerWarpPTFX.Go(RunnerStage, true);
        StartCoroutine(RoutineOpenHatch(true));
        StartCoroutine(RoutineWarpTime());
    }

    /// <summary>
    /// The warp sound plays 0.3 seconds after the hatch opens, and the warp particles stop 1.5
    /// seconds in.
    /// </summary>
    private System.Collections.IEnumerator RoutineWarpTime()
    {
        yield return new WaitForSeconds(0.3f);
        RunnerStage.SoundPlayer.PlaySound(TherionWarpInSound);
        yield return new WaitForSeconds(1.2f);
        PlayerWarpPTFX.Stop(0.2f);
    }

    /// <summary>
    /// Animates both flaps over 0.7 seconds, mirrored around local z: halfway through, the left
    /// flap is at -52.5 degrees and the right at 52.5. When open is false, t runs from 1 to 0 and
    /// closes the flaps from 105 degrees back to 0.
    /// </summary>
    private System.Collections.IEnumerator RoutineOpenHatch(bool open)
    {
        float timer = 0.0f;
        float duration = 0.7f;
        float openAngle = 105.0f;

        while (timer < 1.0f)
        {
            if (Stage.CanUpdate)
            {
                // MoveTowards stops exactly on 1, so the loop ends right after the final pose is
                // set.
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / duration);
                float t = timer;
                if (!open) t = 1.0f - timer;
                float angle = t * openAngle;
                HatchFlapL.transform.localEulerAngles = new Vector3(0.0f, 0.0f, -angle);
                HatchFlapR.transform.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
            }
            yield return null;
        }
    }

    public void StopFX()
    {
        PlayerWarpPTFX.Stop(0.2f);
    }

    public void MoveTo(Vector3 fromPos, Vector3 toPos)
    {
        StartCoroutine(RoutineMoveTo(fromPos, toPos));
    }

    System.Collections.IEnumerator RoutineMoveTo(Vector3 fromPos, Vector3 toPos)
    {
        float timer = 0.0f;
        float padSpeed = 8.0f;
        float distanceFromPadToStart = Vector3.Distance(fromPos, toPos);
        float duration = distanceFromPadToStart / padSpeed;
        duration = 4.0f;
        while (timer < 1.0f)
        {
            if (Stage.CanUpdate)
            {
                // The position follows the straight line, eased by EaseOutQuad. The jet particles
                // stop after the end is reached.
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / duration);
                float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseOutQuad);
                Vector3 nextPos = Vector3.Lerp(fromPos, toPos, easeValue);
                RB.MovePosition(nextPos);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
        JetEnginePTFX.Stop(0.2f);
    }

    /// <summary>
    /// TerrainCollision is enabled for the entry, and the routine disables it again when it
    /// finishes.
    /// </summary>
    public void LightSpeedIn(Vector3 appearPoint, Vector3 slowDownPoint, Vector3 targetPos, GameObject cameraObj, MegashipIntro megaship)
    {
        TerrainCollision.gameObject.SetActive(true);
        StartCoroutine(RoutineLightSpeedIn(appearPoint, slowDownPoint, targetPos, cameraObj, megaship));
    }

    /// <summary>
    /// State 0 moves linearly from startPos to slowDownPoint in 1.35 seconds. State 1 eases to
    /// targetPos over 2.5 seconds while it checks the distance to the megaship. Each state ends
    /// when its timer reaches exactly 1, which MoveTowards guarantees.
    /// </summary>
    private System.Collections.IEnumerator RoutineLightSpeedIn(Vector3 startPos, Vector3 slowDownPoint, Vector3 targetPos, GameObject cameraObj, MegashipIntro megaship)
    {
        MeshFX.SetEmissionColour(Color.white);
        Vector3 forward = transform.forward;
        RB.interpolation = RigidbodyInterpolation.None;
        Vector3 pos = startPos;
        Vector3 curveOffset = Vector3.zero;
        transform.position = pos;
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        MeshFX.IsVisible = true;

        float timer = 0.0f;
        float lightspeedDuration = 1.35f;
        float slowDownDuration = 2.5f;
        int state = 0;
        bool hasStartedFading = false;
        float smashThroughCameraChangeDuration = 1.9f;
        // Captures the camera's position, rotation and field of view as they are when the routine
        // starts. The camera later transitions to this captured pose as the ship nears the
        // megaship.
        CamTargetPointData smashThroughShipCamera = new CamTargetPointData(cameraObj.transform.position, 0.0f, cameraObj.transform.rotation, cameraObj.GetComponent<Camera>().fieldOfView, smashThroughCameraChangeDuration);
        int smashThroughState = 0;

        while (state < 2)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0: //Lightspeed up to a certain area
                        {
                            timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / lightspeedDuration);
                            pos = Vector3.Lerp(startPos, slowDownPoint, timer);

                            // At 60 percent, about 0.81 seconds in, the emission fades from white
                            // to black, the jets start and circular motion is enabled.
                            // hasStartedFading makes this happen only once.
                            if (!hasStartedFading && timer > 0.6f)
                            {
                                MeshFX.FadeEmissionColour(Color.white, Color.black, 1.0f);
                                JetEnginePTFX.Go(RunnerStage, true);
                                CircularMotion.EnableCircularMotion(1.0f, 0.75f);
                                hasStartedFading = true;
                            }

                            if (Mathf.Approximately(timer, 1.0f))
                            {
                                timer = 0.0f;
                                state++;
                            }
                        }
                        break;

                    case 1: //Slow down and spiral into planet
                        {
                            timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / slowDownDuration);
                            float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseOutQuad);
                            pos = Vector3.Lerp(slowDownPoint, targetPos, easeValue);

                            // Distance is measured along z only. The sub-states fire in order:
                            // under 22 units the engine loop fades in and the 1.9 second camera
                            // transition starts, and under 9.5 units megaship.Smashed is called.
                            // If one step crosses both thresholds, Smashed still waits until the
                            // next step.
                            if (smashThroughState < 2)
                            {
                                float distanceToMegaship = Mathf.Abs(pos.z - megaship.transform.position.z);
                                switch (smashThroughState)
                                {
                                    case 0:
                                        {
                                            if (distanceToMegaship < 22.0f)
                                            {
                                                JetEngineLoop.FadeIn(1.2f);
                                                RunnerStage.CamStage.TransitionToCamTarget(smashThroughShipCamera, smashThroughCameraChangeDuration, EaseType.EaseInOutSine);
                                                smashThroughState++;
                                            }
                                        }
                                        break;

                                    case 1:
                                        {
                                            if (distanceToMegaship < 9.5f)
                                            {
                                                megaship.Smashed();
                                                smashThroughState++;
                                            }
                                        }
                                        break;
                                }
                            }

                            // On arrival the jets stop and the engine loop fades out, and state 2
                            // ends the loop.
                            if (Mathf.Approximately(timer, 1.0f))
                            {
                                JetEnginePTFX.Stop(0.4f);
                                JetEngineLoop.FadeOut(0.5f);
                                timer = 0.0f;
                                state++;
                            }
                        }
                        break;
                }

                // On every updated step the circular offset is added on top of the path position.
                // It uses world up and the forward direction captured at the start.
                curveOffset = CircularMotion.UpdateCircularMotion(Vector3.up, forward);
                RB.MovePosition(pos + curveOffset);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
        TerrainCollision.gameObject.SetActive(false);
    }

    public void ET_Remove()
    {
        Destroy(gameObject);
    }

    public void SetEndingPosition(DragonBattleManager battleManager, Transform targetPointTrans)
    {
        StartCoroutine(RoutineEndingMovement(battleManager, targetPointTrans));
    }

    /// <summary>
    /// Starts 30 units along -right from a point 3.2 above targetPointTrans, facing 90 degrees of
    /// yaw, and eases in over 5.25 seconds while the engine sound fades in over the same time.
    /// After a 2 second pause the hatch opens and the player is walked to PlayerSpawnPoint. The
    /// hatch then closes and the ship flies off.
    /// </summary>
    private System.Collections.IEnumerator RoutineEndingMovement(DragonBattleManager battleManager, Transform targetPointTrans)
    {
        RB.interpolation = RigidbodyInterpolation.None;
        Vector3 targetPoint = targetPointTrans.transform.position + Vector3.up * 3.2f;
        Vector3 startPoint = targetPoint - targetPointTrans.transform.right * 30.0f;
        transform.position = startPoint;
        transform.localEulerAngles = new Vector3(0.0f, 90.0f, 0.0f);
        RB.interpolation = RigidbodyInterpolation.Interpolate;
        MeshFX.IsVisible = true;
        JetEnginePTFX.Go(this.RunnerStage, true);

        float timer = 0.0f;
        float duration = 5.25f;
        JetEngineLoop.FadeIn(duration);

        while (timer < 1.0f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / duration);
                float valueEase = Calculations.GetEaseValue(timer, EaseType.EaseOutQuad);
                RB.MovePosition(Vector3.Lerp(startPoint, targetPoint, valueEase));
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
        JetEnginePTFX.Stop(0.2f);
        JetEngineLoop.FadeOut(0.5f);

        yield return new WaitForSeconds(2.0f);

        //Player steps into Wolfship
        RunnerStage.SoundPlayer.PlaySound(HatchOpenSound);
        PlayerWarpPTFX.Go(RunnerStage, true);
        StartCoroutine(RoutineOpenHatch(true));
        yield return new WaitForSeconds(1.0f);

        // PlayerReachedInside, which hides the player, is passed in the move data as its callback.
        RunnerStage.PlayerControl.MoveToDestination(new PlayerMoveToDestinationData(PlayerSpawnPoint.gameObject, Vector2.zero, MovementEventSpeedType.VerySlow, MovementEventAxisType.All, PlayerReachedInside, false), false);
        RunnerStage.Player.PlayAnimForced(Constants.AnimationStates.Enemy.Rise, 0.2f);
        RunnerStage.SoundPlayer.PlaySound(TherionWarpInSound);
        battleManager.EndingLookUpAtWolfship();
        yield return new WaitForSeconds(0.8f);
        RunnerStage.Player.PlayerFX.SetEngineMode(EngineMode.Off);
        yield return new WaitForSeconds(0.7f);
        PlayerWarpPTFX.Stop(0.2f);
        StartCoroutine(RoutineOpenHatch(false));
        yield return new WaitForSeconds(1.5f);

        //Ship flies off
        battleManager.EndingWolfshipFlyAway();
        JetEnginePTFX.Go(this.RunnerStage, true);
        JetEngineLoop.FadeIn(0.3f);
        // Speed rises by 2 units per second each second and reaches topSpeed 10 after 5 seconds.
        // One second into the flight, the engine loop begins a 7 second fade-out.
        float speed = 0.0f;
        float acc = 2.0f;
        float topSpeed = 10.0f;
        Vector3 pos = transform.position;
        timer = 0.0f;
        bool hasStartedFadingOutEngine = false;

        // This loop has no exit. It runs until the coroutine is stopped or the GameObject is
        // destroyed, for example through ET_Remove.
        while (true)
        {
            if (Stage.CanUpdate)
            {
                if (!hasStartedFadingOutEngine)
                {
                    timer += Time.deltaTime;
                    if (timer >= 1.0f)
                    {
                        hasStartedFadingOutEngine = true;
                        JetEngineLoop.FadeOut(7.0f);
                    }
                }
                speed = Mathf.MoveTowards(speed, topSpeed, Time.deltaTime * acc);
                pos += transform.forward * speed * Time.deltaTime;
                RB.MovePosition(pos);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    private void PlayerReachedInside()
    {
        RunnerStage.Player.IsVisible = false;
    }
}
