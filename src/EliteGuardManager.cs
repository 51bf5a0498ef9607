/*
 * Coordinates a group of elite guards: it tracks every guard in play, relays damage, explosion and
 * shield events between the Kalmah and Valkyrie lists, and drives two coroutines. Initiate must
 * run before any guard is added, because it creates the lists. Adding the first guard starts a
 * loop that reshuffles vertical offsets for all guards, and removing the last one stops it.
 * BossBattleStarted starts the music and rage, plus a coroutine that turns the player toward the
 * pair while exactly two guards remain and then hands facing to the survivor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Constants.AnimationStates;
public class EliteGuardManager : MonoBehaviour
{
    const string
        ROUTINE_SHUFFLE = "RoutineUpdateGuardShuffle";

    public List<EliteGuardDuo> KalmahList { get; set; }

    public List<EliteGuardDuo> ValkyrieList { get; set; }

    /// <summary>
    /// Every guard currently in play, filled by AddNewGuard and emptied by RemoveGuard; IsAlone and
    /// AllEliteGuardsDefeated read its count.
    /// </summary>
    List<EliteGuardDuo> EliteGuardList { get; set; }

    /// <summary>
    /// Taken from the most recently added guard, so BossBattleStarted needs at least one
    /// AddNewGuard call first.
    /// </summary>
    Player Player { get; set; }

    public void Initiate()
    {
        EliteGuardList = new List<EliteGuardDuo>();
        KalmahList = new List<EliteGuardDuo>();
        ValkyrieList = new List<EliteGuardDuo>();
    }

    public bool IsAlone { get { return EliteGuardList.Count == 1; } }

    public bool AllEliteGuardsDefeated { get { return EliteGuardList.Count == 0; } }

    public void AddNewGuard(EliteGuardDuo eliteGuard)
    {
        Player = eliteGuard.RunnerStage.Player;
        EliteGuardList.Add(eliteGuard);
        // Starting only on the first add keeps a single shuffle coroutine running, and the string
        // form lets RemoveGuard stop it by name.
        if(EliteGuardList.Count == 1)
            StartCoroutine(ROUTINE_SHUFFLE);
    }

    public void RemoveGuard(EliteGuardDuo eliteGuard)
    {
        if (EliteGuardList.Contains(eliteGuard))
        {
            EliteGuardList.Remove(eliteGuard);
            if (EliteGuardList.Count == 0)
                StopCoroutine(ROUTINE_SHUFFLE);
        }
    }

    public void KalmahDamaged(EliteGuardDuo damagedKalmah)
    {
        if (ValkyrieList.Count > 0)
        {
            EliteGuardDuo guard = FindMostFreeInList(ValkyrieList, damagedKalmah);
            if (guard != null)
                guard.PartnerWasDamaged(damagedKalmah);
        }
    }

    public void KalmahExploded(EliteGuardDuo explodedKalmah)
    {
        if (ValkyrieList.Count > 0)
            ValkyrieList[0].KalmahExploded();
    }

    public void ValkyrieDamaged(EliteGuardDuo damagedValkyrie)
    {
        if (KalmahList.Count > 0)
        {
            EliteGuardDuo guard = FindMostFreeInList(KalmahList, damagedValkyrie);
            if (guard != null)
                guard.PartnerWasDamaged(damagedValkyrie);
        }
    }

    public void ShieldCast()
    {
        if (ValkyrieIsAlive)
        {
            ValkyrieList[0].ReceiveShield();
        }
    }

    public void ValkyrieBossReachedLowHP()
    {
        if (KalmahList.Count > 0)
            KalmahList[0].CastShieldStart();
    }

    public bool ValkyrieIsAlive { get { return ValkyrieList.Count > 0; } }

    /// <summary>
    /// Scores each candidate against the damaged partner, sorts ascending by Availability and
    /// returns the last entry, which has the highest score. The sort reorders the passed manager
    /// list in place, so the guard at index 0, used by KalmahExploded, ShieldCast and
    /// ValkyrieBossReachedLowHP, can change after each call.
    /// </summary>
    EliteGuardDuo FindMostFreeInList(List<EliteGuardDuo> eliteGuardList, EliteGuardDuo damagedPartner)
    {
        foreach (EliteGuardDuo item in eliteGuardList)
        {
            item.SetAvailability(damagedPartner);
        }
        eliteGuardList.Sort((p1, p2) => p1.Availability.CompareTo(p2.Availability));
        // Both callers check Count > 0 first, so this index exists.
        return eliteGuardList[eliteGuardList.Count - 1];
    }

    IEnumerator RoutineUpdateGuardShuffle()
    {
        float shuffleInitial = 0f;
        while (EliteGuardList.Count > 0)
        {
            // The first pass waits zero seconds so offsets are assigned at once; later passes wait
            // 3 to 3.5 seconds.
            yield return new WaitForSeconds(shuffleInitial);
            // Spacing per guard shrinks as the group grows: 1 guard gives 7.5, 2 give 4.5, 3 give
            // 3.5.
            float totalShuffleRange = (6f + (EliteGuardList.Count * 1.5f)) / EliteGuardList.Count;
            int index = 0;

            // Shuffle
            EliteGuardList.Sort((a, b) => 1 - 2 * UnityEngine.Random.Range(0,2));
            // Random.Range(0,2) yields 0 or 1, so the comparer above returns 1 or -1 at random.
            // The list is then rotated left by shift places: always 1 with two guards, and 1 to
            // Count-1 with more, so the head always moves.
            int shift = 1;
            if (EliteGuardList.Count > 2)
                shift = UnityEngine.Random.Range(1, EliteGuardList.Count);
            for (int i = 0; i < shift; i++)
            {
                EliteGuardDuo guard = EliteGuardList[0];
                EliteGuardList.RemoveAt(0);
                EliteGuardList.Add(guard);
            }

            foreach (EliteGuardDuo item in EliteGuardList)
            {
                // Each guard's position in the new order picks its slot in the spaced layout.
                item.GuardManagerDeterminedOffsetY = Calculations.GetSpacedPosition(index, EliteGuardList.Count, totalShuffleRange);
                index++;
            }
            shuffleInitial = UnityEngine.Random.Range(3f, 3.5f);
        }
    }

    public void BossBattleStarted()
    {
        Player.RunnerStage.SoundPlayer.MusicController.PlayMiniBossMusic();
        Player.RunnerStage.ActivateXylasRage(true);
        StartCoroutine(RoutineUpdatePlayerFacingDirection());
    }

    IEnumerator RoutineUpdatePlayerFacingDirection()
    {
        float counter = 0f;
        float interval = 0.2f;
        int forwardDir = 1;
        Player.AddFacingTargetDirection(forwardDir);
        float[] xDifferenceArray = new float[2];
        // Runs only while exactly two guards remain, which is why xDifferenceArray has two slots.
        while (EliteGuardList.Count == 2)
        {
            if (RunnerStage.CanUpdate)
            {
                counter += Time.deltaTime;
                // Side checks happen every 0.2 s of updatable time rather than every frame.
                if (counter >= interval)
                {
                    counter = 0f;

                    // Check if they are in the same Side
                    int i = 0;
                    foreach (EliteGuardDuo item in EliteGuardList)
                    {
                        xDifferenceArray[i] = item.AxisPosition.x - Player.AxisPosition.x;
                        i++;
                    }

                    // Facing changes only when both guards are on the same side of the player;
                    // when they flank the player, the last direction is kept.
                    if ((xDifferenceArray[0] < 0f && xDifferenceArray[1] < 0f))
                    {
                        Player.AddFacingTargetDirection(-1);
                    }                
                    else if ((xDifferenceArray[0] > 0f && xDifferenceArray[1] > 0f))
                    {
                        Player.AddFacingTargetDirection(1);
                    }
                }
            }
            yield return null;
        }
        // Once a guard falls, direction facing is dropped and the player locks onto the survivor
        // instead.
        Player.RemoveFacingTarget(false);

        if (EliteGuardList.Count == 1)
            Player.AddFacingTarget(EliteGuardList[0], 0.5f);
    }
}
