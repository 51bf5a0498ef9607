/*
 * Hit sound choice: none, basic or light, with none as the default.
 */
using UnityEngine;

public enum HitSoundType
{
    None,
    Basic,
    Light
}
