/*
 * Heat and cold states, each building state listed just before its full state.
 */
using UnityEngine;

public enum BurnStateType
{
    Off,
    BurnBuilding,
    Burning,
    ColdBuilding,
    Frozen,
    FrozenFall
}
