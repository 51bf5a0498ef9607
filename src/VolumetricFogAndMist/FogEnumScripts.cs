/*
 * Declares the option enums for volumetric fog settings, a colour-and-density pair, and an
 * interface for components that hold a VolumetricFog reference and can destroy themselves.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace VolumetricFogAndMist
{
    public enum FOG_AREA_SORTING_MODE
    {
        DistanceToCamera = 0,
        Altitude = 1,
        Fixed = 2
    }

    public enum TRANSPARENT_MODE
    {
        None = 0,
        Blend = 1
    }

    public enum FOG_AREA_FOLLOW_MODE
    {
        FullXYZ = 0,
        RestrictToXZPlane = 1
    }

    public enum COMPUTE_DEPTH_SCOPE
    {
        OnlyTreeBillboards = 0,
        EverythingInLayer = 1,
        TreeBillboardsAndTransparentObjects = 2
    }

    public enum SPSR_BEHAVIOUR
    {
        AutoDetect = 0,
        ForcedOn = 1,
        ForcedOff = 2
    }

    public enum LIGHTING_MODEL
    {
        Classic = 0,
        Natural = 1,
        SingleLight = 2
    }

    public enum MASK_TEXTURE_BRUSH_MODE
    {
        AddFog = 0,
        RemoveFog = 1
    }

    public enum FOG_VOID_TOPOLOGY
    {
        Sphere = 0,
        Box = 1
    }

    /// <summary>
    /// Numbering starts at one, so a default-initialised value is zero and matches neither Sphere
    /// nor Box. Unlike FOG_VOID_TOPOLOGY, a cast between the two enums shifts the meaning.
    /// </summary>
    public enum FOG_AREA_TOPOLOGY
    {
        Sphere = 1,
        Box = 2
    }

    public enum FOG_VISIBILITY_SCOPE
    {
        Global = 0,
        Volume = 1
    }

    public enum SUN_SHADOWS_BAKE_MODE
    {
        Realtime = 0,
        Discrete = 1
    }

    public struct FOG_TEMPORARY_PROPERTIES
    {
        public Color color;
        public float density;
    }

    /// <summary>
    /// Has no access modifier, so it is internal to its assembly. Implementers expose a settable
    /// VolumetricFog and provide DestroySelf.
    /// </summary>
    interface IVolumetricFogRenderComponent
    {
        VolumetricFog fog { get; set; }
        void DestroySelf();
    }

}
