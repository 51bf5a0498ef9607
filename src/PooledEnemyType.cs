/*
 * Identifies each enemy kind held in pools. Unity serializes enum fields as integers, so inserting
 * a kind before others shifts every later value and changes what serialized fields refer to.
 */
using UnityEngine;

public enum PooledEnemyType
{
    Jelly,
    DroneMiner,
    DroneBasic,
    Biter,
    PlainsGrunt,
    PlainsSwarm,
    VGuard,
    PincerTurret,
    MaggotTurret,
    HawkFighter,
    ClawFighter,
    JetBike,
    StormJelly,
    CarriedDrone,
    CityTunnelDrone,
    DemonSpirit,
    VGuardJellied,
    StoneGolem,
    Harvester,
    Acolyte,
    MechPriest,
    DragonFlame,
    HaloDrone,
    PriestBot,
    Spider,
    Swarmer,
    JellyWarrior,
    VGuardJelliedElite,
    Bat,
    MountedBioTurret,
    ResistanceFighter,
    BlackGuard
}
