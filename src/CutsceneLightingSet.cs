/*
 * Group of lights plus an optional mood that a cutscene fades in and out as one unit. Initiate
 * records each light's intensity at that moment as its full value. UpdateWeight then scales every
 * light by a 0–1 weight, turning lights off at zero and back on above it. UpdateWeight needs the
 * list that Initiate builds.
 */
using System.Collections.Generic;
using UnityEngine;

public class CutsceneLightingSet : MonoBehaviour
{
    [SerializeField]
    List<Light> LightList;

    [SerializeField]
    public Mood Mood;

    List<CutsceneLight> CSLightList { get; set; }

    Stage Stage { get; set; }

    public void Initiate(Stage stage)
    {
        Stage = stage;

        CSLightList = new List<CutsceneLight>();
        if(LightList != null)
        {
            foreach (Light l in LightList)
            {
                CSLightList.Add(new CutsceneLight(l));
            }
        }

        if(Mood)
        {
            Mood.Initiate(stage.MoodManager, stage);
        }
    }

    public void UpdateWeight(float weight)
    {
        foreach (CutsceneLight l in CSLightList)
        {
            l.UpdateLightWeight(weight);
        }
    }

    class CutsceneLight
    {
        public Light Light;
        public float DefaultIntensity;

        public CutsceneLight(Light light)
        {
            Light = light;
            DefaultIntensity = light.intensity;
        }

        public void UpdateLightWeight(float weight)
        {
            // For example, a default intensity of 2 at weight 0.25 gives 0.5. At weight 0 the
            // light is disabled rather than left enabled at zero intensity.
            Light.intensity = DefaultIntensity * weight;
            if (Light.enabled)
            {
                if (Mathf.Approximately(weight, 0))
                {
                    Light.enabled = false;
                }
            }
            else
            {
                if (weight > 0)
                {
                    Light.enabled = true;
                }
            }
        }
    }
}
