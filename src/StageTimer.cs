using UnityEngine;

// keeps track of how much of the total battle have elapsed through a counter
// allow access to a counter with a certain offset

public class StageTimer {

    private float Duration;

    public float Counter;

    private float TimerOffsetCurrent;

    private const float MaxValue = 1;

    public StageTimer(int difficultyLevel, params float[] duration) {

        // difficultyLevel must be a valid index into duration.
        Duration = duration[difficultyLevel];
    }

    public void Update() {

        // Counter runs from 0 to 1 once per Duration seconds and then wraps back to the start.
        Counter += Time.deltaTime / Duration;

        if (Counter >= MaxValue) {
            Counter -= MaxValue;
        }
    }

    public float GetTimerOffset {

        get {

            // Each read moves the returned offset on by 0.225 and wraps it, so successive calls
            // spread values out; for example, the fifth call returns 0.125.
            TimerOffsetCurrent += 0.225f;

            if (TimerOffsetCurrent >= MaxValue) {
                TimerOffsetCurrent -= MaxValue;
            }

            return TimerOffsetCurrent;
        }
    }

    public float GetCounterFromOffset(float offset) {

        float counterFromOffset = Counter + offset;

        // This subtracts 1 until the result is below 1; a negative offset is not wrapped.
        for (; counterFromOffset >= MaxValue; counterFromOffset -= MaxValue) {

        }

        return counterFromOffset;
    }
}
