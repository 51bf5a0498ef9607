/*
 * Light element whose intensity is its initial intensity times the mood weight, e.g. 2 at weight
 * 0.5 gives 1.
 */
using UnityEngine;

public class MoodLight : MoodElement
{
    [SerializeField]
    private Light Light;

    private float IntensityDefault;

    public override void Initiate(Stage stage)
    {
        if (!AlreadyInitiated)
        {
            // Read before base.Initiate, whose Activate(false) sets intensity to 0 through
            // UpdateMoodElement(0).
            IntensityDefault = Light.intensity;

            base.Initiate(stage);
        }
    }


    public override void UpdateMoodElement(float weight)
    {
        Light.intensity = IntensityDefault * weight;

        base.UpdateMoodElement(weight);
    }


    public override void Activate(bool com, bool activatedFromMood = true)
    {
        base.Activate(com, true);

        Light.enabled = com;
    }


    /// <summary>
    /// Toggles only the light, leaving IsActive unchanged.
    /// </summary>
    public void ActivateEditor(bool com)
    {
        Light.enabled = com;
    }
}
