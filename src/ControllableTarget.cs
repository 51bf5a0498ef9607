/*
 * Drives an on-screen aiming reticle. Initiate prepares the child images, hides everything and
 * sets a small base scale. SetupMissileTarget must run before any input so the stage and world
 * canvas are known. ReceiveDirectionalInput moves a target position, clamps it and eases the world
 * canvas camera offset toward it, while Activate shows or hides the reticle with fades, an
 * optional sound and the overridable RoutineUpdate.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class ControllableTarget : UIImage
{
    [SerializeField]
    private float MoveSpeed = 20.0f;

    private Vector2 _TargetPosition;

    private RunnerStage RunnerStage { get; set; }
    private WorldCanvas WorldCanvas { get; set; }

    public Vector2 TargetPosition { get { return _TargetPosition; } set { _TargetPosition = value; } }

    [SerializeField]
    protected UIImage InnerRingImage;

    [SerializeField]
    protected UIImage CentreImage;

    [SerializeField]
    protected UIImage[] ImageArray;

    [SerializeField]
    private SoundData ActivationSound;

    /// <summary>
    /// Read through RunnerStage, so it is only valid after SetupMissileTarget has run.
    /// </summary>
    private ScreenController ScreenController { get { return RunnerStage.ScreenController; } }

    private bool UseScreenRectClamp { get; set; }
    private Vector2 CustomScreenSize { get; set; }

    private const float BaseScale = 0.02f;

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        foreach(var image in ImageArray)
        {
            image.Initiate(uiSystem);
        }

        IsVisible = false;
        transform.localScale = new Vector3(BaseScale, BaseScale, BaseScale);
    }

    protected override void SetVisibilty(bool com)
    {
        base.SetVisibilty(com);

        foreach(var image in ImageArray)
        {
            image.IsVisible = com;
        }
    }

    public void SetupMissileTarget(RunnerStage runnerStage, WorldCanvas worldCanvas, bool useScreenRectClamp, Vector2 customScreenSize)
    {
        RunnerStage = runnerStage;
        WorldCanvas = worldCanvas;
        UseScreenRectClamp = useScreenRectClamp;
        CustomScreenSize = customScreenSize;
    }

    public void ReceiveDirectionalInput(Vector2 dir)
    {
        // Movement is in units per unscaled second: full input (1, 0) at speed 20 with a 0.05
        // second frame adds 1 to x.
        TargetPosition += dir * MoveSpeed * Time.unscaledDeltaTime;

        float clampedX = 0.0f, clampedY = 0.0f;

        if(UseScreenRectClamp)
        {
            clampedX = Mathf.Clamp(TargetPosition.x, ScreenController.ScreenRect.xMin, ScreenController.ScreenRect.xMax);
            clampedY = Mathf.Clamp(TargetPosition.y, ScreenController.ScreenRect.yMin, ScreenController.ScreenRect.yMax);
        }
        else
        {
            // The custom size is a half-extent around the origin: a size of (10, 5) keeps x within
            // -10 to 10 and y within -5 to 5.
            clampedX = Mathf.Clamp(TargetPosition.x, -CustomScreenSize.x, CustomScreenSize.x);
            clampedY = Mathf.Clamp(TargetPosition.y, -CustomScreenSize.y, CustomScreenSize.y);
        }

        TargetPosition = new Vector2(clampedX, clampedY);

        // Vector2.Lerp clamps its factor at 1, so with frames of 1/30 second or longer the offset
        // lands on the target at once; shorter frames make it ease in.
        WorldCanvas.CameraOffset = Vector2.Lerp(WorldCanvas.CameraOffset, TargetPosition, Time.unscaledDeltaTime * 30.0f);
    }

    public void ForcePosition(Vector2 position)
    {
        // Unlike ReceiveDirectionalInput, this skips clamping and easing, so the camera snaps
        // straight to the given position.
        TargetPosition = position;

        WorldCanvas.CameraOffset = position;
        WorldCanvas.ForceUpdatePosition(position);
    }

    public void Activate(bool com)
    {
        float duration = 0.11f;

        if(com)
        {
            IsVisible = true;
            FadeIn(duration);
    
            if(ActivationSound != null)
            {
                SoundPlayer.PlayUISound(ActivationSound);
            }

            foreach(var image in ImageArray)
            {
                image.FadeIn(duration);
            }

            float scaleAmount = 0.07f;
            Vector2 baseScale = new Vector2(BaseScale, BaseScale);
            Grow(new Vector2(scaleAmount, scaleAmount), baseScale, duration);

            StartCoroutine(RoutineUpdate());
        }
        else
        {
            FadeOut(duration, false);

            foreach(var image in ImageArray)
            {
                image.FadeOut(duration, false);
            }
        }
    }

    protected virtual IEnumerator RoutineUpdate()
    {
        yield return null;
    }

}
