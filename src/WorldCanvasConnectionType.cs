/*
 * What a world canvas attaches to: camera centre, player, or offset points.
 */
using UnityEngine;

public enum WorldCanvasConnectionType 
{ 
    CameraCentre,
    Player,
    CameraCentreWithOffset,
    WorldPointWithOffset
}
