/*
 * Delegate type for a void callback that receives one Fader.
 */
using UnityEngine;

public delegate void FaderFunction(Fader fader);
