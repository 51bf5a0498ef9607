/// <summary>
/// Surface fire kinds; Normal is the only value, and so also the default.
/// </summary>
public enum SurfaceFireType
{
    Normal
}
