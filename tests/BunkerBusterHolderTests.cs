using System;
using UnityEngine;
using Xunit;

public class BunkerBusterHolderTests : IDisposable {
    public void Dispose() {
        StandInEngine.Reset();
    }

    [Fact]
    public void TheHolderStartsLoadedFiringEmptiesAndHidesTheBombAndLoadBombFillsItAgain() {
        // The prefab as the weapon's data holds it: the rack with its bomb and hold point.
        GameObject prefab = StandInEngine.NewAsset("Bunker Buster Holder");
        BunkerBusterHolder prefabHolder = prefab.AddComponent<BunkerBusterHolder>();
        prefabHolder.BombObj = new GameObject("Bomb");
        prefabHolder.BombObj.transform.SetParent(prefab.transform);
        prefabHolder.BombHoldPointTrans = prefabHolder.BombObj.transform;

        BunkerBusterHolder holder = UnityEngine.Object.Instantiate(prefab).GetComponent<BunkerBusterHolder>();
        holder.BombObj.SetActive(false);
        holder.Initiate(null, null);
        Assert.Equal(BunkerBuster_BombLoadingState.Loaded, holder.BombLoadingState);
        Assert.True(holder.BombObj.activeSelf);

        holder.Fire();
        Assert.Equal(BunkerBuster_BombLoadingState.Impacted, holder.BombLoadingState);
        Assert.False(holder.BombObj.activeSelf);

        holder.LoadBomb();
        Assert.Equal(BunkerBuster_BombLoadingState.Loaded, holder.BombLoadingState);
        Assert.True(holder.BombObj.activeSelf);
    }
}
