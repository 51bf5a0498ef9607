/*
 * Delegate type for a void callback that takes one ModuleData.
 */
using UnityEngine;

public delegate void ModuleDataFunction(ModuleData moduleData);
