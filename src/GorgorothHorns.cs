/*
 * Fires a fan of targeted lightning strikes from a boss body part, tuned by difficulty. SetupHorns
 * must run first: it initialises the lightning pool, stores the finished callback and picks the
 * charge delay. HornsFire runs a state routine: a charge-up, timed strikes spread over 170
 * degrees, then a wind-down before the callback. If the horns die while the parent lives, a
 * recovery routine calls the callback instead, so the parent's sequence still continues.
 */
using System.Collections;
using UnityEngine;

public class GorgorothHorns : BodyPart
{
    [SerializeField]
    private PooledPTFX HornChargeUpPTFX;

    [SerializeField]
    private ProjectilePool LightningPool;

    private Function FinishedFiringFunction { get; set; }

    private YieldInstruction YieldHornBeamCharge { get; set; }

    public void SetupHorns(Function finishedFiringFunction)
    {
        LightningPool.Initiate(RunnerStage, instantly: true);
        FinishedFiringFunction = finishedFiringFunction;
        // Delay between a strike's targeting line and its actual hit: 1.25, 0.95 or 0.8 s by
        // difficulty.
        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                YieldHornBeamCharge = new WaitForSeconds(1.25f);
                break;
            case DifficultyType.Normal:
                YieldHornBeamCharge = new WaitForSeconds(0.95f);
                break;
            case DifficultyType.Hard:
                YieldHornBeamCharge = new WaitForSeconds(0.8f);
                break;
        }
    }

    public void HornsFire()
    {
        StartCoroutine(RoutineHornsFire());
    }

    private IEnumerator RoutineHornsFire()
    {
        float count = 0f;
        int state = 0;
        int lightningTotal = 0;
        float lightningInterval = 0.3f;
        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                lightningTotal = 5;
                lightningInterval = 0.35f;
                break;
            case DifficultyType.Normal:
                lightningTotal = 7;
                break;
            case DifficultyType.Hard:
                lightningTotal = 8;
                break;
        }
        float totalAngle = 170f;
        // For example, Normal gives 7 strikes about 24.3 degrees apart, Hard gives 8 at 21.25, and
        // Easy gives 5 at 34.
        float angleSpacing = totalAngle / (float)lightningTotal;
        int lightningCurrent = 0;
        HornChargeUpPTFX.Go(RunnerStage, playSound: true);
        // The loop ends when the callback has run (state 4) or when either the horns or the parent
        // die.
        while (BothAreAlive && state < 4)
        {
            if (Stage.CanUpdate)
            {
                count += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (count >= 1.25f)
                        {
                            // Setting count to 10 makes state 1 release its first strike on the
                            // very next frame, with no interval wait.
                            count = 10f;
                            state++;
                        }
                        break;
                    case 1:
                        if (count >= lightningInterval)
                        {
                            // Angle for this strike's slot within the fan. Each strike runs its
                            // own coroutine, so strikes overlap.
                            float angle = Calculations.GetSpacedPosition(lightningCurrent, lightningTotal, angleSpacing);
                            StartCoroutine(RoutineFireLightning(angle));
                            count = 0f;
                            lightningCurrent++;
                            if (lightningCurrent == lightningTotal)
                            {
                                state++;
                            }
                        }
                        break;
                    case 2:
                        if (count >= 1.7f)
                        {
                            HornChargeUpPTFX.Stop(0.2f);
                            count = 0f;
                            state++;
                        }
                        break;
                    case 3:
                        if (count >= 1f)
                        {
                            FinishedFiringFunction();
                            count = 0f;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
        // Stopped again here in case the loop ended early on death, before state 2 stopped it.
        HornChargeUpPTFX.Stop(0.2f);
        if (!IsAlive && Parent.IsAlive)
        {
            StartCoroutine(RoutineHornsDestroyedRecovery());
        }
    }

    private IEnumerator RoutineHornsDestroyedRecovery()
    {
        // After 1.8 s the parent is re-checked, so a parent that died in the meantime gets no
        // callback.
        yield return new WaitForSeconds(1.8f);
        if (Parent.IsAlive)
        {
            FinishedFiringFunction();
        }
    }

    private IEnumerator RoutineFireLightning(float angle)
    {
        // Skipped entirely when the pool returns nothing.
        LightningStrike lightningStrike = LightningPool.PullLightningStrike();
        if (lightningStrike != null)
        {
            // Starts at the turret position flattened along the parent's forward axis. The aim is
            // Vector3.left rotated by the slot angle around that axis.
            lightningStrike.SetupSplines(RunnerStage.GetFlattenedZPosition(Turret.transform.position, Parent.PersonalForward), Quaternion.AngleAxis(angle, Parent.PersonalForward) * Vector3.left, Parent.PersonalForward, true);
            lightningStrike.FireTargetingLightning(playSound: true);
            yield return YieldHornBeamCharge;
            // Only strikes if the horns and parent survived the charge delay; otherwise the
            // targeting line is removed.
            if (BothAreAlive)
            {
                lightningStrike.FireStrikeLightning(playSound: true, holdBeam: false, 0f);
            }
            else
            {
                lightningStrike.Stop();
            }
        }
    }
}
