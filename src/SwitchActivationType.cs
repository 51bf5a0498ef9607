/// <summary>
/// Whether a switch activates through an animation or by changing its mesh.
/// </summary>
public enum SwitchActivationType
{
    Animation,
    MeshChange
}
