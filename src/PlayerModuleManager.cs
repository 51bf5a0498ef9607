/*
 * Applies equipped modules to the player. It turns the slot array in CurrentGameData into a
 * per-module flag dictionary, resets stats to defaults, then applies each equipped module's stat
 * changes, effect pools and energy or HP changes. InitiateFirst must run before anything reads
 * ModuleEquippedDictionary, since UpdateModuleEffects reads the previous flags before clearing
 * them. Initiate then empties slots past ModuleTotal and applies effects for the stage start.
 * SetModule only rearranges slots, so UpdateModuleEffects must follow for a change to take effect.
 * Other player code reads the exposed values and calls CriticalHit, UpdateHP and
 * ActivateXylasRageExternal for the triggered effects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerModuleManager : MonoBehaviour
{
    [SerializeField] private Player Player = null;

    // Revenge Burst
    [SerializeField] private PTFXPool RevengeBurstPool = null;
    /// <summary>
    /// The second and third burst stages are instanced once when Revenge Burst is equipped and
    /// played at HP 2 and 1.
    /// </summary>
    [SerializeField] private GameObject RevengeBurstObj2 = null;
    [SerializeField] private GameObject RevengeBurstObj3 = null;

    // Crash Burst
    [SerializeField] public PTFXPool CrashWavePool = null;

    // Heart of Xyla
    [SerializeField] private PooledPTFX HeartOfXylaPTFX = null;

    // Magnet
    [SerializeField] private PooledPTFX AttractItemPTFX = null;

    // Soul of the Titan
    [SerializeField] public PTFXPool TitanSlashPool = null;

    PooledPTFX RevengeBurstPTFX2
    {
        get; set;
    }

    PooledPTFX RevengeBurstPTFX3
    {
        get; set;
    }

    // Fixed primary game constants
    const int EnergyConverterExtraEnergy = 400;
    const int EnergyConverterExtraEnergyOneHitMode = 200;
    /// <summary>
    /// Rally swaps the default cost for the reduced one in UpdateModuleEffects.
    /// </summary>
    const int BoostFuelCostDefault = 500;
    const int BoostFuelCostReduced = 333;

    #region References

    private RunnerStage RunnerStage
    {
        get { return Player.RunnerStage; }
    }

    private CurrentGameData CurrentGameData
    {
        get { return RunnerStage.CurrentGameData; }
    }

    private PlayerWeaponManager WeaponManager
    {
        get { return Player.WeaponManager; }
    }

    private ObjectPoolManager ObjectPoolManager
    {
        get { return RunnerStage.ObjectPool; }
    }

    #endregion References

    /// <summary>
    /// Reads and writes go straight to CurrentGameData, so slot changes land in that game data
    /// object.
    /// </summary>
    private ModuleType[] EquippedModules
    {
        get { return CurrentGameData.EquippedModules; }
        set { CurrentGameData.EquippedModules = value; }
    }

    /// <summary>
    /// Holds one entry per ModuleType except None, built by InitiateFirst. Reading it earlier
    /// throws, because the dictionary is null.
    /// </summary>
    public Dictionary<ModuleType, bool> ModuleEquippedDictionary
    {
        get; set;
    }

    // Module values
    public float VerticalSpeed
    {
        get; set;
    }

    public float VerticalAcc
    {
        get; set;
    }

    public float HeartOfXylaDamageMultiplier
    {
        get; set;
    }

    public float HeartOfXylaCriticalDamageMultiplier
    {
        get; set;
    }

    public float InvulnerabilityDuration
    {
        get; set;
    }

    public int EnergyPassiveRestorationAmount
    {
        get; set;
    }

    public int BaseHP
    {
        get
        {
            // Energy Converter costs one base HP outside one-hit mode. For example, a base of 3
            // becomes 2.
            if (ModuleEquippedDictionary[ModuleType.EnergyConverter] && !CurrentGameData.IsOneHitMode)
            {
                return CurrentGameData.PlayerBaseHP - 1;
            }
            else
            {
                return CurrentGameData.PlayerBaseHP;
            }
        }
    }

    private bool HeartOfXylaEquipped
    {
        get; set;
    }

    public bool HeartOfXylaActive
    {
        get; set;
    }

    public bool ItemMagnetEquipped
    {
        get; set;
    }

    public bool EnergyConverterEquipped
    {
        get; set;
    }

    public int BoostFuelCost
    {
        get; set;
    }

    #region Setup

    public void InitiateFirst()
    {
        // Create dictionary
        ModuleEquippedDictionary = new Dictionary<ModuleType, bool>();

        foreach (ModuleType moduleType in Enum.GetValues(typeof(ModuleType)))
        {
            if (moduleType != ModuleType.None)
            {
                ModuleEquippedDictionary[moduleType] = false;
            }
        }
    }

    public void Initiate()
    {
        // Bit of a bodge but if we are ever using one of the slots that are no longer available, remove it so that it doesn't throw on exceptions!
        for (int i = 0; i < CurrentGameData.EquippedModules.Length; i++)
        {
            // Any slot index above ModuleTotal - 1 is emptied. For example, with 3 slots and
            // ModuleTotal 2, slot 2 becomes None.
            if (i > CurrentGameData.ModuleTotal - 1)
            {
                CurrentGameData.EquippedModules[i] = ModuleType.None;
            }
        }

        RevengeBurstPool.ResetForStartOfStage();
        CrashWavePool.ResetForStartOfStage();

        UpdateModuleEffects(true);
    }

    public void SetModule(ModuleType newModuleType, int slot)
    {
        // If the new module already sits in another slot, that slot receives this slot's old
        // module, so a module never appears twice. For example, [A, B, None] with SetModule(A, 1)
        // becomes [B, A, None]. Passing None just empties the slot.
        ModuleType previousModule = EquippedModules[slot];

        for (int i = 0; i < EquippedModules.Length; i++)
        {
            if (i != slot)
            {
                if (newModuleType != ModuleType.None)
                {
                    if (EquippedModules[i] == newModuleType)
                    {
                        EquippedModules[i] = previousModule;
                    }
                }
            }
        }

        // Finally, set the desired module into its new slot
        EquippedModules[slot] = newModuleType;
    }

    public void UpdateModuleEffects(bool isStartOfStage = false)
    {
        // Store pre-value for changable modules
        bool energyConverterPreValue = ModuleEquippedDictionary[ModuleType.EnergyConverter];
        // Previous flags are captured before ResetModuleValues clears them, because one-off work
        // (instancing, pool add or remove, HP changes) runs only on a change.
        bool crashWavePreValue = ModuleEquippedDictionary[ModuleType.SoulOfTheBanshee] || ModuleEquippedDictionary[ModuleType.CrashBurst];
        bool heartOfXylaPreValue = ModuleEquippedDictionary[ModuleType.HeartOfXyla];
        bool revengeBurstPreValue = ModuleEquippedDictionary[ModuleType.RevengeBurst];

        // Set values for constant effect stats
        ResetModuleValues();

        // Reset enum flags
        foreach (ModuleType moduleType in EquippedModules)
        {
            // Flags are rebuilt from the slots after the reset, so only currently equipped modules
            // are true.
            ModuleEquippedDictionary[moduleType] = true;
        }

        // Item Magnet
        if (ModuleEquippedDictionary[ModuleType.ItemMagnet])
        {
            ItemMagnetEquipped = true;
        }

        // Revenge Burst
        if (ModuleEquippedDictionary[ModuleType.RevengeBurst])
        {
            // ResetModuleValues removes this pool each time, so it is re-initiated on every update
            // while equipped.
            ObjectPoolManager.InitiatePTFXPool(RevengeBurstPool, RunnerStage);
        }

        // The extra burst instances are created or destroyed only when Revenge Burst is gained or
        // lost.
        if (ModuleEquippedDictionary[ModuleType.RevengeBurst] != revengeBurstPreValue)
        {
            if (ModuleEquippedDictionary[ModuleType.RevengeBurst])
            {
                RevengeBurstPTFX2 = Instantiate(RevengeBurstObj2).GetComponent<PooledPTFX>();
                RevengeBurstPTFX2.Initiate(null, RunnerStage);
                RevengeBurstPTFX3 = Instantiate(RevengeBurstObj3).GetComponent<PooledPTFX>();
                RevengeBurstPTFX3.Initiate(null, RunnerStage);
            }
            else
            {
                if (RevengeBurstPTFX2 != null) Destroy(RevengeBurstPTFX2.gameObject);
                if (RevengeBurstPTFX3 != null) Destroy(RevengeBurstPTFX3.gameObject);
            }
        }

        // Energy converter            
        if (ModuleEquippedDictionary[ModuleType.EnergyConverter])
        {
            EnergyConverterEquipped = true;
        }

        // Crash burst
        if (ModuleEquippedDictionary[ModuleType.CrashBurst])
        {
            ObjectPoolManager.InitiatePTFXPool(CrashWavePool, RunnerStage);
        }

        // Rally
        if (ModuleEquippedDictionary[ModuleType.Rally])
        {
            BoostFuelCost = BoostFuelCostReduced;
            RunnerStage.PlayerHUD.BoostBar.UpdateBoostBG(true);
        }

        // Energiser
        if (ModuleEquippedDictionary[ModuleType.Energiser])
        {
            EnergyPassiveRestorationAmount = 5;
        }

        if (WeaponManager.MeleeAction != null)
        {
            // Runs after the flags are rebuilt so the melee action sees the current modules.
            WeaponManager.MeleeAction.ModulesUpdated(); // Updates Energy Drain
        }

        // Soul of the Titan
        if (ModuleEquippedDictionary[ModuleType.SoulOfTheTitan])
        {
            ObjectPoolManager.InitiatePTFXPool(TitanSlashPool, RunnerStage);
        }

        // Heart of Xyla
        HeartOfXylaEquipped = ModuleEquippedDictionary[ModuleType.HeartOfXyla];

        if (ModuleEquippedDictionary[ModuleType.HeartOfXyla] != heartOfXylaPreValue)
        {
            if (ModuleEquippedDictionary[ModuleType.HeartOfXyla])
            {
                ObjectPoolManager.AddPTFXPool(PooledPTFXType.XylaRageHit);
            }
            else
            {
                ObjectPoolManager.RemovePTFXPool(PooledPTFXType.XylaRageHit);
            }
        }

        // Crash wave PTFX
        bool isCrashWaveUpdated = ModuleEquippedDictionary[ModuleType.SoulOfTheBanshee] || ModuleEquippedDictionary[ModuleType.CrashBurst];
        
        // Banshee and Crash Burst share the ghost pools, which change only when the combined state
        // flips. Swapping one module for the other keeps them.
        if (isCrashWaveUpdated != crashWavePreValue)
        {
            if (isCrashWaveUpdated)
            {
                RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.GhostImpactSmall);
                RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.BansheeGhost);
            }
            else
            {
                RunnerStage.ObjectPool.RemovePTFXPool(PooledPTFXType.GhostImpactSmall);
                RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.BansheeGhost);
            }
        }

        // Adjust energy
        if (ModuleEquippedDictionary[ModuleType.EnergyConverter] != energyConverterPreValue)
        {
            if (ModuleEquippedDictionary[ModuleType.EnergyConverter])
            {
                if (!CurrentGameData.IsOneHitMode)
                {
                    Player.EnergyMax = 1400;
                    RunnerStage.Player.HPMax--;
                }
                else
                {
                    Player.EnergyMax = 1200;
                }

                if (Player.HP > BaseHP)
                {
                    Player.HP--;
                }

            }
            else
            {
                Player.EnergyMax = 1000;

                if (!CurrentGameData.IsOneHitMode)
                {
                    RunnerStage.Player.HPMax++;
                    Player.HP++;
                }
            }

            Player.Energy = Player.EnergyMax;
            RunnerStage.PlayerHUD.UpdateEnergyBar(Player.EnergyMax);
        }
    }
    #endregion Setup

    /// <summary>
    /// Clears every flag, restores default stat values and the boost bar background, and removes
    /// the three module pools so UpdateModuleEffects can re-add only what is equipped.
    /// </summary>
    private void ResetModuleValues()
    {
        foreach (ModuleType moduleType in Enum.GetValues(typeof(ModuleType)))
        {
            if (moduleType != ModuleType.None)
            {
                ModuleEquippedDictionary[moduleType] = false;
            }
        }

        // Item Magnet
        ItemMagnetEquipped = false;

        // Energy convert
        EnergyConverterEquipped = false;

        // Heart of Xyla
        HeartOfXylaEquipped = false;

        InvulnerabilityDuration = Constants.Player.InvulnerabilityDuration;
        EnergyPassiveRestorationAmount = 3;
        VerticalSpeed = 5f;
        VerticalAcc = 50f;
        HeartOfXylaDamageMultiplier = 1f;
        HeartOfXylaCriticalDamageMultiplier = 1f;
        BoostFuelCost = BoostFuelCostDefault;
        RunnerStage.PlayerHUD.BoostBar.UpdateBoostBG(false);

        // Pools
        CrashWavePool.Remove();
        TitanSlashPool.Remove();
        RevengeBurstPool.Remove();
    }

    #region Special Effects

    /// <summary>
    /// Turning rage on needs Heart of Xyla equipped, while turning it off always goes through.
    /// </summary>
    public void ActivateXylasRageExternal(bool com)
    {
        if (com)
        {
            if (HeartOfXylaEquipped)
            {
                ActivateHeartOfXyla(true);
            }
        }
        else
        {
            ActivateHeartOfXyla(false);
        }
    }

    void ActivateHeartOfXyla(bool com)
    {
        // While active, damage is scaled by 1.4 and critical damage by 1.2, and deactivating
        // restores 1 for both.
        if (HeartOfXylaActive != com)
        {
            HeartOfXylaActive = com;

            if (com)
            {
                RunnerStage.UISystem.TextManager.ShowMessage("MSG_XylaRage", true, TextAnchor.UpperCenter);

                HeartOfXylaPTFX.Go(RunnerStage);

                HeartOfXylaDamageMultiplier = 1.4f;
                HeartOfXylaCriticalDamageMultiplier = 1.2f;
            }
            else
            {
                HeartOfXylaPTFX.Stop(0.35f);

                HeartOfXylaDamageMultiplier = 1f;
                HeartOfXylaCriticalDamageMultiplier = 1f;
            }
        }
    }

    public bool CriticalHit(DamageData damageData, Quaternion ptfxRot)
    {
        // Returns true whenever Soul of the Titan is equipped, even if the pool had no slash free
        // to play.
        if (ModuleEquippedDictionary[ModuleType.SoulOfTheTitan])
        {
            PooledPTFX ptfx = TitanSlashPool.PullPTFX();

            if (ptfx != null)
            {
                ptfx.transform.position = damageData.HitPoint;
                ptfx.transform.rotation = ptfxRot;
                ptfx.SetEntityToIgnoreForExplosionCollider(damageData.EntityHit);
                ptfx.Go(RunnerStage);
            }

            return true;
        }

        return false;
    }

    public void PlayItemMagmentPTFX()
    {
        AttractItemPTFX.Go(RunnerStage);
    }

    public void UpdateHP(int newHP, bool isLoss)
    {
        // On a loss, HP 3 or more plays a pooled burst, HP 2 and 1 play the dedicated stage
        // instances, and lower HP plays nothing.
        if (ModuleEquippedDictionary[ModuleType.RevengeBurst] && isLoss)
        {
            PooledPTFX ptfx = null;

            if (newHP >= 3)
            {
                ptfx = RevengeBurstPool.PullPTFX();
            }
            else if (newHP == 2)
            {
                ptfx = RevengeBurstPTFX2;
            }
            else if (newHP == 1)
            {
                ptfx = RevengeBurstPTFX3;
            }

            if (ptfx != null)
            {
                ptfx.Go(Player.CentralPoint, Quaternion.identity);
            }
        }
    }
    #endregion Special Effects

    public void PlayerDied()
    {
        // Ends rage so its effect stops and the damage multipliers return to 1.
        ActivateHeartOfXyla(false);
    }
}
