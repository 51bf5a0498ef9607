/*
 * Inspector settings for one sound effect, read by SoundAudioSource: clip, volume, pitch range,
 * looping and time-scale handling.
 */
using UnityEngine;

public class SoundData : MonoBehaviour
{
    public AudioClip AudioClip;
    [Range(0f, 1f)]
    public float Volume = 1f;
    public float PitchMin = 1f;
    public float PitchMax = 1f;
    public bool Loops;
    public bool IgnoreTimeScale;
    public string Id;
}
