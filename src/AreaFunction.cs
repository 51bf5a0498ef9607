/*
 * Delegate type for a callback that takes an Area and an instant flag.
 */
using UnityEngine;

public delegate void AreaFunction(Area area, bool instant);
