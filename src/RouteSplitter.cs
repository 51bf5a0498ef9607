/*
 * Shows a route-choice marker that follows a route's height on the canvas, shortens a countdown
 * line as the weight grows, and points an arrow up or down depending on which side of the route
 * the player is on. Initiate hides both arrows and fades in the lines. UpdatePosition is then
 * called repeatedly, and ReachedEnd fades everything out and destroys the object.
 */
using UnityEngine;

public class RouteSplitter : UIElement
{
    public int ChosenDir { get; set; }

    [SerializeField]
    private UIImage BackgroundLine;
    [SerializeField]
    private UIImage CountDownLine;
    [SerializeField]
    private UIImage UpperArrow;
    [SerializeField]
    private UIImage LowerArrow;

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        BackgroundLine.Initiate(uiSystem);
        CountDownLine.Initiate(uiSystem);
        UpperArrow.Initiate(uiSystem);
        // The arrows stay hidden until UpdatePosition picks a direction.
        UpperArrow.IsVisible = false;
        LowerArrow.Initiate(uiSystem);
        LowerArrow.IsVisible = false;

        float fadeInAlpha = 0.2f;
        BackgroundLine.FadeIn(fadeInAlpha, true);
        CountDownLine.FadeIn(fadeInAlpha, true);
    }

    public void UpdatePosition(float weight, Vector3 routePosition, Vector2 routeAxisPosition, Vector2 playerAxisPosition)
    {
        float yPos = UISystem.WorldToCanvasPoint(routePosition).y;
        // Only the route's canvas y is used; x stays at 0.
        SetPosition(new Vector2(0, yPos));

        // The line's width shrinks as the weight rises; for example, weight 0.25 leaves 0.75 of
        // its width.
        CountDownLine.RectTransform.localScale = new Vector3(1.0f - weight, 1, 1);

        // A player level with or above the route counts as up. ChosenDir starts at 0, so the first
        // call always sets the arrows, and later calls only touch them when the side changes.
        if (playerAxisPosition.y - routeAxisPosition.y >= 0)
        {
            if (ChosenDir != 1)
            {
                ChosenDir = 1;
                UpperArrow.IsVisible = true;
                LowerArrow.IsVisible = false;
            }
        }
        else
        {
            if (ChosenDir != -1)
            {
                ChosenDir = -1;
                UpperArrow.IsVisible = false;
                LowerArrow.IsVisible = true;
            }
        }
    }

    public void ReachedEnd()
    {
        float fadeOutDuration = 0.5f;
        BackgroundLine.FadeOut(fadeOutDuration, true, false);
        CountDownLine.FadeOut(fadeOutDuration, true, false);
        // Only the arrow for the chosen direction is faded; if ChosenDir is still 0, the lower
        // arrow is faded.
        if (ChosenDir == 1)
        {
            UpperArrow.FadeOut(fadeOutDuration, true, false);
        }
        else
        {
            LowerArrow.FadeOut(fadeOutDuration, true, false);
        }

        // The destroy delay matches the 0.5 s fade.
        Destroy(gameObject, 0.5f);
    }
}
