/*
 * Flash colour choices: white, red or blue, with white as default.
 */
using UnityEngine;

public enum FlashColourType
{
    White,
    Red,
    Blue
}
