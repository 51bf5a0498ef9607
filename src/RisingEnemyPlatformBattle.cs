/*
 * Coordinates the platforms. ET_Setup prepares each one, and ET_Go sets how many platform sets
 * must be beaten from the difficulty, then raises the platforms one after another.
 * PlatformSetTotal and PlatformsActive decide when DefeatedTrigger fires.
 */
using System.Collections.Generic;
using UnityEngine;

public class RisingEnemyPlatformBattle : MonoBehaviour
{
    [SerializeField]
    private RunnerStage RunnerStage;
    [SerializeField]
    private RisingEnemyPlatform[] PlatformArray;
    [SerializeField]
    private EventTrigger DefeatedTrigger;
    [SerializeField]
    private bool AlreadyDefeated;

    public int PlatformSetTotal { get; set; }
    public int PlatformsActive { get; set; }

    #region Battle Setup
    public void ET_Setup()
    {
        foreach (var platform in PlatformArray)
            platform.Setup(RunnerStage, this);
    }

    public void ET_Go()
    {
        // A difficulty not listed leaves PlatformSetTotal at its current value.
        switch (RunnerStage.CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy: PlatformSetTotal = 5; break;
            case DifficultyType.Normal: PlatformSetTotal = 6; break;
            case DifficultyType.Hard: PlatformSetTotal = 8; break;
        }
        StartCoroutine(RoutineInitialRise());
    }

    private IEnumerator<YieldInstruction> RoutineStartOffDefeated()
    {
        yield return new WaitForSeconds(0.5f);
        DefeatedTrigger.Trigger(RunnerStage);
    }

    private IEnumerator<YieldInstruction> RoutineInitialRise()
    {
        yield return new WaitForSeconds(1.5f);
        // The first platform rises after 1.5 seconds and each next one 2.5 seconds later, reusing
        // one wait instance.
        var platformRiseInterval = new WaitForSeconds(2.5f);

        foreach (var platform in PlatformArray)
        {
            platform.Rise(false);
            yield return platformRiseInterval;
        }
    }
    #endregion

    #region Battle Flow
    public bool PlatformDefeated()
    {
        // Returns whether sets remain after this one. For example, starting at 6, the first defeat
        // leaves 5 and returns true.
        PlatformSetTotal--;

        if (PlatformSetTotal > 0)
            return true;

        return false;
    }
    
    public void PlatformFullyLowered()
    {
        PlatformsActive--;

        // Fires only once no platform is raised and no sets remain.
        if (PlatformsActive == 0 && PlatformSetTotal <= 0)
            DefeatedTrigger.Trigger(RunnerStage);
    }
    #endregion
}
