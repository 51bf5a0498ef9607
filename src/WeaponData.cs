/*
 * Describes one weapon: its base data, which of three weapon kinds it is, whether it is owned, its
 * upgrade rank and the text codes used to name and describe it. Each constructor sets the kind and
 * a name prefix, then calls BaseSetup to derive the other codes and store the upgrade cost table.
 * The rank is bounded by that table, so it can only be set after construction, and save data later
 * overwrites both ownership and rank.
 */
using UnityEngine;

/// <summary>
/// One resource cost within an upgrade step: the resource required and how much of it.
/// </summary>
public struct UpgradeCostData
{
    public ResourceItemType ResourceItemType;
    public int Amount;

    public UpgradeCostData(ResourceItemType resourceType, int amount)
    {
        ResourceItemType = resourceType;
        Amount = amount;
    }
}

public class WeaponData
{
    public WeaponBaseData BaseData { get; set; }

    private int _Rank;
    public int Rank
    {
        get
        {
            return _Rank;
        }
        set
        {
            // Clamping means a saved rank of 7 with five cost tiers becomes 5, and a negative
            // value becomes 0.
            _Rank = Mathf.Clamp(value, 0, RankMax);
        }
    }

    public int RankMax
    {
        get
        {
            // Each outer entry is one upgrade tier holding all the resource costs for that step,
            // so the tier count is also the highest rank.
            return UpgradeCostArray.Length;
        }
    }

    public int RankMaxCurrent(CurrentGameData currentGameData)
    {
        // The SoulEater destroyer cannot be upgraded at all while NewGameCurrent is 0; every other
        // weapon can reach RankMax.
        if (BaseWeaponType == BaseWeaponType.Destroyer &&
            DestroyerType == DestroyerType.SoulEater &&
            currentGameData.NewGameCurrent == 0)
        {
            return 0;
        }

        return RankMax;
    }

    public UpgradeCostData[][] UpgradeCostArray;

    public bool Owned { get; set; }

    private string NameCode { get; set; }
    public string DescriptionCode { get; set; }
    public string EnhancementNameCode { get; set; }
    public string EnhancementDescriptionCode { get; set; }

    public BaseWeaponType BaseWeaponType { get; set; }
    public DestroyerType DestroyerType { get; set; }
    public MeleeType MeleeType { get; set; }
    public AuxiliaryType AuxiliaryType { get; set; }

    public WeaponData(WeaponBaseData baseData, DestroyerType type, bool owned, UpgradeCostData[][] upgradeCostArray)
    {
        BaseData = baseData;
        BaseWeaponType = BaseWeaponType.Destroyer;
        DestroyerType = type;
        NameCode = "DESTROYER_" + type.ToString();

        BaseSetup(owned, upgradeCostArray);
    }

    public WeaponData(WeaponBaseData baseData, MeleeType type, bool owned, UpgradeCostData[][] upgradeCostArray)
    {
        BaseData = baseData;
        BaseWeaponType = BaseWeaponType.Melee;
        MeleeType = type;
        NameCode = "MELEE_" + type.ToString();

        BaseSetup(owned, upgradeCostArray);
    }

    public WeaponData(WeaponBaseData baseData, AuxiliaryType type, bool owned, UpgradeCostData[][] upgradeCostArray)
    {
        BaseData = baseData;
        BaseWeaponType = BaseWeaponType.Auxiliary;
        AuxiliaryType = type;
        NameCode = "AUX_" + type.ToString();

        BaseSetup(owned, upgradeCostArray);
    }

    /// <summary>
    /// For a SoulEater destroyer, this yields the codes DESTROYER_SoulEater_DES,
    /// DESTROYER_SoulEater_ENHANCE and DESTROYER_SoulEater_ENHANCE_DES.
    /// </summary>
    void BaseSetup(bool owned, UpgradeCostData[][] upgradeCostArray)
    {
        DescriptionCode = NameCode + "_DES";
        EnhancementNameCode = NameCode + "_ENHANCE";
        EnhancementDescriptionCode = EnhancementNameCode + "_DES";

        Owned = owned;

        UpgradeCostArray = upgradeCostArray;
    }

    public string GetNameCode
    {
        get
        {
            // Only the SwordOfCarnage melee weapon switches to an alternate name code, and only
            // once it reaches its highest rank.
            if (BaseWeaponType == BaseWeaponType.Melee && MeleeType == MeleeType.SwordOfCarnage && Rank == RankMax)
            {
                return NameCode + "_ALT";
            }
            else
            {
                return NameCode;
            }
        }
    }

    public void UpdateFromSaveData(SavedWeaponData savedWeaponData)
    {
        Owned = savedWeaponData.Owned;
        Rank = savedWeaponData.Rank;
    }
}
