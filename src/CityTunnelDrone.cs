/*
 * A flying enemy with tighter formation spacing that, on death, runs the base death action and
 * then explodes into parts.
 */
using UnityEngine;

public class CityTunnelDrone : FlyingEnemy 
{
    public override float FormationSpacingX
	{
		get { return 1.5f; }
	}

	public override float StaggeredFormationSpacingX
	{
		get { return 1f; }
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		ExplodeParts(damageData, false);
	}
}
