/*
 * Turret body part kinds: SingleAxis or FullRange, with SingleAxis as the default.
 */
using UnityEngine;

public enum TurretBodyPartType { SingleAxis, FullRange }
