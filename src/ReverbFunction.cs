/*
 * Delegate type for a void callback that takes one AudioReverbPreset.
 */
using UnityEngine;

public delegate void ReverbFunction(AudioReverbPreset audioReverbPreset);
