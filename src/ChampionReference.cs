using UnityEngine;

/// <summary>
/// Marks a champion's type; it has no setup step.
/// </summary>
public class ChampionReference : MonoBehaviour //No initiate as should all be used at once
{
    public ChampionType ChampionType;
}
