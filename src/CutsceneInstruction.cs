/*
 * Step kinds a cutscene can run: waits, camera transitions, light sets and events.
 */
using UnityEngine;

public enum CutsceneInstruction
{
    Wait,
    TransitionToCamera,
    ActivateLightSet,
    RunEvent,
    WaitForEventFinish,
    RunPlayerEvent
}
