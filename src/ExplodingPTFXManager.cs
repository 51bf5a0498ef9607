/*
 * Forwards stage setup and explosion calls to each listed particle effect; a light explosion plays
 * only the effects flagged as part of it, and a full one plays them all.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This manager is for from explosions, non looping particles
/// </summary>
public class ExplodingPTFXManager : MonoBehaviour
{
    public List<ExplodingPTFX> ExplodingPTFXList;

    public void Initiate(RunnerStage runnerStage)
    {
        foreach (var part in ExplodingPTFXList)
        {
            part.Initiate(runnerStage);
        }
    }

    public void Explode(bool isPooled, bool isLightExplosion = false)
    {
        foreach (var part in ExplodingPTFXList)
        {
            if (isLightExplosion == false || (isLightExplosion == true && part.IsPartOfLightExplosion == true))
            {
                part.Go(isPooled);
            }
        }
    }
}
