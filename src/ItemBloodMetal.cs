/*
 * Collecting grants one blood metal without raising threat.
 */
using UnityEngine;

public class ItemBloodMetal : ItemPickup
{
    protected override void ItemCollected()
    {
        RunnerStage.CurrentGameData.GainBloodMetalWithoutThreatIncrease(1);
    }
}
