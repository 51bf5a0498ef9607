/*
 * Mission complete scene: game complete, demo complete, or completion stats.
 */
using UnityEngine;

public enum MissionCompleteSceneType
{
    GameComplete,
    DemoComplete,
    CompletionStats
}
