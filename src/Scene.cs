/// <summary>
/// Build indices of the scenes loaded by enum, the same numbers as Constants.Scenes.
/// </summary>
public enum Scene
{
    Title_Scene = 1,
    Credits_Scene = 16
}
