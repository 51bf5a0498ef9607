/*
 * Plays one looping layer from SoundArray, chosen by how many entities are counted, and crossfades
 * to the next or previous layer when the count crosses a threshold in SoundProgressionArray.
 * Loopers are created on demand through the stage and marked to destroy themselves when faded out;
 * Reset drops them without fading.
 */
using System;

[Serializable]
public class UnifiedSoundData
{
    public SoundData[] SoundArray;
    public int[] SoundProgressionArray;
    public float FadeDuration = 0.2f;

    private int Slot { get; set; }

    private SoundLooper[] SoundLooper { get; set; }

    public int EntityTotal { get; set; }

    public void AddOneEntity(Stage stage)
    {
        EntityTotal++;

        if (SoundLooper == null)
        {
            SoundLooper = new SoundLooper[SoundArray.Length];
        }

        // With thresholds {5, 10}, totals 1 to 4 play slot 0, and the fifth entity fades slot 0
        // out and moves to slot 1. Slot can reach SoundProgressionArray.Length, so SoundArray
        // needs one more entry than there are thresholds.
        if (Slot < SoundProgressionArray.Length && EntityTotal >= SoundProgressionArray[Slot])
        {
            if (SoundLooper[Slot] != null)
            {
                SoundLooper[Slot].FadeOut(FadeDuration);
            }

            Slot++;            
        }

        CheckSoundLooperExistsForSlot(stage);

        SoundLooper[Slot].FadeIn(FadeDuration);
    }

    private void CheckSoundLooperExistsForSlot(Stage stage)
    {
        if (SoundLooper[Slot] == null)
        {
            SoundLooper[Slot] = stage.CreateSoundLooper(SoundArray[Slot], stage.transform);
            SoundLooper[Slot].DestroyOnFadeOut = true;
        }
    }

    public void RemoveOneEntity(Stage stage)
    {
        EntityTotal--;

        // Moves down at most one slot per call. With threshold 5, dropping from 5 to 4 fades slot
        // 1 out and returns to slot 0. At zero entities the remaining layer fades out.
        if (Slot > 0 && EntityTotal < SoundProgressionArray[Slot - 1])
        {
            if (SoundLooper[Slot] != null)
            {
                SoundLooper[Slot].FadeOut(FadeDuration);
            }

            Slot--;            
        }

        CheckSoundLooperExistsForSlot(stage);

        if (EntityTotal > 0)
        {
            SoundLooper[Slot].FadeIn(FadeDuration);
        }
        else
        {
            SoundLooper[Slot].FadeOut(FadeDuration);
        }
    }

    public void Reset()
    {
        EntityTotal = 0;
        Slot = 0;
        SoundLooper = null;
    }
}
