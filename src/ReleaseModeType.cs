/*
 * Build release mode with twelve values; Debug is value zero and the default.
 */
using UnityEngine;

public enum ReleaseModeType
{
    Debug,
    DRMFree,
    Switch,
    DemoQuaroRix,
    IndieLand,
    Steam,
    SteamDebug,
    SteamDemo,
    GOG,
    GOGDebug,
    DevGAMM,
    Beta
}
