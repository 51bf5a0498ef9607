/*
 * Camera either follows the player or runs in cinematic mode.
 */
using UnityEngine;

public enum CameraMode
{
    FollowingPlayer,
    Cinematic
}
