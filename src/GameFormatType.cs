/*
 * Distribution format with three values; DRMFree is value zero and the default.
 */
using UnityEngine;

public enum GameFormatType
{
    DRMFree,
    Steam,
    GOG
}
