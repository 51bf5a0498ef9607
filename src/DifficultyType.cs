/*
 * Serializable difficulty levels; Easy, Normal and Hard are values zero to two in order.
 */
using UnityEngine;

[System.Serializable]
public enum DifficultyType
{
    Easy,
    Normal,
    Hard
}
