/*
 * Flight modes: standard, fast, or cutscene, with standard as default.
 */
using UnityEngine;

public enum FlightMode
{
    Standard,
    Fast,
    Cutscene
}
