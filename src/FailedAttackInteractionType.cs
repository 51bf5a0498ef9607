/*
 * When an attack fails, it either collides or passes through.
 */
using UnityEngine;

public enum FailedAttackInteractionType
{
    Collide,
    PassThrough
}
