/*
 * A repeating counter that climbs from TimerInitialOffset toward MaxValue and wraps, once per
 * DurationFinal seconds. MaxValue is 1, or 2 when IsMotionTime is set. Initiate fixes the range
 * and picks the duration from Duration or from the difficulty fields. Counting starts when the
 * route becomes active in view and advances only while Stage.CanUpdate and IsActive hold.
 * GetCounterFromOffset returns a phase-shifted reading.
 */
using UnityEngine;

public class UniversalTimer : RouteDependant
{
    public float Duration = 5;
    private float DurationFinal { get; set; }
    public float TimerInitialOffset;
    public bool IsMotionTime;
    public bool UsesDifficulty;
    public float DurationEasy;
    public float DurationNormal;
    public float DurationHard;

    public float Counter { get; set; }
    private float MaxValue { get; set; }
    
    private bool IsActive { get; set; }
    
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        IsActive = true;

        if (IsMotionTime == false)
        {
            MaxValue = 1.0f;
        }
        else
        {
            MaxValue = 2.0f;
        }

        if (UsesDifficulty == false)
        {
            DurationFinal = Duration;
        }
        else
        {
            switch (RunnerStage.CurrentGameData.DifficultyLevel)
            {
                case DifficultyType.Easy:
                    DurationFinal = DurationEasy;
                    break;
            
                case DifficultyType.Normal:
                    DurationFinal = DurationNormal;
                    break;
        
                case DifficultyType.Hard:
                    DurationFinal = DurationHard;
                    break;
            }
        }
        
        ResetTimer();
    }
    
    private void ResetTimer()
    {
        Counter = TimerInitialOffset;
    }

    public void Activate(bool com, bool andResetTimer = true)
    {
        IsActive = com;

        // Deactivating with reset sets Counter to 0, not TimerInitialOffset; activating never
        // resets it.
        if ((com == false) & andResetTimer)
        {
            Counter = 0;
        }
    }

    protected override void BecameInActiveRoute(bool inView, bool isInstant)
    {
        if (inView)
        {
            StartCoroutine(RoutineCount());
        }
    }

    public float GetCounterFromOffset(float offset)
    {
        if (MaxValue > 0f)
        {
            if (Mathf.Approximately(offset,0f))
            {
                return Counter;
            }
            
            // Adds the offset, then subtracts MaxValue until below it. For example, Counter 0.7
            // plus 0.5 with MaxValue 1 gives 0.2; a negative sum is returned unchanged.
            float toReturn = Counter + offset;
            
            while (toReturn >= MaxValue)
            {
                toReturn -= MaxValue;
            }
            
            return toReturn;
        }

        return 0;
    }

    private System.Collections.IEnumerator RoutineCount()
    {
        while (IsInActiveRoute)
        {
            if (Stage.CanUpdate && IsActive)
            {
                // Advances MaxValue per DurationFinal seconds: MaxValue 2, duration 5 and a 0.02 s
                // frame add 0.008. A single subtraction keeps the overshoot.
                Counter += Time.deltaTime / DurationFinal * MaxValue;

                if (Counter >= MaxValue)
                {
                    Counter -= MaxValue;
                }
            }

            yield return null;
        }
    }
}
