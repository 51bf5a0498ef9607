/*
 * Describes one music track in the inspector: its clip, volume, start point, fade-in, looping and
 * Id.
 */
using UnityEngine;

public class MusicData : MonoBehaviour
{
    public AudioClip AudioClip;
    [Range(0f,1f)]
    public float Volume = 1f;
    public float StartTime;
    public float FadeInDuration;
    public bool Loops = true;
    public string Id;
}
