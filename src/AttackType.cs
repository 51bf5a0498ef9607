/// <summary>
/// Lists twelve kinds of attack, running from Projectile and Melee to Direct.
/// </summary>
public enum AttackType {
	Projectile,
	Melee,
	InstantKill,
	Explosion,
	HomingMissile,
	Flamethrower,
	DamageTick,
	Lightning,
	Beam,
	Clash,
	Thrust,
	Direct
}
