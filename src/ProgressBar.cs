/*
 * Drives a health-style bar built from a fill image, an optional trailing change image, an
 * optional back and a container, all sized together from BarScale. Initiate records base
 * positions, sizes the bar and fills it. UpdateBar sets the fill at once. DamageBar leaves the
 * change image behind and, after a short pause, slides it down to the new fill, while HealBar
 * snaps both. GrowBar animates the width over time. KillBar, given a positive time, shrinks the
 * bar to zero width, then either destroys it or, if it is pooled, hides it and reports back
 * through the fade-out callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProgressBar : UIElement
{
    /// <summary>
    /// These routines are started and stopped by name so that a new hit or heal can cancel a
    /// pending trail; StopCoroutine by name only affects routines that were started by name.
    /// </summary>
    private const string ROUTINE_DAMAGE_WAIT = "RoutineDamageWait";
    private const string ROUTINE_DAMAGE_FOLLOW = "RoutineDamageFollow";

    public float BarScale;

    [SerializeField] private RectTransform BarBack;
    [SerializeField] private RectTransform Bar;
    [SerializeField] protected Image BarImage;

    [SerializeField] public RectTransform BarContainer;
    [SerializeField] protected Image BarContainerImage;

    private float BarHeight { get; set; }
    protected float BarDecimal { get; set; }

    [SerializeField] private RectTransform BarChange;
    [SerializeField] protected Image BarChangeImage;
    private float BarChangeDecimal { get; set; }

    private int StatCurrent { get; set; }
    private int StatMax { get; set; }

    protected bool IsActive { get; set; }

    private UIText Text { get; set; }

    [SerializeField]
    private Vector2 BarContainerScaleAddition;

    public ProgressFunction BarFinishedFadingOutFunction { get; set; }

    private HealthBarPool HealthBarPool { get; set; }
    private bool IsPooled { get; set; }

    private bool HasSetupScale { get; set; }

    private Vector2 BarBasePos { get; set; }
    private Vector2 BarChangeBasePos { get; set; }
    private Vector2 BarBackBasePos { get; set; }
    private Vector2 BarContainerBasePos { get; set; }

    /// <summary>
    /// Marks the bar as pool-owned so that FinishedFadingOut hides it instead of destroying it. It
    /// stores the callback, starts hidden, and captures base positions now so that later Initiate
    /// calls centre from them.
    /// </summary>
    public void SetAsPooledBar(HealthBarPool healthBarPool, ProgressFunction barFinishedFadingOutFunction)
    {
        IsPooled = true;

        this.HealthBarPool = healthBarPool;
        BarFinishedFadingOutFunction = barFinishedFadingOutFunction;

        IsVisible = false;

        SetupScalePositions();
    }

    /// <summary>
    /// Base positions are captured once. Initiate subtracts its centring offset from these rather
    /// than from the current positions, so calling Initiate again does not push the bar further
    /// left each time.
    /// </summary>
    private void SetupScalePositions()
    {
        BarBasePos = Bar.anchoredPosition;
        if (BarChange != null)
        {
            BarChangeBasePos = BarChange.anchoredPosition;
        }
        if (BarBack != null)
        {
            BarBackBasePos = BarBack.anchoredPosition;
        }
        BarContainerBasePos = BarContainer.anchoredPosition;

        HasSetupScale = true;
    }

    public virtual void Initiate(float barScale, bool centralise)
    {
        IsActive = true;

        if (!HasSetupScale)
        {
            SetupScalePositions();
        }

        // Shifts every part left by half the width so the bar is centred on its origin; for
        // example, barScale 200 moves each part 100 units left of its base position.
        if (centralise)
        {
            // Recentralise
            Vector2 centralisePos = Vector2.right * barScale * 0.5f;
            Bar.anchoredPosition = BarBasePos - centralisePos;
            if (BarChange != null)
            {
                BarChange.anchoredPosition = BarChangeBasePos - centralisePos;
            }
            if (BarBack != null)
            {
                BarBack.anchoredPosition = BarBackBasePos - centralisePos;
            }
            BarContainer.anchoredPosition = BarContainerBasePos - centralisePos;
        }

        // Height is read from the fill's current size before SetBarScales rewrites sizeDelta, so
        // only the width follows BarScale.
        BarHeight = Bar.sizeDelta.y;

        BarScale = barScale;
        SetBarScales();

        // Starts full, with the change bar matched so that no trail shows before the first damage.
        UpdateBar(1, 1);
        SetChangeBarToTarget();
    }

    /// <summary>
    /// Only the fill, change and container images are toggled; the change and container images are
    /// optional and are null-checked.
    /// </summary>
    protected override void SetVisibilty(bool com)
    {
        BarImage.enabled = com;

        if (BarChangeImage != null)
        {
            BarChangeImage.enabled = com;
        }
        if (BarContainerImage != null)
        {
            BarContainerImage.enabled = com;
        }
    }

    /// <summary>
    /// All parts share width BarScale and the fill's height, and the container adds
    /// BarContainerScaleAddition; for example, scale 200, height 10 and addition (4,4) give a 204
    /// by 14 container.
    /// </summary>
    protected void SetBarScales()
    {
        Vector2 newSize = new Vector2(BarScale, BarHeight);
        Bar.sizeDelta = newSize;

        if (BarBack)
        {
            BarBack.sizeDelta = newSize;
        }
        if (BarChange)
        {
            BarChange.sizeDelta = newSize;
        }

        if (BarContainer)
        {
            BarContainer.sizeDelta = newSize + BarContainerScaleAddition;
        }
    }

    /// <summary>
    /// The fill is the ratio current/max; for example, 30 of 120 gives 0.25. The raw stats are kept
    /// so that GrowBar and GrowBarInstant can reapply the fill after resizing.
    /// </summary>
    public virtual void UpdateBar(int statCurrent, int statMax)
    {
        BarDecimal = (float)statCurrent / statMax;
        BarImage.fillAmount = BarDecimal;
        StatCurrent = statCurrent;
        StatMax = statMax;
    }

    public void SetChangeBarToTarget()
    {
        BarChangeDecimal = BarDecimal;
        UpdateChangeBar();
    }

    private void UpdateChangeBar()
    {
        if (BarChange != null)
        {
            BarChangeImage.fillAmount = BarChangeDecimal;
        }
    }

    /// <summary>
    /// Healing snaps the change bar to the new fill and cancels any pending wait or trail, so no
    /// slide animation follows.
    /// </summary>
    public virtual void HealBar(int statCurrent, int statMax)
    {
        UpdateBar(statCurrent, statMax);
        SetChangeBarToTarget();

        StopCoroutine(ROUTINE_DAMAGE_WAIT);
        StopCoroutine(ROUTINE_DAMAGE_FOLLOW);
    }

    /// <summary>
    /// The change bar is left where it was. Because the wait restarts on every hit, rapid hits keep
    /// the trail still until 0.35 s after the last one, and then it follows.
    /// </summary>
    public virtual void DamageBar(int statCurrent, int statMax)
    {
        UpdateBar(statCurrent, statMax);

        StopCoroutine(ROUTINE_DAMAGE_WAIT);
        StopCoroutine(ROUTINE_DAMAGE_FOLLOW);
        StartCoroutine(ROUTINE_DAMAGE_WAIT);
    }

    private IEnumerator RoutineDamageWait()
    {
        yield return new WaitForSeconds(0.35f);

        StartCoroutine(ROUTINE_DAMAGE_FOLLOW);
    }

    private IEnumerator RoutineDamageFollow()
    {
        // MoveTowards lands exactly on the target, so the inequality ends the loop. At 0.9 per
        // second, a drop from 1.0 to 0.4 takes about 0.67 s. BarDecimal is read every frame, so
        // the trail always heads for the current fill.
        while (BarChangeDecimal != BarDecimal)
        {
            BarChangeDecimal = Mathf.MoveTowards(BarChangeDecimal, BarDecimal, Time.deltaTime * 0.9f);
            UpdateChangeBar();

            yield return null;
        }
    }
    #region Grow Bar
    private const string ROUTINE_GROW_BAR = "RoutineGrowBar";

    /// <summary>
    /// Stops any running grow first. The new grow starts from the current BarScale, so an
    /// interrupted grow continues smoothly from wherever it stopped.
    /// </summary>
    public virtual void GrowBar(float newScale, float duration, float anchorX)
    {
        StopCoroutine(ROUTINE_GROW_BAR);

        BarGrowData barGrowData = new BarGrowData(newScale, duration, anchorX);
        StartCoroutine(ROUTINE_GROW_BAR, barGrowData);
    }

    /// <summary>
    /// Bundles the arguments because starting a coroutine by name passes at most one parameter.
    /// </summary>
    private struct BarGrowData
    {
        public float NewScale;
        public float Duration;
        public float AnchorX;

        public BarGrowData(float newScale, float duration, float anchorX)
        {
            NewScale = newScale;
            Duration = duration;
            AnchorX = anchorX;
        }
    }

    private IEnumerator RoutineGrowBar(BarGrowData barGrowData)
    {
        float timer = 0;
        float initialScale = BarScale;
        float initialX = 0;

        while (timer < 1.0f)
        {
            // Progress only advances while Stage.CanUpdate is true; meanwhile the loop keeps
            // yielding, so the grow pauses with the stage.
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / barGrowData.Duration);

                // Return the position of the y value along the line based on the ease type and interval values set
                float easedValue = Calculations.GetEaseValue(0, 1.0f, timer, 1.0f, EaseType.EaseOutSine);

                // The width follows an ease-out sine curve between the starting and target scale.
                // The stored fill ratios are then reapplied so the fills stay proportional to the
                // new width.
                BarScale = Mathf.Lerp(initialScale, barGrowData.NewScale, easedValue);
                SetBarScales();
                UpdateBar(StatCurrent, StatMax);
                UpdateChangeBar();

                // Moves this element left by half the current width, keeping the bar centred on x
                // 0; for example, width 200 places it at -100 and width 0 at 0.
                float newX = initialX - (BarScale * 0.5f);
                RectTransform.anchoredPosition = new Vector2(newX, RectTransform.anchoredPosition.y);
                if (Text != null)
                {
                    UpdateNameTextPosition();
                }
            }

            yield return null;
        }
    }
    #endregion

    /// <summary>
    /// Resizes without animation or repositioning, then reapplies the stored fill ratios.
    /// </summary>
    public void GrowBarInstant(float newScale)
    {
        BarScale = newScale;

        SetBarScales();
        UpdateBar(StatCurrent, StatMax);
        UpdateChangeBar();
    }

    /// <summary>
    /// Creates a white, size-26 label as a child of this bar and places it at the bar's horizontal
    /// middle.
    /// </summary>
    public void AddName(string nameStr)
    {
        Text = UISystem.CreateText(nameStr, transform, new Vector2(0, 0), new Vector2(0.5f, 0.5f), TextColourType.Red);
        Text.SetColour(Color.white, Color.white);
        Text.TextMesh.fontSize = 26;

        UpdateNameTextPosition();
    }

    /// <summary>
    /// Callers must make sure Text exists. Half of BarScale puts the label at the middle of the
    /// current width.
    /// </summary>
    private void UpdateNameTextPosition()
    {
        Text.SetPosition(new Vector2(BarScale * 0.5f, 0));
    }

    /// <summary>
    /// IsActive makes a second kill a no-op. A vanishTime of zero or less skips the shrink and
    /// finishes at once.
    /// </summary>
    public void KillBar(float vanishTime)
    {
        if (IsActive)
        {
            IsActive = false;
            if (vanishTime > 0)
            {
                StartCoroutine(RoutineKillBar(vanishTime));
            }
            else
            {
                FinishedFadingOut();
            }
        }
    }

    /// <summary>
    /// The shrink and the wait run side by side over vanishTime. The name is removed straight away
    /// rather than shrinking with the bar.
    /// </summary>
    private IEnumerator RoutineKillBar(float vanishTime)
    {
        GrowBar(0, vanishTime, 0.5f);
        RemoveNameText();
        yield return new WaitForSeconds(vanishTime);
        FinishedFadingOut();
    }

    /// <summary>
    /// The callback runs before the bar is destroyed or hidden, so it still receives a live object.
    /// Pooled bars are only hidden so the pool can hand them out again.
    /// </summary>
    private void FinishedFadingOut()
    {
        if (BarFinishedFadingOutFunction != null)
        {
            BarFinishedFadingOutFunction(this);
        }

        IsFollowingTarget = false;

        if (!IsPooled)
        {
            Destroy(gameObject);
        }
        else
        {
            IsVisible = false;
        }
    }

    /// <summary>
    /// Text is a Unity object, so the check also treats a destroyed label as absent. Clearing the
    /// reference stops RoutineGrowBar from repositioning a removed label.
    /// </summary>
    public void RemoveNameText()
    {
        if (Text)
        {
            Destroy(Text.gameObject);
            Text = null;
        }
    }
}
