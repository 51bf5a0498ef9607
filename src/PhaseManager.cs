/*
 * Advances a phase counter as the HP fraction falls through given thresholds and reports each new
 * phase to a callback. Entity.AddPhases sets it up, and NonLethalDamageTaken calls UpdatePhase.
 */
using UnityEngine;

public class PhaseManager : MonoBehaviour {

    #region Properties

    protected float[] PhaseChangeHPDecimals {
        get; set;
    }

    public int PhaseCurrent {
        get; set;
    }

    private FunctionInt SetPhaseFunction {
        get; set;
    }

    #endregion

    #region Methods

    public void Initiate(float[] hpDecimals, FunctionInt setPhaseFunction) {
        PhaseChangeHPDecimals = hpDecimals;
        SetPhaseFunction = setPhaseFunction;
    }

    public void UpdatePhase(int hp, int hpMax) {
        // Advances at most one phase per call, even when a hit passes several thresholds.
        if (PhaseCurrent < PhaseChangeHPDecimals.Length && hp / (float)hpMax <= PhaseChangeHPDecimals[PhaseCurrent]) {
            PhaseCurrent++;
            SetPhaseFunction(PhaseCurrent);
        }
    }
    #endregion
}
