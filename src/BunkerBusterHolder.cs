using UnityEngine;

/// <summary>
/// The bomb rack on the destroyer arm. It starts loaded; firing empties it and LoadBomb fills it
/// again, showing the held bomb only while one is loaded.
/// </summary>
public class BunkerBusterHolder : EquippedWeapon
{
    public Transform BombHoldPointTrans;

    public GameObject BombObj;

    public BunkerBuster_BombLoadingState BombLoadingState { get; set; }

    public void Initiate(RunnerStage runnerStage, Player player)
    {
        base.Initiate(runnerStage, player, null);
        LoadBomb();
    }

    public void Fire()
    {
        BombLoadingState = BunkerBuster_BombLoadingState.Impacted;
        if (BombObj)
        {
            BombObj.SetActive(false);
        }
    }

    public void LoadBomb()
    {
        BombLoadingState = BunkerBuster_BombLoadingState.Loaded;
        if (BombObj)
        {
            BombObj.SetActive(true);
        }
    }
}
