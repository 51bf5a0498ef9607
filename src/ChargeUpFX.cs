/*
 * A charge-up effect built on PTFXBase that starts and stops a particle system, a flickering light
 * and a sound together. BaseInitiate must run first. It initializes the light and, when
 * SoundCanBeCutOff is set, creates a SoundLooper so the sound can be stopped later. Play does
 * nothing while already active, and Remove stops the effect, detaches it and destroys it after
 * AfterDeathTime.
 */
using UnityEngine;

public class ChargeUpFX : PTFXBase
{
    [SerializeField] private float AfterDeathTime = 1.0f;
    [SerializeField] private bool Loops = true;
    [SerializeField] private SoundData ChargeUpSound;
    [SerializeField] private bool SoundCanBeCutOff;

    public override void BaseInitiate(RunnerStage runnerStage)
    {
        base.BaseInitiate(runnerStage);

        if (FlickeringLight != null)
        {
            FlickeringLight.Initiate();
        }
        if (SoundCanBeCutOff == true)
        {
            SoundLooper = Stage.CreateSoundLooper(ChargeUpSound, transform, true, true, false);
        }
    }

    public void Play()
    {
        if (IsActive == false)
        {
            // With Loops off, IsActive stays false, so Play can retrigger at any time and Stop
            // does nothing.
            if (Loops == true)
            {
                IsActive = true;
            }

            if (PTFX != null)
            {
                PTFX.Play();
            }
            if (FlickeringLight != null)
            {
                FlickeringLight.FadeInLight(0.1f);
            }
            if (ChargeUpSound)
            {
                // A looper exists only when SoundCanBeCutOff is set; without it the sound plays
                // once through SoundPlayer.
                if (SoundLooper)
                {
                    SoundLooper.Play();
                }
                else
                {
                    SoundPlayer.PlaySound(ChargeUpSound);
                }
            }

            StartLightning();
        }
    }

    public void Stop()
    {
        if (IsActive == true)
        {
            IsActive = false;

            if (PTFX != null)
            {
                PTFX.Stop();
            }
            if (FlickeringLight != null)
            {
                FlickeringLight.FadeOutLight(0.15f);
            }

            if (SoundCanBeCutOff == true)
            {
                // Only the looper made in BaseInitiate is stopped; one-shot sounds keep playing.
                SoundLooper.Stop();
            }
        }
    }

    public void Remove()
    {
        Stop();
        // Unparenting keeps the object alive through the destroy delay even if its parent is
        // destroyed first.
        transform.SetParent(null);
        Destroy(gameObject, AfterDeathTime);
    }
}
