/// <summary>
/// Six surface materials from Stone to Sand, with Stone as the zero default.
/// </summary>
public enum SurfaceType
{
    Stone,
    Metal,
    Foliage,
    Mud,
    Water,
    Sand
}
