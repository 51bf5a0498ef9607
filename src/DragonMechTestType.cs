/*
 * Serializable test starting points for one boss sequence; Off is value zero, so testing stays off
 * by default.
 */
using UnityEngine;

[System.Serializable]
public enum DragonMechTestType
{
    Off,
    SkipIntro,
    DragonMechSecondPhase,
    DragonMechSecondPhaseLowHealth,
    DragonMechFinalPhase,
    DragonMechDeath,
    DragonSkullShipStart,
    DragonSkullShipDeath,
    VrollDeath1,
    VrollDeath2
}
