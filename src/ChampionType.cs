/*
 * Identifies each champion enemy kind; VGuard is value zero and the default.
 */
using UnityEngine;

public enum ChampionType
{
    VGuard,
    MotherJelly,
    Drone,
    MountedTurret,
    PincerTurret,
    Spider,
    ClawFighter,
    Walker,
    VBlackGuard,
    JellyWarrior,
    BloodFlea
}
