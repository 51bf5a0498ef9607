/*
 * Message kinds about blood metal; WaveDestroyed is the only value, so also the default.
 */
using UnityEngine;

public enum BloodMetalMessageType
{
    WaveDestroyed
}
