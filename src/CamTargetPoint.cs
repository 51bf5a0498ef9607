/*
 * Marks an editor-placed cinematic camera target: transform position and rotation give the focus
 * point and view, fields give FOV, depth and ease time, and selection draws a preview frustum.
 */
using UnityEngine;

public class CamTargetPoint : MonoBehaviour {
    public float FOV = 45;
    public float Depth = 5f;
    public float ChangeDuration = 2f;

    public Vector3 FocusPoint {
        get { return transform.position; }
    }

    public Quaternion Rotation {
        get { return transform.rotation; }
    }

    void OnDrawGizmosSelected() {
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
        Gizmos.color = Color.cyan;
        Gizmos.DrawFrustum(-Vector3.forward * Depth, FOV, Depth, .01f, 1.7777f);
    }

}
