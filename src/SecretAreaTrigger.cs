/*
 * Moves the route camera into and out of a secret area. The first call runs SecretTriggered once.
 * Every call stores this area's camera extensions on CamStage.ExtensionDataSecret before finding
 * the side with the same up-axis dot test used by room triggers. Entering uses
 * ArrivalRouteDistance and blends to this area's Mood; exiting uses ExitRouteDistance and blends
 * back.
 */
using UnityEngine;

public class SecretAreaTrigger : AreaTriggerBase
{
    #region Private Properties
    Mood PreviousMood { get; set; } = null;
    #endregion

    #region Overrides
    public override void TriggerArea(RunnerStage runnerStage, CamRouteTraveller mainRouteTraveller, Vector3 playerPos)
    {
        if (HasBeenTriggered == false)
        {
            HasBeenTriggered = true;
            SecretTriggered(runnerStage);
        }

        base.gameObject.layer = Constants.Layers.Default;
        runnerStage.CamStage.ExtensionDataSecret = new CamExtensionData(Vector2.zero, ExtensionUpper, ExtensionLower, ExtensionForward,
            ExtensionBackward, ExtensionPercentUpper, ExtensionPercentLower, ExtensionPercentForward, ExtensionPercentBackward, 0, 0, 0, 0);
        Vector3 offsetDirection = base.transform.position - playerPos;
        float objectDot = Vector3.Dot(base.transform.up, offsetDirection);
        
        #region Entering
        if (objectDot > 0) // Entering
        {
            EnterRoom(true, runnerStage);

            mainRouteTraveller.ChangeToSecretArea(runnerStage, TransitionDuration, ArrivalRouteDistance, Exiting, false);

            if (Mood != null)
            {
                // The mood in force on entry is kept so that the exit blend returns to it over the
                // same TransitionDuration.
                PreviousMood = runnerStage.MoodManager.MoodCurrent;
                runnerStage.MoodManager.ChangeMoodTimed(PreviousMood,
                    Mood, TransitionDuration, EaseType.EaseInOutSine);
            }
        }
        #endregion
        #region Exiting
        else // Exiting
        {
            EnterRoom(false, runnerStage);

            mainRouteTraveller.ChangeToSecretArea(runnerStage, TransitionDuration, ExitRouteDistance, Exiting, true);

            if (Mood != null)
            {
                runnerStage.MoodManager.ChangeMoodTimed(Mood, PreviousMood,
                    TransitionDuration, EaseType.EaseInOutSine);
            }
        }
        #endregion
    }
    #endregion
}
