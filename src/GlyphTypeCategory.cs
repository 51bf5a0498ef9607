/*
 * Button glyph family; Unknown is value zero, so unset fields read as unknown.
 */
using UnityEngine;

public enum GlyphTypeCategory
{
    Unknown,
    Playstation,
    Switch,
    Xbox
}
