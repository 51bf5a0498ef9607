/*
 * Base for UI elements on a RectTransform, covering placement, shaking, eased moves, fades, scale
 * tweens, following a world object and visibility. Move, fade and grow each run as a coroutine
 * started by name, so a new request of one kind stops the running one of that kind, while
 * different kinds run side by side. Subclasses override SetVisibilty and UpdateAlpha to apply
 * IsVisible and Alpha to their graphics; the base versions do nothing. Initiate must run first,
 * since UISystem backs the sound properties and FollowTarget. Shaking writes ShakeCentre plus the
 * shake offset, so Shake and FollowTarget both keep ShakeCentre current.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIElement : MonoBehaviour
{
    public UISystem UISystem { get; set; }
    public RectTransform RectTransform;

    [SerializeField]
    protected Shaker Shaker;

    /// <summary>
    /// Reached through UISystem.Stage, so it is only usable after Initiate.
    /// </summary>
    protected SoundPlayer SoundPlayer { get { return this.UISystem.Stage.SoundPlayer; } }
    protected CommonSounds CommonSounds { get { return this.SoundPlayer.CommonSounds; } }

    /// <summary>
    /// Ranges from 0 to 1 and is written by the fade routine. Subclasses read it in UpdateAlpha.
    /// </summary>
    protected float Alpha { get; set; }

    /// <summary>
    /// The rest position the Shaker's offset is added to.
    /// </summary>
    private Vector2 ShakeCentre { get; set; }
    /// <summary>
    /// Enter and Exit both subtract EntryDir times the distance, so an element leaves toward the
    /// same side it came in from. It is zero unless set, which makes both calls move nowhere.
    /// </summary>
    public Vector2 EntryDir { get; set; }

    private struct MovePositionData
    {
        public Vector2 FromPos;
        public Vector2 ToPos;
        public float Duration;
        public EaseType EaseType;
        public bool UseScaledTimed;

        public MovePositionData(Vector2 fromPos, Vector2 toPos, float duration, EaseType easeType, bool useScaledTime)
        {
            FromPos = fromPos;
            ToPos = toPos;
            Duration = duration;
            this.EaseType = easeType;
            UseScaledTimed = useScaledTime;
        }
    }

    private const string ROUTINE_FADE = "RoutineFade";
    private const string ROUTINE_MOVE = "RoutineMove";
    private const string ROUTINE_GROW = "RoutineGrow";
    public const float DefaultEntryDistance = 600f;

    protected bool IsFollowingTarget { get; set; }
    private UIFollowData FollowData { get; set; }

    /// <summary>
    /// Initiate writes this field directly, so SetVisibilty is not called for the starting value.
    /// </summary>
    protected bool _IsVisible = false;
    public bool IsVisible
    {
        get { return this._IsVisible; }
        set
        {
            // SetVisibilty runs only on a real change, never on repeated assignments of the same
            // value.
            if(IsVisible != value)
            {
                this._IsVisible = value;
                SetVisibilty(value);
            }
        }
    }

    public virtual void Initiate(UISystem uiSystem)
    {
        this.UISystem = uiSystem;
        this.Alpha = 1f;
        this._IsVisible = true;

        if(this.Shaker != null)
        {
            // The Shaker calls UpdateShake, which overwrites anchoredPosition with ShakeCentre
            // plus the current offset.
            this.Shaker.SetShakeUpdateFunction(new Function(this.UpdateShake));
        }
    }

    public void SetPosition(Vector2 pos)
    {
        this.RectTransform.anchoredPosition = pos;
    }

    public void SetAnchor(Vector2 anchor)
    {
        this.RectTransform.anchorMin = anchor;
        this.RectTransform.anchorMax = anchor;
    }

    public void SetPositionAndAnchor(Vector2 pos, Vector2 anchor)
    {
        // The anchor is set first because anchoredPosition is measured relative to the anchors.
        SetAnchor(anchor);
        SetPosition(pos);
    }

    public Vector2 Position { get { return this.RectTransform.anchoredPosition; } }

    public void Shake(ShakeInstruction shakeInstruction)
    {
        // The centre is the position at the moment of the call; without a follow target, later
        // moves are not picked up.
        this.ShakeCentre = this.Position;
        this.Shaker.SendShakeInstruction(shakeInstruction);
    }

    private void UpdateShake()
    {
        this.RectTransform.anchoredPosition = this.ShakeCentre + this.Shaker.ShakeOffset;
    }

    /// <summary>
    /// Defaults to unscaled time, and any move already under way is replaced.
    /// </summary>
    public void MovePosition(Vector2 fromPos, Vector2 toPos, float duration, EaseType easeType = EaseType.EaseInOutSine, bool useScaledTime = false)
    {
        StopCoroutine(ROUTINE_MOVE);
        StartCoroutine(ROUTINE_MOVE, new MovePositionData(fromPos, toPos, duration, easeType, useScaledTime));
    }

    /// <summary>
    /// Normalised progress goes from 0 to 1. For example, a duration of 0.5 at 60 fps advances
    /// about 0.033 per frame and finishes in about 30 frames. A zero duration divides to infinity,
    /// and MoveTowards then jumps to 1 in one frame. This routine does not check Stage.CanUpdate.
    /// </summary>
    private IEnumerator RoutineMove(MovePositionData movePositionData)
    {
        float timer = 0f;

        while (timer < 1f)
        {
            float deltaTime = Time.unscaledDeltaTime;
            if(movePositionData.UseScaledTimed)
            {
                deltaTime = Time.deltaTime;
            }

            timer = Mathf.MoveTowards(timer, 1f, deltaTime / movePositionData.Duration);
            float easeValue = Calculations.GetEaseValue(timer, movePositionData.EaseType);

            this.RectTransform.anchoredPosition = Vector2.Lerp(movePositionData.FromPos, movePositionData.ToPos, easeValue);
            yield return null;
        }
    }

    public virtual void SetSize(Vector2 size)
    {
        this.RectTransform.sizeDelta = size;
    }

    public void SetExitDirFromAngle(float exitAngle)
    {
        // Rotates (0, -1) clockwise by the angle. An angle of 0 gives (0, -1), so Exit moves 600
        // units up; 90 gives (-1, 0), so Exit moves 600 units right.
        this.EntryDir = Quaternion.AngleAxis(-exitAngle, Vector3.forward) * -Vector2.up;
    }

    public void Enter(float entryDuration = 0.2f, float distance = DefaultEntryDistance)
    {
        // Starts offset by the distance and eases back to the current position.
        Vector2 entryPos = this.Position - (this.EntryDir * distance);
        MovePosition(entryPos, this.Position, entryDuration, EaseType.EaseOutSine);
    }
    /// <summary>
    /// Only moves the element away; it is not hidden or destroyed.
    /// </summary>
    public void Exit(float exitDuration = 0.2f, float distance = DefaultEntryDistance)
    {
        Vector2 exitPos = this.Position - (this.EntryDir * distance);
        MovePosition(this.Position, exitPos, exitDuration, EaseType.EaseInSine);
    }

    private struct UIFollowData
    {
        public GameObject TargetObj;
        public Vector3 TargetOffset;
        public Vector2 UIOffset;

        public UIFollowData(GameObject targetObj, Vector3 targetOffset, Vector2 uiOffset)
        {
            TargetObj = targetObj;
            TargetOffset = targetOffset;
            UIOffset = uiOffset;
        }

        /// <summary>
        /// The followed world point: the target's transform position plus TargetOffset.
        /// </summary>
        public Vector3 Position { get { return this.TargetObj.transform.position + TargetOffset; } }
    }

    /// <summary>
    /// Replaces the follow data. If a follow routine is already running, it picks up the new data
    /// on its next pass instead of starting a second routine.
    /// </summary>
    public void FollowTarget(GameObject targetObj, Vector3 targetOffset, Vector2 uiOffset = default)
    {
        FollowData = new UIFollowData(targetObj, targetOffset, uiOffset);

        if(this.IsFollowingTarget == false)
        {
            StartCoroutine(RoutineFollowTarget());
        }
    }

    /// <summary>
    /// Each updating pass maps the world point onto the canvas and then yields
    /// Stage.YieldLateUpdate. Following ends once the target is null or destroyed, since Unity's ==
    /// treats destroyed objects as null.
    /// </summary>
    private IEnumerator RoutineFollowTarget()
    {
        IsFollowingTarget = true;

        while(IsFollowingTarget)
        {
            if (Stage.CanUpdate)
            {
                if (FollowData.TargetObj != null)
                {
                    Vector3 anchoredPosition = this.UISystem.WorldToCanvasPoint(FollowData.Position) + FollowData.UIOffset;
                    SetPosition(anchoredPosition);
                    // Moving the shake centre as well keeps any shake centred on the followed
                    // position.
                    this.ShakeCentre = anchoredPosition;
                }
                else
                {
                    IsFollowingTarget = false;
                }
            }

            yield return UISystem.Stage.YieldLateUpdate;
        }
    }

    protected virtual void SetVisibilty(bool com)
    {

    }

    /// <summary>
    /// Forces the element visible, drops Alpha to 0 and applies it immediately, so the fade starts
    /// from transparent rather than showing one full-alpha frame.
    /// </summary>
    public void FadeIn(float fadeDuration, bool useScaledTime = false)
    {
        if(this.IsVisible == false)
        {
            this.IsVisible = true;
        }

        this.Alpha = 0f;
        StopCoroutine(ROUTINE_FADE);
        StartCoroutine(ROUTINE_FADE, new UIFadeData(1f, fadeDuration, false, useScaledTime));

        UpdateAlpha();
    }

    private struct UIFadeData
    {
        public float TargetAlpha;
        public float FadeDuration;
        public bool DestroyOnFadeOut;
        public bool UseScaledTime;

        public UIFadeData(float targetAlpha, float fadeDuration, bool destroyOnFadeOut, bool useScaledTime)
        {
            this.TargetAlpha = targetAlpha;
            this.FadeDuration = fadeDuration;
            this.DestroyOnFadeOut = destroyOnFadeOut;
            this.UseScaledTime = useScaledTime;
        }
    }

    /// <summary>
    /// Fades from the current Alpha, so a fade-out started midway through a fade-in continues from
    /// that level.
    /// </summary>
    public void FadeOut(float fadeDuration, bool destroyOnFadeOut = false, bool useScaledTime = false)
    {
        StopCoroutine(ROUTINE_FADE);
        StartCoroutine(ROUTINE_FADE, new UIFadeData(0f, fadeDuration, destroyOnFadeOut, useScaledTime));

        UpdateAlpha();
    }

    /// <summary>
    /// Unlike FadeIn and FadeOut, this does not apply Alpha at once; the first change shows on the
    /// routine's first frame.
    /// </summary>
    public void Fade(float targetAlpha, float fadeDuration, bool destroyOnFadeOut = false, bool useScaledTime = false)
    {
        StopCoroutine(ROUTINE_FADE);
        StartCoroutine(ROUTINE_FADE, new UIFadeData(targetAlpha, fadeDuration, destroyOnFadeOut, useScaledTime));
    }

    /// <summary>
    /// Interpolates linearly from the starting Alpha to the target. For example, 1 to 0 over 0.3 s
    /// gives an Alpha of 0.5 at 0.15 s. Scaled fades pause while Stage.CanUpdate is false; unscaled
    /// fades never pause.
    /// </summary>
    private IEnumerator RoutineFade(UIFadeData fadeData)
    {
        float timer = 0f;
        float alphaStart = this.Alpha;

        while (timer < 1f)
        {
            if(fadeData.UseScaledTime == false)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.unscaledDeltaTime / fadeData.FadeDuration);
            }
            else
            {
                if (Stage.CanUpdate)
                {
                    timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / fadeData.FadeDuration);
                }
            }
            
            this.Alpha = Mathf.Lerp(alphaStart, fadeData.TargetAlpha, timer);
            UpdateAlpha();

            yield return null;
        }

        // The object is destroyed only when fading to (about) zero with the destroy flag set.
        if(Mathf.Approximately(fadeData.TargetAlpha, 0f))
        {
            if(fadeData.DestroyOnFadeOut)
            {
                Destroy(this.gameObject);
            }
        }
    }

    protected virtual void UpdateAlpha()
    {
    }

    private struct UIGrowData
    {
        public Vector2 FromScale;
        public Vector2 ToScale;
        public float Duration;
        public EaseType EaseType;
        public bool UsesScaledTime;
        public Function ReachedScaleFunction;

        public UIGrowData(Vector2 fromScale, Vector2 toScale, float duration, EaseType easeType, bool usesScaledTime, Function reachedScaleFunction)
        {
            FromScale = fromScale;
            ToScale = toScale;
            Duration = duration;
            EaseType = easeType;
            UsesScaledTime = usesScaledTime;
            ReachedScaleFunction = reachedScaleFunction;
        }
    }

    /// <summary>
    /// Defaults to scaled time, which pauses while Stage.CanUpdate is false.
    /// </summary>
    public void Grow(Vector2 fromScale, Vector2 toScale, float duration, EaseType easeType = EaseType.Linear, bool usesScaledTime = true, Function reachedScaleFunction = null)
    {
        StopCoroutine(ROUTINE_GROW);
        StartCoroutine(ROUTINE_GROW, new UIGrowData(fromScale, toScale, duration, easeType, usesScaledTime, reachedScaleFunction));
    }

    /// <summary>
    /// Stops any running grow, so that grow's reached callback never fires.
    /// </summary>
    public void ForceScale(Vector2 scale)
    {
        StopCoroutine(ROUTINE_GROW);
        this.transform.localScale = new Vector3(scale.x, scale.y, 1f);
    }

    /// <summary>
    /// ReachedScaleFunction is called once, when progress reaches 1; a grow stopped by another Grow
    /// or by ForceScale never calls it. The z scale stays at 1.
    /// </summary>
    private IEnumerator RoutineGrow(UIGrowData growData)
    {
        float timer = 0f;

        while (timer < 1f)
        {
            if(growData.UsesScaledTime)
            {
                if(Stage.CanUpdate)
                {
                    timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / growData.Duration);
                }
            }
            else
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.unscaledDeltaTime / growData.Duration);
            }
            float easeValue = Calculations.GetEaseValue(timer, growData.EaseType);

            Vector2 Scale = Vector2.Lerp(growData.FromScale, growData.ToScale, easeValue);
            this.transform.localScale = new Vector3(Scale.x, Scale.y, 1f);
            yield return null;
        }

        if(growData.ReachedScaleFunction != null)
        {
            growData.ReachedScaleFunction();
        }
    }
}
