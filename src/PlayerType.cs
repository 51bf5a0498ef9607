/*
 * Player form is either mech or Therion, mech by default.
 */
using UnityEngine;

public enum PlayerType
{
    Mech,
    Therion
}
