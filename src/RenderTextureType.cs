/*
 * Render texture slots for three weapons, three modules, and the equipped module.
 */
using UnityEngine;

public enum RenderTextureType
{
    Destroyer,
    Melee,
    Auxiliary,
    Module1,
    Module2,
    Module3,
    ModuleEquipped
}
