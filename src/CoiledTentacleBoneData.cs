/*
 * Serializable per-bone tentacle data: the bone, its stretched angle, distance values, pulse and
 * weave timing, and a box collider.
 */
using UnityEngine;

[System.Serializable]
public struct CoiledTentacleBoneData
{
    public Transform Bone;
    public float StretchedAngle;
    public float DistanceDecimal;
    public float ToPreviousDistanceDecimal;
    public float PulsateTimeOffset;
    public float PulsateMultiplier;
    public float WeaveTimeOffset;
    public BoxCollider Collider;
}
