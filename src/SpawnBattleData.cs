using System;
using UnityEngine;

/// <summary>
/// ActiveLimit caps how many are alive at once and SpawnTotal caps how many appear overall, so
/// SpawnTotal is expected to be at least ActiveLimit.
/// </summary>
[System.Serializable]
public struct SpawnBattleData
{ 
    public int ActiveLimit; //How many trick spinners can be in the stage at once?
    public int SpawnTotal; //How many in total to spawn in
}
