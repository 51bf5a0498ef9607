/// <summary>
/// Body part with no behaviour beyond what BodyPart provides.
/// </summary>
public class GorgorothClaws : BodyPart
{
}
