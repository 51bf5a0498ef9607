/*
 * Three trooper spawn styles, with FallFromCeiling as the zero default.
 */
using UnityEngine;

public enum TrooperSpawnType 
{ 
    FallFromCeiling,
    AxeTrooper,
    GroundTrooperLeapIn
}
