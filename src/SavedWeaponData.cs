/*
 * Serializable record of whether a weapon is owned, and its rank.
 */
using UnityEngine;

#region SAVED WEPAON

[System.Serializable]
public struct SavedWeaponData
{
    public bool Owned;
    public int Rank;

    public SavedWeaponData(bool owned, int rank)
    {
        Owned = owned;
        Rank = rank;
    }
}

#endregion
