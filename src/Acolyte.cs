/*
 * A pooled flying enemy with a looping body particle effect. Restoring it from the pool restarts
 * the effect and varies its fly animation, returning it to the pool stops the effect, and on death
 * it plays a sound and a death effect aimed along the hit direction.
 */
using UnityEngine;

public class Acolyte : FlyingEnemy
{
	[SerializeField]
	private ParticleSystem BodyPTFX = null;

	public override float FormationSpacingX
	{
		get { return 2.5f; }
	}

	public override float StaggeredFormationSpacingX
	{
		get { return 2f; }
	}

	public override float FormationSpacingY
	{
		get { return 1.3f; }
	}

	public override void RestoreFromPool ()
	{
		base.RestoreFromPool ();

		Animator.SetFloat("Time", Random.Range(0.9f, 1.1f));
		// A random normalized start time keeps copies restored together from animating in step.
		Animator.Play(Constants.AnimationStates.Fly, -1, Random.value);
		BodyPTFX.Play();
	}

	protected override void UnregisterPooled()
	{
        base.UnregisterPooled();
		BodyPTFX.Stop();
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
		SoundPlayer.PlaySound(ExplodeSound, transform.position);
		DeathPTFX.transform.rotation = Quaternion.LookRotation(damageData.HitDir3D);
		DeathPTFX.Play();
        // Only instances outside a pool pass the death effect to ReleasePTFX with 3 seconds and
        // destroy themselves.
        if(IsPooled == false)
        {
            ReleasePTFX(DeathPTFX, 3f);
            Destroy(this.gameObject);
        }
    }
}
