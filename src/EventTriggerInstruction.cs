/*
 * Instruction kinds an event trigger step can perform, from pauses and messages to music, camera,
 * player and stage control. Pause is value zero, so new steps default to pausing.
 */
using UnityEngine;

public enum EventTriggerInstruction
{
    Pause,
    ActivateOpen,
    DeactivateClose,
    ChangeArea,
    SendMessage,
    SendMessageData,
    StageEntry,
    EnableHighSpeedMode,
    EnableActions,
    ContinueRouteMovement,
    WaitForEventToFinish,
    FinishStage,
    PlayMusic,
    FadeOutMusic,
    WaitForEnemyToBeDestroyed,
    EnablePlayerControl,
    CameraFocus,
    AutoMoveToNextNode,
    SendMessageToTokenSpawn,
    PlayPTFX,
    StopPTFX,
    TurnPlayer,
    ChangeMood,
    SaveSelf,
    PlayEndOfStageRiff
}
