/// <summary>
/// Whether the bunker buster holder has a bomb ready. Impacted is the empty holder after a shot,
/// until LoadBomb puts the next bomb in.
/// </summary>
public enum BunkerBuster_BombLoadingState
{
    Loaded,
    Impacted
}
