using UnityEngine;

/// <summary>
/// None is 0 and the default, even though its own comment limits when it should be chosen.
/// </summary>
[System.Serializable]
public enum DestroyerType
{
    None, //Should only be used when cutting off the player's destroyer
    Hellwraith,
    Hellhammer,
    BringerOfMayhem,
    Manowar,
    BringerOfLight,
    SoulEater
}
