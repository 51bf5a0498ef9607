/*
 * Base panel that opens by growing its height from 25 up to ScaleY and closes by shrinking back,
 * keeping its border and scrolling background sized and shown along with it. Elements in
 * UIElementList are shown together when growth ends and hidden when closing starts. Subclasses
 * react through PanelFinishedOpening and PanelFinishedClosing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelBase : UIElement
{
    [SerializeField] RectTransform			BorderRect              = default;
    [SerializeField] Image					BorderImage             = default;
    [SerializeField] Image					BorderUpperIcon         = default;
    [SerializeField] Image					BorderLowerIcon         = default;
    [SerializeField] PanelBackgroundScroll	BackgroundScroll        = default;

    const float StartScaleY					= 25f;
    const string ROUTINE_GROW               = "RoutineGrow";

    public List<UIElement> UIElementList
    {
        get;
        set;
    }
    protected float Width
    {
        get;
        set;
    }
    protected float ScaleY
    {
        get;
        set;
    }
    public bool IsActive
    {
        get;
        set;
    }

    // Management
    public Function ClosedFunction
    {
        get;
        set;
    }

    public override void Initiate(UISystem uiSystem)
    {
        UIElementList = new List<UIElement>();
        BackgroundScroll.Initiate();
        BackgroundScroll.Activate(true);
        base.Initiate(uiSystem);
    }
    /// <summary>
    /// Restarts the grow even if one is already running; the panel only becomes active when it
    /// finishes, 0.115 s later in real time.
    /// </summary>
    public void Open(bool isVisible = true)
    {
        IsVisible = isVisible;

        if(isVisible)
        {
            BackgroundScroll.Activate(true);
        }
        StopCoroutine(ROUTINE_GROW);
        StartCoroutine(ROUTINE_GROW, true);
    }
    /// <summary>
    /// Ignored while inactive, which includes the time the panel is still opening; ForceClose
    /// covers that case by stopping the grow first.
    /// </summary>
    public virtual void Close()
    {
        if(IsActive)
        {
            IsActive = false;
            ShowAllElements(false);
            StartCoroutine(ROUTINE_GROW, false);
        }
    }
    public virtual void ForceClose()
    {
        // Stop the running grow, then shrink closed
        StopCoroutine(ROUTINE_GROW);

        IsActive = false;
        ShowAllElements(false);

        StartCoroutine(ROUTINE_GROW, false);
    }

    /// <summary>
    /// timer runs from 0 to 1 over the duration in unscaled time, so the animation also runs while
    /// paused. The target height is read once at the start. Size is applied only while visible, but
    /// the end callbacks fire either way.
    /// </summary>
    IEnumerator RoutineGrow(bool grow)
    {
        float timer			= 0f;
        float duration		= 0.115f;

        float startSizeY	= StartScaleY;
        float endScaleY		= ScaleY;

        if(!grow)
        {
            startSizeY		= ScaleY;
            endScaleY		= StartScaleY;
        }

        while(timer < 1f)
        {
            timer = Mathf.MoveTowards(timer, 1f, Time.unscaledDeltaTime / duration);

            if(IsVisible)
            {
                float vertLerp = Mathf.Lerp(startSizeY, endScaleY, timer);

                SetSize(new Vector2(Width, vertLerp));
            }

            yield return null;
        }

        if(grow)
        {
            IsActive = true;
            ShowAllElements(true);
            PanelFinishedOpening();
        }
        else
        {
            PanelFinishedClosing();
        }
    }
    protected virtual void PanelFinishedOpening()
    {

    }
    protected virtual void PanelFinishedClosing()
    {
        // Stop background scroll, report closed
        BackgroundScroll.Activate(false);

        if(ClosedFunction != null)
        {
            ClosedFunction();
        }
    }

    // Virtuals
    public override void SetSize(Vector2 size)
    {
        // Border and background are resized to match the panel on every size change.
        base.SetSize(size);
        BackgroundScroll.SetSize(size);

        BorderRect.sizeDelta = size;
    }
    protected override void SetVisibilty(bool com)
    {
        base.SetVisibilty(com);

        BackgroundScroll.SetVisibility(com);

        BorderImage.enabled		= com;
        BorderUpperIcon.enabled	= com;
        BorderLowerIcon.enabled	= com;
    }
    protected virtual void ShowAllElements(bool com)
    {
        foreach(UIElement uiElement in UIElementList)
        {
            uiElement.IsVisible = com;
        }
    }




}
