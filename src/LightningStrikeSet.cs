/*
 * Serialized data for one strike: its spline, charge-up time and timer offset, plus the runtime
 * strike, its axis position and the last timer value the manager compares against to spot a wrap.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LightningStrikeSet {
    #region Serialized Fields
    public SplinePath Path;
    public float ChargeUpDuration = 1f;

    [Range(0f, 1f)]
    public float TimerOffset;

    [SerializeField] private bool IsTriggered;
    #endregion

    #region Properties
    public LightningStrike LightningStrike {
        get;
        set;
    }

    public Vector3 AxisPos {
        get;
        set;
    }

    public float Timer {
        get;
        set;
    }
    #endregion

    #region Public Functions
    public void Remove() {
        // LightningStrike must already be assigned by the manager's activation.
        LightningStrike.Remove();
    }
    #endregion
}
