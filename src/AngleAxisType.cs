/// <summary>
/// Selects one of three coordinate axes: X, Y or Z.
/// </summary>
public enum AngleAxisType {
	X,
	Y,
	Z
}
