/// <summary>
/// HumanCharacter subclass that adds no members of its own.
/// </summary>
public class Xyla : HumanCharacter
{
}
