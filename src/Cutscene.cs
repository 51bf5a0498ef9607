/*
 * Runs a scripted list of cutscene items as one coroutine once a stage triggers it. Trigger caches
 * the stage and, for runner stages, the stage camera and player. It then initialises the child
 * lighting sets and starts the sequence. Items run in list order. Waits pause the coroutine,
 * lighting and camera changes start and return at once, and events are fired on other objects.
 * Those objects report back through EventFinished, so a later WaitForEventFinish item can block on
 * them. When the list ends, FinishedFunction is called, which lets a Cutscene itself run as an
 * event of another Cutscene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Cutscene : EventTriggerBase
{
    [HideInInspector]
    public List<CutsceneItem> EventList = new List<CutsceneItem>();

    [SerializeField]
    Transform LightingSetHolder;

    CutsceneLightingSet LightingSetCurrent { get; set; }

    Stage Stage { get; set; }
    /// <summary>
    /// Reads through the cached stage, so it only works after Trigger.
    /// </summary>
    MoodManager MoodManager { get { return Stage.MoodManager; } }

    CamStage CamStage { get; set; }
    CamTargetPointData CamPointCurrent { get; set; }
    /// <summary>
    /// Set whenever a camera transition is issued. It marks CamPointCurrent as holding a real pose.
    /// </summary>
    bool HasCamPoint { get; set; }

    /// <summary>
    /// One flag covers all events. Each fired event sets it, and the next EventFinished call clears
    /// it.
    /// </summary>
    bool EventInProgress { get; set; }

    Player Player { get; set; }

    public override bool Trigger(Stage stage)
    {
        Stage = stage;

        // CamStage and Player stay null for stages without a RunnerStage, and camera and
        // player-event items use them.
        RunnerStage runnerStage = stage.GetComponent<RunnerStage>();
        if (runnerStage)
        {
            CamStage = runnerStage.CamStage;
            Player = runnerStage.Player;
        }

        if (LightingSetHolder != null)
        {
            // Enumerating a Transform visits only its direct children. Children without a
            // CutsceneLightingSet are skipped.
            foreach (Transform lightingTransform in LightingSetHolder)
            {
                CutsceneLightingSet lls = lightingTransform.GetComponent<CutsceneLightingSet>();
                if(lls != null)
                {
                    lls.Initiate(stage);
                }
            }
        }

        StartCoroutine(RoutineCutscene());

        // Returns before the sequence runs; completion is reported later through FinishedFunction.
        return true;
    }

    IEnumerator RoutineCutscene()
    {
        foreach (CutsceneItem item in EventList)
        {
            switch (item.Instruction)
            {
                case CutsceneInstruction.Wait:
                    // WaitForSeconds uses scaled time and does not check Stage.CanUpdate, unlike
                    // the transition coroutines.
                    yield return new WaitForSeconds(item.FloatTime);
                    break;
                case CutsceneInstruction.ActivateLightSet:
                    if(item.LightingSet != null)
                    {
                        // Lighting and camera changes do not block; a following Wait item is what
                        // gives them time to finish.
                        ChangeToLightingSet(item.LightingSet, item.FloatTime);
                    }
                    break;
                case CutsceneInstruction.TransitionToCamera:
                    if (item.Camera != null)
                    {
                        ChangeToCamera(item.Camera, item.FloatTime);
                    }
                    break;
                case CutsceneInstruction.RunEvent:
                case CutsceneInstruction.RunPlayerEvent:
                    // The event name gets a CT_ prefix. For example, a StringParam of Open sends a
                    // message named CT_Open.
                    string eventName = "CT_" + item.StringParam;
                    GameObject go = item.ObjectParam1;
                    if(item.Instruction == CutsceneInstruction.RunPlayerEvent)
                    {
                        // RunPlayerEvent ignores ObjectParam1 and always targets the player.
                        go = Player.gameObject;
                    }

                    if (go != null)
                    {
                        // The flag is set before firing, so an event that finishes inside the call
                        // still leaves it cleared.
                        EventInProgress = true;
                        EventTriggerBase ett = go.GetComponent<EventTriggerBase>();
                        // A target with an EventTriggerBase is triggered directly with the
                        // callback attached. Otherwise a message carries ObjectParam2, FloatTime
                        // and the callback, and DontRequireReceiver means a target with no handler
                        // raises no error.
                        if (ett)
                        {
                            ett.FinishedFunction = EventFinished;
                            ett.Trigger(Stage);
                        }
                        else
                        {
                            CutsceneMessage msg = new CutsceneMessage(item.ObjectParam2, item.FloatTime, EventFinished);
                            go.SendMessage(eventName, msg, SendMessageOptions.DontRequireReceiver);
                        }
                    }
                    break;
                case CutsceneInstruction.WaitForEventFinish:
                    // Polls once per frame until EventFinished clears the flag. If no event has
                    // been fired since the last clear, it passes at once.
                    while (EventInProgress)
                    {
                        yield return null;
                    }
                    break;
            }
        }

        if (FinishedFunction != null)
        {
            FinishedFunction();
        }
    }

    void EventFinished()
    {
        EventInProgress = false;
    }

    void ChangeToLightingSet(CutsceneLightingSet lightingSet, float changeDuration)
    {
        // A zero duration switches mood weight and lights instantly; any other duration blends
        // both over time.
        if (Mathf.Approximately(changeDuration, 0))
        {
            if (MoodManager.MoodCurrent != lightingSet.Mood)
            {
                MoodManager.SetMoodWeight(MoodManager.MoodCurrent, lightingSet.Mood, 1);
            }

            if(LightingSetCurrent != null)
            {
                LightingSetCurrent.UpdateWeight(0);
            }

            if (lightingSet != null)
            {
                lightingSet.UpdateWeight(1);
                LightingSetCurrent = lightingSet;
            }
        }
        else
        {
            if (lightingSet != null && MoodManager.MoodCurrent != lightingSet.Mood)
            {
                // The mood and the lights blend over the same duration with the same EaseInOutSine
                // curve, so they stay in step.
                MoodManager.ChangeMoodTimed(MoodManager.MoodCurrent, lightingSet.Mood, changeDuration, EaseType.EaseInOutSine);
            }

            StartCoroutine(RoutineTransitionLightingSet(lightingSet, changeDuration));
        }
    }

    IEnumerator RoutineTransitionLightingSet(CutsceneLightingSet lightingSet, float changeDuration)
    {
        float timer = 0;
        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / changeDuration);
                // The old set fades by the same eased amount the new set gains, so their weights
                // always sum to 1.
                float valueToAdd = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                if (LightingSetCurrent != null)
                {
                    LightingSetCurrent.UpdateWeight(1f - valueToAdd);
                }

                if (lightingSet != null)
                {
                    lightingSet.UpdateWeight(valueToAdd);
                }
            }

            yield return null;
        }

        // The current set is replaced only after the blend ends, so a transition started in the
        // meantime fades from the same old set.
        LightingSetCurrent = lightingSet;
    }

    void ChangeToCamera(Camera targetCamera, float changeDuration)
    {
        // Depth 0 with the camera's own position as the focus point describes the target camera's
        // exact pose.
        CamTargetPointData data = new CamTargetPointData(targetCamera.transform.position, 0, targetCamera.transform.rotation, targetCamera.fieldOfView, changeDuration);

        // In FollowingPlayer mode the cinematic camera is snapped to the point and the blend is done
        // through weight. Otherwise the stage camera moves to the target.
        if (CamStage.CameraMode == CameraMode.FollowingPlayer)
        {
            CamStage.SetFromCamTargetPointInstant(data, false);
            CamStage.ShiftWeightToCinematicCam(true, changeDuration);
        }
        else
        {
            CamStage.TransitionToCamTarget(data, changeDuration);
        }

        CamPointCurrent = data;
        HasCamPoint = true;
    }
}
