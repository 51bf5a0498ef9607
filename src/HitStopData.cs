/*
 * Carries the delay, freeze duration and time scale that Stage.ApplyHitStop turns into a
 * freeze-frame.
 */
using UnityEngine;
using System;

[Serializable]
public struct HitStopData {

    public float Delay;
    public float Duration;
    public float TimeScale;

    public HitStopData(float delay, float duration, float timeScale) {

        Delay = delay;
        Duration = duration;
        TimeScale = timeScale;
    }
}
