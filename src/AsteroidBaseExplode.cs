/*
 * Plays a timed explosion. ET_Explode fires the pre-explosion particles at once and starts a
 * coroutine. The coroutine plays the explosion sound after half a second. Three seconds in, it
 * breaks apart the exploding parts, flashes the screen white, shakes the camera, triggers a yellow
 * bloom and fires the final particles.
 */
using System.Collections;
using UnityEngine;

public class AsteroidBaseExplode : MonoBehaviour
{
	public void ET_Explode()
	{
		this.PreExplosionPTFX.Go(this.RunnerStage, true);
		base.StartCoroutine(this.RoutineExplodeDelay());
	}

	private IEnumerator RoutineExplodeDelay()
	{
		yield return new WaitForSeconds(0.5f);
		this.RunnerStage.SoundPlayer.PlaySound(this.ExplosionSound);
		yield return new WaitForSeconds(2.5f);
		this.ExplodingPartManager.Explode(this.RunnerStage, base.transform.position, default(DamageData), false);
		this.RunnerStage.CreateFlashFade(FaderColour.White, 0.4f, 0.5f);
		this.RunnerStage.ShakeCamera(1f, 6f, null);
		this.RunnerStage.CamStage.CamFX.BloomExplosion(new BloomExplosionData(25f, 8f, 1f, 3f, 9f, BloomColourType.Yellow, null));
		this.ExplodePTFX.Go(this.RunnerStage, true);
		yield break;
	}

	[SerializeField]
	private RunnerStage RunnerStage;

	[SerializeField]
	private ExplodingPartManager ExplodingPartManager;

	[SerializeField]
	private PooledPTFX PreExplosionPTFX;

	[SerializeField]
	private PooledPTFX ExplodePTFX;

	[SerializeField]
	private SoundData ExplosionSound;
}
