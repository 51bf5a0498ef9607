/*
 * Delegate type for a void callback that takes one LaserBeam.
 */
using UnityEngine;

public delegate void FunctionLaserBeam(LaserBeam laserBeam);
