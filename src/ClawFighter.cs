/*
 * A pooled flying enemy with a spinning claw and an energy-ball effect, both started when it is
 * restored from the pool. The claw spins in a per-frame coroutine until death, and the effect
 * stops when a pooled instance unregisters. On death it explodes into parts half the time, and
 * instances outside a pool are destroyed.
 */
using UnityEngine;
using System.Collections;

public class ClawFighter : FlyingEnemy 
{
    [SerializeField]
    private Transform ClawTrans = null;
    [SerializeField]
    private ParticleSystem EnergyBallPTFX = null;

    public override float FormationSpacingX
	{
		get { return 2.25f; }
	}

	public override float FormationSpacingY
	{
		get { return 1.15f; }
	}

    public override void RestoreFromPool()
    {
        base.RestoreFromPool();
		EnergyBallPTFX.Play();
		StartCoroutine(RoutineRotateClaw());
	}

	public override void EnableAllColliders(bool com)
	{
		base.EnableAllColliders(com);
	}
    
	private IEnumerator RoutineRotateClaw()
	{
		// Direction, start angle and speed of 150 to 250 degrees per second are picked at random
		// on each restore, so claws do not spin in sync.
		int rotDir = 1;
		if(Random.value >= 0.5f)
		{
			rotDir = -1;
		}
		float angle360 = 360f;
		float angle = Random.Range(0f, angle360);
		float spinSpeed = Random.Range(150f, 250f) * rotDir;
		while(IsAlive)
		{
			if(Stage.CanUpdate)
			{

				angle += spinSpeed * Time.deltaTime;
				ClawTrans.transform.localEulerAngles = new Vector3(0f, 0f, angle);
				// The wrap check matches the spin direction, keeping the angle within 0 to 360.
				if(rotDir == 1)
				{
					if(angle >= angle360)
					{
						angle -= angle360;
					}
				}
				else
				{
					if(angle < 0)
					{
						angle += angle360;
					}
				}
			}
			yield return null;
		}
	}

	public override void UnregisterEnemy ()
	{
		base.UnregisterEnemy();
		if(IsPooled)
		{
			EnergyBallPTFX.Stop();
		}
	}

    protected override void RunDeathAction(DamageData damageData)
    {
		base.RunDeathAction(damageData);
		if(Random.value >= 0.5f)
		{
			ExplodeParts(damageData, false);
		}
        if(IsPooled == false)
        {
            Destroy(this.gameObject);
        }
    }
}
