/*
 * Carries the player upward on a rigidbody platform until it reaches a surface height.
 * SetPlayerToElevator takes control away from the player and parents them to the stand point. Rise
 * moves the platform each stage fixed-update step with a looping move sound, then runs an optional
 * callback. PlayerTakeOffFromElevator unparents the player and restores their rigidbody. Initiate
 * must be called first, because every player access goes through the stored RunnerStage.
 */
using UnityEngine;
using System.Collections;

public class Elevator : MonoBehaviour
{
    [SerializeField]
    private Rigidbody RB;
    [SerializeField]
    private float RiseSpeed = 1f;
    [SerializeField]
    private Transform SurfaceTrans;
    [SerializeField]
    private Transform MechStandPointTrans;

    [SerializeField]
    private SoundData MoveSound;
    [SerializeField]
    private SoundData EndClickSound;

    #region Properties

    private PlayerControl PlayerControl => this.RunnerStage.PlayerControl;
    private Player Player => this.PlayerControl.Player;
    private RunnerStage RunnerStage { get; set; }

    #endregion

    #region Initiate

    public void Initiate(RunnerStage runnerStage)
    {
        this.RunnerStage = runnerStage;
    }

    #endregion

    /// <summary>
    /// The optional function runs once the platform reaches the surface. With fadeOutSound, the
    /// move sound starts a long fade early instead of a short one at the end.
    /// </summary>
    public void Rise(Function reachedEndFunction = null, bool fadeOutSound = false)
    {
        this.StartCoroutine(this.RoutineRise(reachedEndFunction, fadeOutSound));
    }

    public void SetPlayerToElevator()
    {
        this.PlayerControl.SetPlayerControl(false);
        this.PlayerControl.AutoMovementMode = AutoMovmentMode.NoRigidbody;
        this.Player.PlayerFX.SetEngineMode(EngineMode.Off);
        this.Player.PlayAnimForced(Constants.AnimationStates.Mech.LandLoop, 0f);

        // The player is placed one unit above the stand point.
        this.Player.SetPosition3D(this.MechStandPointTrans.transform.position + Vector3.up * 1f);
        
        // The player's rigidbody is destroyed so physics doesn't fight the parenting.
        // PlayerTakeOffFromElevator restores it through RestoreRB.
        Destroy(this.Player.RB);

        // Prep for positioning
        this.Player.transform.rotation = this.RunnerStage.MainRouteData.RotationRight;

        // Parenting to the stand point makes the player ride along as the platform moves.
        this.Player.transform.SetParent(this.MechStandPointTrans);
    }
    
    private IEnumerator RoutineRise(Function reachedEndFunction, bool fadeOutSound)
    {
        bool rising = true;

        // The target position is tracked separately and applied with MovePosition, so the platform
        // moves as a physics body.
        Vector3 pos = this.transform.position;

        SoundLooper soundLoop = this.RunnerStage.CreateSoundLooper(this.MoveSound, this.transform, true, true);
        soundLoop.FadeIn(0.06f);

        bool hasStartedFadingOutSound = false;
        float distanceTravelled = 0f;
        while (rising)
        {
            if (Stage.CanUpdate)
            {
                float dist = this.RiseSpeed * Time.deltaTime;
                distanceTravelled += dist;
                pos += Vector3.up * dist;

                // After more than 2 units of travel, a 7 second fade starts once.
                if (fadeOutSound && !hasStartedFadingOutSound && distanceTravelled > 2f)
                {
                    hasStartedFadingOutSound = true;
                    soundLoop.FadeOut(7f);
                }

                // Without a surface transform the loop never ends, because nothing else clears
                // rising.
                if (this.SurfaceTrans != null)
                {
                    // This dot product equals the platform's height minus the surface height. With
                    // the surface at y 10 and pos at y 10.3, it gives 0.3, so pos is pulled back
                    // to exactly 10 and rising stops.
                    float overshootDist = Vector3.Dot(this.SurfaceTrans.transform.position - pos, -Vector3.up);
                    if (overshootDist >= 0f)
                    {
                        pos -= Vector3.up * overshootDist;
                        rising = false;
                    }
                }

                this.RB.MovePosition(pos);
            }
            yield return this.RunnerStage.YieldFixedUpdate;
        }

        // Without the early long fade, the loop fades out quickly now that the platform has
        // stopped.
        if (!fadeOutSound)
        {
            soundLoop.FadeOut(0.06f);
        }
        
        if (reachedEndFunction != null)
        {
            // The end click sound plays only when a callback was supplied.
            this.RunnerStage.SoundPlayer.PlaySound(this.EndClickSound);
            reachedEndFunction.Invoke();
        }

    }

    public void PlayerTakeOffFromElevator()
    {
        this.Player.transform.SetParent(null);

        // Important for restoring world space position and rotation
        this.Player.Position3D = this.Player.transform.position;

        this.Player.RestoreRB();

        // Runs last, after the world position and rigidbody are back, before control returns
        // through PlayerControl.
        this.Player.PlayerControl.TakeOffFromElevator();
    }

}
