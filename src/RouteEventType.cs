/*
 * Lists the eight kinds of route event, numbered from zero, EventTrigger first.
 */
using UnityEngine;
using UnityEngine.Events;

public enum RouteEventType
{
    EventTrigger,
    EnemySpawn,
    Stop,
    ChangeOffset,
    EnableHighSpeedMode,
    LineGroupSpawner,
    EnemyTokenAction,
    ChangeToRemoteControl
}
