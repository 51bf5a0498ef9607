/*
 * Identifies the speaker of a TextEventItem; None is the last value, not the zero default.
 */
using UnityEngine;

[System.Serializable]
public enum SpeakerType
{
    Hekate,
    Therion,
    Anvin,
    JellyQueen,
    Tycrid,
    Carnack,
    Vykham,
    Xyla,
    Garrex,
    Zharn,
    ResistanceFighter,
    Vroll,
    AngelOfDestruction,
    Herrick,
    VrollComs,
    None
}
