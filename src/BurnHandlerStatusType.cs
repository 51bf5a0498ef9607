/*
 * Kind of status a burn handler applies: burn, cold or holy.
 */
using UnityEngine;

public enum BurnHandlerStatusType
{
    Burn,
    Cold,
    Holy
}
