/*
 * Serializable pool entry pairing a blood spray prefab with its size and pool count.
 */
using UnityEngine;

[System.Serializable]
public struct BloodSprayObjData
{
    public GameObject BloodSprayObj;
    public BloodSpraySize Size;
    public int NumberInPool;
}
