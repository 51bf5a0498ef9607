/// <summary>
/// Holds one stat row: a label text code, a ready-made value string, whether a gap follows the row,
/// and a flag for forcing the value to Latin.
/// </summary>
public struct MissionStatData
{
	public string LabelCode;
	public string DataStr;
	public bool HasSpaceAfter;
	public bool ForceStatValueToLatin;

	public MissionStatData(string labelCode, string dataStr, bool hasSpaceAfter = false, bool forceStatValueToLatin = false)
	{
		this.LabelCode = labelCode;
		this.DataStr = dataStr;
		this.HasSpaceAfter = hasSpaceAfter;
		this.ForceStatValueToLatin = forceStatValueToLatin;
	}
}
