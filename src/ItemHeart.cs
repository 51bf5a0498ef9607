using UnityEngine;

public class ItemHeart : ItemPickup
{
    public bool IsBlueHeart;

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
        rotation = Quaternion.LookRotation(-RunnerStage.MainRouteForward);
        base.Go(pos, rotation, force, itemToken, grows, findScreenType, usesNewMovementType, movementType, itemId);
    }

    protected override void ItemCollected()
    {
        // Mech uses the heart's colour: a red heart heals 1 HP, a blue one gives 500 energy. Any
        // other player type heals Therion by 1, whatever the colour.
        if (RunnerStage.PlayerControl.PlayerType == PlayerType.Mech)
        {
            if (!IsBlueHeart)
            {
                RunnerStage.Player.PlayerFX.PlayHealFX();
                RunnerStage.Player.HP++;
            }
            else
            {
                RunnerStage.Player.Energy += Constants.Player.EnergyBlueHeart;
            }
        }
        else
        {
            RunnerStage.PlayerControl.Therion.HP++;
        }
    }
}
