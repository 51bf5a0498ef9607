using UnityEngine;

namespace Extrusion
{
    /// <summary>
    /// What shape do you want to extrude?
    /// </summary>
    public enum Shape3DType
    {
        /// <summary>
        /// Planar 3D shape
        /// </summary>
        Plane,              

        /// <summary>
        /// Cylindrical 3D shape
        /// </summary>
        Cylinder,           
    }

    /// <summary>
    /// How is the UV texture mapped?
    /// <para>Distance = The UV map will take its UV-V values from the total distance along the shape</para>
    /// <para>Stretched = UV-U and UV-V will take a normalized value from the 2D shape and stretch across (a simplistic UV mapping system)</para>
    /// <para>StretchedDistance = UV-V will take its values from the total distance along the shape, and UV-U will stretch across (a simplistic UV mapping system)</para>
    /// </summary>
    public enum TextureMode
    {
        /// <summary>
        /// UV-V will take its values from the total distance along the shape
        /// </summary>
        Distance,          

        /// <summary>
        /// UV-U and UV-V will take a normalized value from the 2D shape and stretch across (a simplistic UV mapping system)
        /// </summary>
        Stretched,         

        /// <summary>
        /// UV-V will take its values from the total distance along the shape, and UV-U will stretch across (a simplistic UV mapping system)
        /// </summary>
        StretchedDistance,    
    }
}
