/*
 * Stores one position, rotation and scale as serialized fields on a GameObject.
 */
using UnityEngine;

public class PolyFixerRecorder : MonoBehaviour
{
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Scale;
}
