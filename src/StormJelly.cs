/*
 * A Jelly with taller formation spacing that fires electric orbs.
 */
using UnityEngine;

public class StormJelly : Jelly {
	public override float FormationSpacingY => 1.25f;
	public override PooledProjectileType BasicProjectileType => PooledProjectileType.ElectricOrb;
}
