/*
 * Serializable flammability; Average is zero, and values aren't ordered by how flammable.
 */
using UnityEngine;

[System.Serializable]
public enum Flammability
{
    Average,
    High,
    Low,
    Instant,
    Immune
}
