/*
 * Switches a head's steam attack on and off. StartPreSteam plays a warm-up effect, StartSteam
 * fades the steam light in and arms the damage collider, and StopSteam reverses both. On death it
 * swaps to a destroyed mesh, plays sound, particles and camera shake, and stops the steam.
 */
using UnityEngine;

public class SteamSpinnerHead : Character
{
#region Variables

	[SerializeField]
	private MeshFilter MeshFilter;

	[SerializeField]
	private Mesh DestroyedMesh;

	[SerializeField]
	private ParticleSystem PreSteamPTFX;

	[SerializeField]
	private FlickeringLight SteamPTFX;

	[SerializeField]
	private DamageCollider SteamDamageCollider;

	[SerializeField]
	private ParticleSystem ExplodePTFX;

#endregion

#region Control

	public void StartPreSteam()
	{
		this.PreSteamPTFX.Play();
	}

	public void StartSteam()
	{
		this.PreSteamPTFX.Stop();
		this.SteamPTFX.FadeInLight(0.15f);
		// The damage collider is armed by moving it to the enemy attack layer and disarmed by
		// moving it back to Default.
		this.SteamDamageCollider.gameObject.layer = Constants.Layers.EnemyAttack;
	}

	public void StopSteam()
	{
		this.PreSteamPTFX.Stop();
		this.SteamPTFX.FadeOutLight(0.15f);
		this.SteamDamageCollider.gameObject.layer = Constants.Layers.Default;
	}

#endregion

#region Damage

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		this.MeshFilter.mesh = this.DestroyedMesh;
		this.SoundPlayer.PlaySound(this.ExplodeSound, this.CentralPoint);
		this.RunnerStage.CreatePooledPTFX(this.PooledDeathPTFX.PooledPTFX, this.CentralPoint, Quaternion.identity);
		this.ExplodePTFX.Play();
		this.RunnerStage.ShakeCamera(0.15f, 0.15f, null);
		// StopSteam runs last, so a head killed mid-attack no longer deals steam damage.
		this.StopSteam();
	}

#endregion
}
