/*
 * Serializable snapshot of one run's progress: stage and checkpoint position, difficulty,
 * currencies, kill and discovery stats, tutorial flags, equipped gear and the owned weapon and
 * module inventories. Copy overwrites every field of this instance with the values held by another
 * GameData.
 */
using System.Collections.Generic;

[System.Serializable]
public class GameData
{
    public StageType StageType;
    public bool DamageTakenCurrentStage;
    public int DeathCount;
    public int CheckpointCurrent;
    public int NewGameCurrent;
    public DifficultyType Difficulty;
    public bool IsOneHitMode;
    public int BloodMetal;
    public int OverallBloodMetal;
    public int BloodOfValfaris;
    public int OverallBloodOfValfaris;
    public bool[] SoulEaterPiecesFoundArray;
    public int KillCount;
    public int ChampionsSlain;
    public int ThreatLevel;
    public int OrbiterTotal;
    public bool IsPoweredUp;
    public float TimeSeconds;
    public List<string> SecretsDiscovered;
    public int TutorialProgress;
    public bool HasCollectedPowerUp;
    public bool HasSeenPowerUpWindowDescription;
    public int JellySpyKills;
    public int FuelCanistersDestroyed;
    public int CheckpointsDestroyed;

    public DestroyerType EquippedDestroyer;
    public MeleeType EquippedMelee;
    public AuxiliaryType EquippedAuxiliary;

    /// <summary>
    /// One entry per equipped module slot; the slot count is whatever length the assigned array
    /// has.
    /// </summary>
    public ModuleType[] EquippedModules;


    /// <summary>
    /// Weapon inventories map each weapon type to its saved data, while ModuleInventory maps a
    /// module type only to a flag.
    /// </summary>
    public Dictionary<DestroyerType, SavedWeaponData> DestroyerInventory;
    public Dictionary<MeleeType, SavedWeaponData> MeleeInventory;
    public Dictionary<AuxiliaryType, SavedWeaponData> AuxiliaryInventory;

    public Dictionary<ModuleType, bool> ModuleInventory;



    /// <summary>
    /// Assignment is field by field, so numbers, flags and enums are duplicated but arrays, lists
    /// and dictionaries are shared: afterwards both instances point at the same
    /// SoulEaterPiecesFoundArray, SecretsDiscovered, EquippedModules and inventories, and a change
    /// made through one shows in the other. A null copyFrom throws NullReferenceException on the
    /// first read.
    /// </summary>
    public void Copy(GameData copyFrom)
    {
        StageType = copyFrom.StageType;
        DeathCount = copyFrom.DeathCount;
        DamageTakenCurrentStage = copyFrom.DamageTakenCurrentStage;
        CheckpointCurrent = copyFrom.CheckpointCurrent;
        NewGameCurrent = copyFrom.NewGameCurrent;
        Difficulty = copyFrom.Difficulty;
        IsOneHitMode = copyFrom.IsOneHitMode;
        BloodMetal = copyFrom.BloodMetal;
        OverallBloodMetal = copyFrom.OverallBloodMetal;
        BloodOfValfaris = copyFrom.BloodOfValfaris;
        OverallBloodOfValfaris = copyFrom.OverallBloodOfValfaris;
        SoulEaterPiecesFoundArray = copyFrom.SoulEaterPiecesFoundArray;
        KillCount = copyFrom.KillCount;
        ChampionsSlain = copyFrom.ChampionsSlain;
        ThreatLevel = copyFrom.ThreatLevel;
        OrbiterTotal = copyFrom.OrbiterTotal;
        IsPoweredUp = copyFrom.IsPoweredUp;
        CheckpointsDestroyed = copyFrom.CheckpointsDestroyed;
        TimeSeconds = copyFrom.TimeSeconds;
        SecretsDiscovered = copyFrom.SecretsDiscovered;
        JellySpyKills = copyFrom.JellySpyKills;
        FuelCanistersDestroyed = copyFrom.FuelCanistersDestroyed;
        TutorialProgress = copyFrom.TutorialProgress;
        HasCollectedPowerUp = copyFrom.HasCollectedPowerUp;
        HasSeenPowerUpWindowDescription = copyFrom.HasSeenPowerUpWindowDescription;

        EquippedDestroyer = copyFrom.EquippedDestroyer;
        EquippedMelee = copyFrom.EquippedMelee;
        EquippedAuxiliary = copyFrom.EquippedAuxiliary;
        EquippedModules = copyFrom.EquippedModules;

        DestroyerInventory = copyFrom.DestroyerInventory;
        MeleeInventory = copyFrom.MeleeInventory;
        AuxiliaryInventory = copyFrom.AuxiliaryInventory;

        ModuleInventory = copyFrom.ModuleInventory;
    }
}
