/*
 * Shows a short-lived achievement banner. Initiate sets up the child texts and the scrolling
 * background. AchievementSetup fills in the icon and name, places the panel and slides it in, then
 * a coroutine waits out the lifespan, slides it out and destroys the object. Timing runs on
 * unscaled time, so the popup still plays while the time scale is slowed or zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AchievementPopUp : UIElement
{
    [SerializeField]
    private Image AchievementIcon;

    [SerializeField]
    private UIText AchievementName;

    [SerializeField]
    private UIText UnlockedText;

    [SerializeField]
    private PanelBackgroundScroll BackgroundScroll;
    private static float Lifespan = 3.8f;
    public static float TimeUntilNextAchievement = 4.2f;
    private const float PosX = -170.0f;
    private const float TargetY = 50.0f;
    private const float EnterDistance = 200.0f;

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        UnlockedText.Initiate(UISystem);
        AchievementName.Initiate(UISystem);

        BackgroundScroll.Initiate();
        BackgroundScroll.Activate(true);

        EntryDir = new Vector2(0.0f, 1.0f);
    }

    public void AchievementSetup(string name, Sprite imageSprite)
    {
        AchievementIcon.sprite = imageSprite;
        AchievementName.TextMesh.text = name;

        SetPosition(new Vector2(PosX, TargetY));

        Enter(0.3f, EnterDistance);
        StartCoroutine(RoutineWait());
    }

    private void Update()
    {
        // Moved to the end of its parent's children every frame, so it draws above any siblings
        // added after it.
        transform.SetAsLastSibling();
    }

    private IEnumerator RoutineWait()
    {
        float timer = 0.0f;
        float duration = Lifespan;

        while(timer < 1.0f)
        {
            // Progress grows by delta divided by Lifespan each frame, so with 3.8 the loop ends
            // after about 3.8 unscaled seconds.
            timer = Mathf.MoveTowards(timer, 1.0f, Time.unscaledDeltaTime / duration);
            yield return null;
        }

        Exit(0.3f, EnterDistance);

        yield return new WaitForSecondsRealtime(0.5f);

        Destroy(gameObject);
    }

}
