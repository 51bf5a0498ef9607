/*
 * Pickup that spawns facing back along the main route and, when collected, asks the player's buff
 * manager for berserk with a value of 30.
 */
using UnityEngine;

public class ItemBerserk : ItemPickup
{
    public override void Go(
        Vector3 pos,
        Quaternion rotation,
        Vector3 force,
        ItemToken itemToken,
        bool grows, FindScreenType findScreenType,
        bool usesNewMovementType = false,
        ItemMovementType movementType = ItemMovementType.Static,
        int itemId = 0)
    {
        // The passed rotation is ignored.
        rotation = Quaternion.LookRotation(-RunnerStage.MainRouteForward);
        base.Go(pos, rotation, force, itemToken, grows, findScreenType, usesNewMovementType, movementType, itemId);
    }

    protected override void ItemCollected()
    {
        RunnerStage.Player.BuffManager.PickedUpBerserk(30);
    }
}
