// Stands in for the DynamicBone plug-in: the bone chain component keeps its root and blend weight and moves no bones.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public Transform m_Root;

    /// <summary>
    /// How much of the simulated motion is applied, from 0 to 1.
    /// </summary>
    public float m_BlendWeight = 1f;
}
