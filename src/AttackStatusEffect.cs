/// <summary>
/// Lists the status effect an attack carries, with None for no effect.
/// </summary>
public enum AttackStatusEffect {
	None,
	Stun,
	BurnOrFreeze,
	HolyBeam
}
