/*
 * A marker that follows a world object on the canvas: when initiated, it plays its appear sound
 * and fades in a circle that scales down and a Hekate image. Two coroutines run side by side. One
 * spins the circle and bobs the image for as long as the marker exists. The other, started by
 * SetupPointOfInterest, tracks the target until a timeout, Kill or loss of the target, then fades
 * both images out and destroys the marker.
 */
using System.Collections;
using UnityEngine;

public class PointOfInterest : UIElement
{
    [SerializeField] SoundData		AppearSound	= default;
    [SerializeField] UIImage		Circle		= default;
    [SerializeField] UIImage		Hekate		= default;

    bool IsActive
    {
        get;
        set;
    }

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        uiSystem.Stage.SoundPlayer.PlayUISound(AppearSound);

        Circle.Initiate(uiSystem);
        Hekate.Initiate(uiSystem);

        float appearDuration = 0.3f;
        Circle.FadeIn(appearDuration);
        // The circle scales between 4.5 and 1 over the same 0.3 seconds as the fade.
        Circle.Grow(new Vector2(4.5f, 4.5f), new Vector2(1f, 1f), appearDuration, EaseType.EaseOutSine);

        Hekate.FadeIn(appearDuration);

        StartCoroutine(RoutineUpdateAnimation());
    }
    public void SetupPointOfInterest(Transform target, float duration)
    {
        IsActive = true;
        StartCoroutine(RoutineUpdate(target, duration));
    }
    public void Kill()
    {
        IsActive = false;
    }

    // Animation loops
    IEnumerator RoutineUpdateAnimation()
    {
        // Animation
        float circleAngle			= 0f;
        float circleRotSpeed		= 20f;

        float hekateBaseY			= Hekate.Position.y;
        float hekateFloatDistance	= 11f;
        float hekatefloatDuration	= 1.5f;
        // Starting at 0.5 offsets the bob phase. The timer cycles from 0 to 2 every 3 seconds and,
        // after easing, is scaled by 11 units into the vertical offset.
        float timer					= 0.5f;


        while(true)
        {
            // Both loops freeze while Stage.CanUpdate is false and run on scaled time, unlike the
            // menu panels.
            if(Stage.CanUpdate)
            {
                timer += Time.deltaTime / hekatefloatDuration;
                if(timer >= 2f)
                {
                    timer -= 2f;
                }

                float eased					= Calculations.GetMotionTime(timer, EaseType.EaseInOutSine);
                float offsetY				= eased * hekateFloatDistance;
                Hekate.SetPosition(new Vector2(0f, hekateBaseY + offsetY));


                circleAngle += Time.deltaTime * circleRotSpeed;
                // Turns 20 degrees per second, kept below 360.
                if(circleAngle >= 360f)
                {
                    circleAngle -= 360f;
                }

                Circle.RectTransform.localEulerAngles = new Vector3(0f, 0f, circleAngle);
            }


            yield return null;
        }
    }


    // Movement loops
    IEnumerator RoutineUpdate(Transform target, float duration)
    {
        bool exists					= true;
        float timer					= 0f;

        float fadeOutDuration		= 0.25f;
        bool isFadingOut			= false;

        Vector3 worldTarget			= Vector3.zero;


        while(exists)
        {
            if(Stage.CanUpdate)
            {
                // Check for time stamped end
                if(IsActive && duration > 0f)
                {
                    // A duration of 0 or less means no timeout, so the marker stays until Kill or
                    // until its target is destroyed.
                    timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                    if(Mathf.Approximately(timer, 1f))
                    {
                        IsActive = false;
                    }
                }

                // Check for target object having been destroyed
                if(target != null)
                {
                    worldTarget = target.transform.position;
                }
                else
                {
                    // The last known position is kept, so a marker whose target is gone fades out
                    // where the target last was.
                    if(IsActive)
                    {
                        IsActive = false;
                    }
                }


                SetPosition(UISystem.WorldToCanvasPoint(worldTarget));


                // Fade out logic
                if(!IsActive && !isFadingOut)
                {
                    isFadingOut = true;

                    // The same timer is reused for the 0.25 second fade, after which the loop ends
                    // and the GameObject is destroyed.
                    timer = 0f;
                    Circle.Fade(0f, fadeOutDuration, false);
                    Hekate.Fade(0f, fadeOutDuration, false);
                }

                if(isFadingOut)
                {
                    timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / fadeOutDuration);
                    if(Mathf.Approximately(timer, 1f))
                    {
                        exists = false;
                    }
                }
            }


            yield return null;
        }

        Destroy(gameObject);
    }

}
