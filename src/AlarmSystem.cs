/*
 * Drives an alarm. Go sets IsActive, calls FadeInLight on each light and starts a coroutine that
 * plays the alarm sound over and over. Stop clears the flag, which ends that loop after its
 * current wait, and calls FadeOutLight on each light.
 */
using System.Collections;
using UnityEngine;

public class AlarmSystem : MonoBehaviour
{
    [SerializeField] private RunnerStage RunnerStage;

    [SerializeField] private FlickeringLight[] LightArray;
    [SerializeField] private SoundData AlarmSound;

    private bool IsActive { get; set; }


    public void Go()
    {
        IsActive = true;
        foreach (FlickeringLight light in LightArray)
        {
            light.FadeInLight(0.5f);
        }

        StartCoroutine(RoutinePlaySound());
    }

    private IEnumerator RoutinePlaySound()
    {
        // The repeat interval is twice the first light's FlickerDuration, read once when the loop
        // starts; e.g. 0.4 gives a sound every 0.8 s. An empty LightArray throws here.
        float interval = LightArray[0].FlickerDuration * 2.0f;
        while (IsActive == true)
        {
            RunnerStage.SoundPlayer.PlaySound(AlarmSound);

            yield return new WaitForSeconds(interval);
        }
    }

    public void Stop()
    {
        IsActive = false;
        foreach (FlickeringLight light in LightArray)
        {
            light.FadeOutLight(0.5f);
        }
    }
}
