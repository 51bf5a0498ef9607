/*
 * Stage limit mode: off, one stage only, or a limited selection.
 */
using UnityEngine;

public enum LimitedStageType
{
    Off,
    Stage2Only,
    CanChooseFromLimitedSelection
}
