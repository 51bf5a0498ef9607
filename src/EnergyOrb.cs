/*
 * Defines a pickup whose effect depends on a serialized orb kind. Energy orbs add a per-instance
 * amount, fuel orbs add a fixed amount, and vigor orbs raise max HP by one, then refill HP, energy
 * and fuel and play the heal effect.
 */
using UnityEngine;

public class EnergyOrb : ItemPickup
{
    [SerializeField] private OrbType OrbType;

    private int EnergyValue { get; set; }

    public override void Go(
        Vector3 pos,
        Quaternion rotation,
        Vector3 force,
        ItemToken itemToken,
        bool grows,
        FindScreenType findScreenType,
        bool usesNewMovementType = false,
        ItemMovementType movementType = ItemMovementType.Static,
        int itemId = 0)
    {
        // The generic itemId slot carries the energy amount. For example, spawning with itemId 25
        // makes an Energy orb add 25, and the default 0 adds nothing.
        EnergyValue = itemId;
        base.Go(pos, rotation, force, itemToken, grows, findScreenType, usesNewMovementType, movementType, itemId);
    }

    protected override void ItemCollected()
    {
        switch (OrbType)
        {
            case OrbType.Energy:
                RunnerStage.Player.Energy += EnergyValue;
                break;

            case OrbType.Fuel:
                RunnerStage.Player.Fuel += Constants.Player.FuelPerOrb;
                break;

            case OrbType.Vigor:
                RunnerStage.Player.HPMax++;
                RunnerStage.Player.HP = RunnerStage.Player.HPMax;
                RunnerStage.Player.Energy = RunnerStage.Player.EnergyMax;
                RunnerStage.Player.Fuel = RunnerStage.Player.FuelMax;
                RunnerStage.Player.PlayerFX.PlayHealFX();
                break;
        }
    }
}
