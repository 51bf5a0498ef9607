/*
 * Axe-throwing trooper variant. ThrowAxe only starts the Fire animation; AE_AttackHit launches the
 * axe projectile from AxeTrans along AxeAimDirTrans on a parabolic path toward the player's
 * central point; AE_AttackFinished returns to Idle. Both AE_ methods do nothing once the trooper
 * is dead.
 */
using UnityEngine;

public class VFootAxeTrooper : VFootTrooper
{
	[SerializeField] GameObject ThrownAxeObj;
	[SerializeField] Transform AxeTrans;
	[SerializeField] Transform AxeAimDirTrans;


	protected override float GroundOffsetY
	{
		get
		{
			return 0.45f;
		}
	}
	protected override void ThrowAxe()
	{
		this.PlayAnim(Constants.AnimationStates.Fire, 0f);
	}
	public override void AE_AttackHit(int i)
	{
		if (this.IsAlive)
		{
			this.RunnerStage.FireProjectile(ThrownAxeObj, this.AxeTrans.transform.position, this.AxeAimDirTrans.transform.forward, this.PersonalForward, this.Turret, AttackerType.Enemy, this.ProjectileSpeed, true, 1f).FireParabolic(this.RunnerStage.PlayerControl.Therion.CentralPoint);
		}
	}
	public override void AE_AttackFinished(int i)
	{
		if (this.IsAlive)
		{
			this.PlayAnim(Constants.AnimationStates.Idle, 0.1f);
		}
	}

	protected override void Exploded(DamageData damageData)
	{
		// Parts burst from half a unit below the root. The trooper then hides and reports its
		// central point to the shooter manager.
		this.ExplodingPartManager.Explode(this.RunnerStage, transform.position - (Vector3.up * 0.5f), damageData, false);
		this.IsVisible = false;
		this.ShooterManager.EnemyWasExploded(this.CentralPoint);
	}
}
