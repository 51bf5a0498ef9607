/*
 * Holds the sound assets set on this component and hands them out to the game. Initiate must run
 * first: it builds two lookup tables, one from enemy type to wave sound and one from hit type to
 * hit sound, and both stay null until then. NewStage clears the swarm sound's running state
 * between stages. The vocal getters step through their arrays in turn. One counter is shared by
 * both attack arrays and another by both hurt arrays, so mech and Therion calls move each other's
 * position.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommonSounds : MonoBehaviour
{
    public SoundData UIPauseSound;

    public SoundData UIMoveSound1;
    public SoundData UIMoveSound2;
    public SoundData UIArrowSound;
    public SoundData UISelectSound1;
    public SoundData UISelectSound2;
    public SoundData UIBackSound;
    public SoundData UIWeaponEquipped;
    public SoundData UIUpgrade;
    public SoundData UIStageComplete;
    public SoundData UIBloodOfValfaris;
    public SoundData UIDeleteSave;
    public SoundData UINewModule;
    public SoundData ChampionAlarm;

    public SoundData TimeLapse;

    public SoundData[] MechVocalAttackSounds;
    public SoundData[] TherionVocalAttackSounds;

    public SoundData[] MechVocalHurtSounds;
    public SoundData[] TherionVocalHurtSounds;

    public SoundData[] LightWhirSounds;
    public SoundData[] WhirSounds;

    public UnifiedSoundData SwarmUnifiedSound;
    public SoundData JellyWaveSound;
    public SoundData BiterWaveSound;
    public SoundData PlainsGruntWaveSound;
    public SoundData ClawFighterWaveSound;
    public SoundData HawkFighterWaveSound;

    public SoundData HitLight;
    public SoundData HitBasic;

    public SoundData[] GoreExplodeLightSounds;

    public SoundData EnemyFrozen;

    public SoundData[] SplashSounds;

    /// <summary>
    /// Shared by both attack getters and starting at 0. Each getter increments before reading, so
    /// the first attack sound returned is index 1 when the array has more than one entry.
    /// </summary>
    private int AttackCurrent { get; set; }
    private int HurtCurrent { get; set; }

    public Dictionary<PooledEnemyType, SoundData> WaveSoundDictionary;

    public Dictionary<HitSoundType, SoundData> HitSoundDictionary;

    /// <summary>
    /// Acolyte reuses the biter sound and StormJelly reuses the jelly sound. Only these seven enemy
    /// types and two hit types get entries, so any other key is absent from the tables.
    /// </summary>
    public void Initiate()
    {
        WaveSoundDictionary = new Dictionary<PooledEnemyType, SoundData>();
        WaveSoundDictionary[PooledEnemyType.Jelly] = JellyWaveSound;
        WaveSoundDictionary[PooledEnemyType.Biter] = BiterWaveSound;
        WaveSoundDictionary[PooledEnemyType.Acolyte] = BiterWaveSound;
        WaveSoundDictionary[PooledEnemyType.StormJelly] = JellyWaveSound;
        WaveSoundDictionary[PooledEnemyType.ClawFighter] = ClawFighterWaveSound;
        WaveSoundDictionary[PooledEnemyType.PlainsGrunt] = PlainsGruntWaveSound;
        WaveSoundDictionary[PooledEnemyType.HawkFighter] = HawkFighterWaveSound;

        HitSoundDictionary = new Dictionary<HitSoundType, SoundData>();
        HitSoundDictionary[HitSoundType.Light] = HitLight;
        HitSoundDictionary[HitSoundType.Basic] = HitBasic;
    }

    public void NewStage()
    {
        SwarmUnifiedSound.Reset();
    }

    /// <summary>
    /// Every read advances the shared counter, so reading this property has a side effect. With
    /// three sounds, successive reads return indices 1, 2, 0, 1 and so on. The array needs at least
    /// one entry, because index 0 is read after the wrap.
    /// </summary>
    public SoundData GetPlayerMechAttackSound
    {
        get
        {
            AttackCurrent++;

            // The wrap uses >=, so a counter already past this array's length, left by the longer
            // Therion array, also restarts at zero.
            if (AttackCurrent >= MechVocalAttackSounds.Length)
            {
                AttackCurrent = 0;
            }

            return MechVocalAttackSounds[AttackCurrent];
        }
    }

    public SoundData GetTherionAttackSound
    {
        get
        {
            AttackCurrent++;

            if (AttackCurrent >= TherionVocalAttackSounds.Length)
            {
                AttackCurrent = 0;
            }

            return TherionVocalAttackSounds[AttackCurrent];
        }
    }

    public SoundData GetPlayerMechHurtSound
    {
        get
        {
            HurtCurrent++;

            if (HurtCurrent >= MechVocalHurtSounds.Length)
            {
                HurtCurrent = 0;
            }

            return MechVocalHurtSounds[HurtCurrent];
        }
    }

    public SoundData GetTherionHurtSound
    {
        get
        {
            HurtCurrent++;

            if (HurtCurrent >= TherionVocalHurtSounds.Length)
            {
                HurtCurrent = 0;
            }

            return TherionVocalHurtSounds[HurtCurrent];
        }
    }
}
