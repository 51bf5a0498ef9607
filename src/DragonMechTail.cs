/*
 * Runs a DragonMech's two tail attacks. SetupSparks must run first, since it creates the reused
 * spark pool, beam and effects. In the wave attack, StartWavingTail starts RoutineFire, and
 * animation events then move the attack on. Each rise launches sparks along the tail bones. Every
 * spark that reaches the end calls SparkReachedEnd, which fires a spread of plasma shots. The
 * third rise charges the beam, the fourth fires it, and the following final fall ends the attack.
 * In the slam, SlamImpact fires fireball volleys and hands control back. Damage to the tail is
 * passed on to the DragonMech.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DragonMechTail : BodyPart
{
	private enum TailWaveDirection
	{
		None,
		Up,
		Down
	}

	private enum TailAttackState
	{
		ScatterFire,
		Beam,
		Finish
	}

	[SerializeField] private DragonMech DragonMech;

	[SerializeField] private GameObject SparkObj;
	[SerializeField] private CoiledTentacleBoneData[] BoneDataArray;

	private DragonTailSpark[] SparkArray;
	/// <summary>
	/// The array is passed to plasma shots, the list to laser beams.
	/// </summary>
	[SerializeField] private Collider[] ProjectileIgnoreColliderArray;
	[SerializeField] private List<Collider> ProjectileIgnoreColliderList;

	[SerializeField] private SoundData FireSound;

	[SerializeField] private ChargeUpFX BeamChargeUp;

	[SerializeField] private LaserBeam Beam;

	[SerializeField] private PooledPTFX TailSlamSmashPTFX;
	[SerializeField] private ProjectilePool FireballPool;

	private TailAttackState AttackState { get; set; }
	
	private TailWaveDirection WaveDir { get; set; }
	private int WaveCount { get; set; }

	/// <summary>
	/// Rise 3 starts the beam charge and targeting sight; rise 4 fires the beam.
	/// </summary>
	private const int StartTailBeamWave = 3;

	private int SparkCurrent { get; set; }

	private LaserBeam TargetingBeam;

	private float _TailWaveAnimationSpeed;
	private float TailWaveAnimationSpeed
	{
		get { return _TailWaveAnimationSpeed; }
		set
		{
			_TailWaveAnimationSpeed = value;
			// The setter pushes every change to the Animator, so easing this value changes the
			// wave animation speed.
			Parent.Animator.SetFloat("WaveSpeed", value);
		}
	}

	private float TailWaveAnimationSpeedTarget { get; set; }
	/// <summary>
	/// Example: easing from 0.2 to 1 at deltaTime/2.25 per frame takes 0.8 × 2.25 = 1.8 s.
	/// </summary>
	private const float TailWaveAnimationSpeedChangeDuration = 2.25f;

	private int HomingShotCounter { get; set; }

	public void SetupSparks()
	{
		// Eight sparks are reused round-robin, not created per shot.
		SparkArray = new DragonTailSpark[8];

		for (int i = 0; i < SparkArray.Length; i++)
		{
			DragonTailSpark spark = Instantiate(SparkObj).GetComponent<DragonTailSpark>();

			SparkArray[i] = spark;
		}

		BeamChargeUp.BaseInitiate(RunnerStage);

		Beam.transform.SetParent(null);
		Beam.transform.position = Vector3.zero;
		Beam.transform.localEulerAngles = Vector3.zero;
		Beam.Initiate(RunnerStage, AttackerType.Enemy);

		FireballPool.Initiate(RunnerStage, false);

		TailSlamSmashPTFX.Initiate(null, RunnerStage);
		TailSlamSmashPTFX.transform.SetParent(null);
	}

	public void StartWavingTail()
	{
		TailWaveAnimationSpeedTarget = 1f;
		// The wave starts slow and eases up to full speed in UpdateNonFixed.
		TailWaveAnimationSpeed = 0.2f;

		Fire();

		DragonMech.EnableDynamicBone(DragonMech.TailDynamicBone, false, 0f);
		Parent.PlayAnim(Constants.AnimationStates.DragonMech.TailWave, 0.4f);
	}

	public void Fire()
	{
		AttackState = TailAttackState.ScatterFire;

		WaveDir = TailWaveDirection.Up;
		WaveCount = 0;

		HomingShotCounter = 0;

		StartCoroutine(RoutineFire());
	}

	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();

		if (TailWaveAnimationSpeed != TailWaveAnimationSpeedTarget)
		{
			TailWaveAnimationSpeed = Mathf.MoveTowards(TailWaveAnimationSpeed, TailWaveAnimationSpeedTarget, Time.deltaTime / TailWaveAnimationSpeedChangeDuration);
		}
	}

	private IEnumerator RoutineFire()
	{
		float timer = 0f;

		float shotInterval = 0f;
		// Shorter intervals on harder difficulty mean more sparks per rise.
		switch (DifficultyLevel)
		{
			case DifficultyType.Easy:
				shotInterval = 0.65f;
				break;

			case DifficultyType.Normal:
				shotInterval = 0.55f;
				break;

			case DifficultyType.Hard:
				shotInterval = 0.45f;
				break;
		}

		// While attacking, the tail colliders sit on the EnemyBody layer.
		SetTailCollidersToLethal(true);

		ChargeUp.Play();

		// Runs until AE_StartRise switches the state to Beam on the third rise.
		while (IsAlive && AttackState == TailAttackState.ScatterFire)
		{
			switch (AttackState)
			{
				case TailAttackState.ScatterFire:

					// Sparks are launched only while the tail is rising.
					if (Stage.CanUpdate && WaveDir == TailWaveDirection.Up)
					{
						timer += Time.deltaTime;

						if (timer >= shotInterval)
						{
							SparkArray[SparkCurrent].Go(this, BoneDataArray, SparkReachedEnd);

							SparkCurrent++;
							if (SparkCurrent == SparkArray.Length)
								SparkCurrent = 0;

							timer = 0f;
						}
					}
					break;
			}

			yield return null;
		}

		// Waits until AE_FinalFall sets Finish, which happens only after the beam has fired.
		while (IsAlive && AttackState == TailAttackState.Beam)
		{
			yield return null;
		}

		if (TargetingBeam != null)
		{
			TargetingBeam.Stop();
		}

		BeamChargeUp.Stop();
		ChargeUp.Stop();
		Beam.Stop();

		SetTailCollidersToLethal(false);

		TailWaveAnimationSpeedTarget = 1f;

		// Timing: 0.3 s, then an idle blend and dynamic bone re-enable, then 0.7 s before the boss
		// moves to its next action.
		yield return new WaitForSeconds(0.3f);

		Parent.PlayAnim(Constants.AnimationStates.Idle, 0.6f);
		DragonMech.EnableDynamicBone(DragonMech.TailDynamicBone, true, 0.7f);

		yield return new WaitForSeconds(0.7f);

		DragonMech.RunNextAction();
	}

	public void AE_StartRise()
	{
		WaveDir = TailWaveDirection.Up;

		// WaveDir is set even when dead, but only a live tail counts rises or starts the beam.
		if (IsAlive)
		{
			WaveCount++;

			if (WaveCount == StartTailBeamWave)
			{
				AttackState = TailAttackState.Beam;

				ChargeUp.Stop();
				BeamChargeUp.Play();

				TargetingBeam = RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, Turret, 1f, false, true, 0f, ProjectileIgnoreColliderList);
			}

			if (WaveCount == StartTailBeamWave + 1)
			{
				if (TargetingBeam != null)
					TargetingBeam.Stop();

				BeamChargeUp.Stop();

				Beam.Fire(Turret, 1f, true, true, 0f, ProjectileIgnoreColliderList);

				// The wave slows to half speed while the beam is firing.
				TailWaveAnimationSpeedTarget = 0.5f;
			}
		}
		
	}

	public void AE_StartFall()
	{
		WaveDir = TailWaveDirection.Down;
	}

	public void AE_FinalFall()
	{
		if (WaveCount == StartTailBeamWave + 1)
		{
			AttackState = TailAttackState.Finish;
		}
	}

	private void SparkReachedEnd(Vector3 pos)
	{
		Vector3 firePos = RunnerStage.GetFlattenedZPosition(Turret.transform.position, Parent.PersonalForward);
		Vector3 fireDir = RunnerStage.GetFlattenedZDir(Turret.transform.forward, Parent.PersonalForward);

		float shotForce = 5.4f;

		// Four shots fan out symmetrically about the turret direction, rotated around
		// PersonalForward.
		float[] degreeArray = new float[4] { -60f, -20f, 20f, 60f };

		SoundPlayer.PlaySound(FireSound);

		for (int i = 0; i < degreeArray.Length; i++)
		{
			Vector3 dir = Quaternion.AngleAxis(degreeArray[i], Parent.PersonalForward) * fireDir;
			RunnerStage.FirePooledProjectile(PooledProjectileType.GreenPlasmaShot, firePos, dir, Parent.PersonalForward, CentralPointTrans, AttackerType.Enemy, shotForce, false, ProjectileIgnoreColliderArray, 1f);
		}

		HomingShotCounter++;
		// The counter is reset in Fire, so the 2nd, 4th, 6th… spark arrivals each also fire a
		// homing shot.
		if (HomingShotCounter == 2)
		{
			RunnerStage.FirePooledProjectile(PooledProjectileType.GreenHomingPlasma, firePos, fireDir, Parent.PersonalForward, CentralPointTrans, AttackerType.Enemy, 0f, false, 1f);
			HomingShotCounter = 0;
		}
	}

	#region Tail slam

	public void StartTailSlam()
	{
		DragonMech.EnableDynamicBone(DragonMech.TailDynamicBone, false, 0f);
		Parent.PlayAnim(Constants.AnimationStates.DragonMech.TailSlam, 0f);
	}

	public void SlamImpact()
	{
		TailSlamSmashPTFX.transform.position = GetSmashPoint;
		TailSlamSmashPTFX.Go(RunnerStage, true);

		StartCoroutine(RoutineLaunch());
		StartCoroutine(RoutineSlamFinished());
	}

	private Vector3 GetSmashPoint
	{
		get { return RunnerStage.GetFlattenedZPosition(new Vector3(CentralPoint.x, DragonMech.BattleCentre.y, CentralPoint.z), Parent.PersonalForward); }
	}

	private IEnumerator RoutineLaunch()
	{
		// 5 volleys of 3 every 0.15 s gives 15 fireballs over about 0.75 s.
		int spitsPerVolley = 3;
		int volleyTotal = 5;

		float timer = 0f;
		float interval = 0.15f;

		// projectile spread outwards alternating between positive and negative values
		float angleLimit = 35f;
		float angle = UnityEngine.Random.Range(-angleLimit, angleLimit);
		float angleRange = angleLimit * 2f;

		float shotVelMin = 8f;
		float shotVelMax = 13.5f;

		Vector3 spawnOffset = Vector3.up * 0.25f;

		while (volleyTotal > 0)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;

				if (timer >= interval)
				{
					timer = 0f;

					Vector3 basePoint = GetSmashPoint + spawnOffset;

					bool playSound = true;

					for (int i = 0; i < spitsPerVolley; i++)
					{
						if (i > 0)
							playSound = false;

						Vector3 spitBaseDir = Quaternion.AngleAxis(angle, Parent.PersonalForward) * Vector3.up;

						float shotVel = UnityEngine.Random.Range(shotVelMin, shotVelMax);

						Vector3 spawnPos = basePoint + spitBaseDir * 0.5f;

						Projectile fireball = FireballPool.PullProjectile();
						// If the pool returns no fireball, that shot is skipped but the angle
						// still advances.
						if (fireball)
							fireball.Fire(spawnPos, spitBaseDir, Parent.PersonalForward, CentralPointTrans, AttackerType.Enemy, shotVel, playSound, 1f);

						// here for the next go
						angle += UnityEngine.Random.Range(25f, 55f);
						// Keeps the angle in the range from -35 to 35. Example: 20 + 30 = 50,
						// which is at least 35, so it becomes 50 − 70 = −20.
						if (angle >= angleLimit)
							angle -= angleRange;
					}

					volleyTotal--;
				}

			}

			yield return null;
		}
	}

	/// <summary>
	/// Runs alongside RoutineLaunch and returns control to the DragonMech 3 s after impact.
	/// </summary>
	private IEnumerator RoutineSlamFinished()
	{
		yield return new WaitForSeconds(1.5f);

		Parent.PlayAnim(Constants.AnimationStates.Idle, 0.6f);
		DragonMech.EnableDynamicBone(DragonMech.TailDynamicBone, true, 0.7f);

		yield return new WaitForSeconds(1.5f);

		DragonMech.RunNextAction();
	}

	#endregion

	/// <summary>
	/// Toggles the colliders between the EnemyBody and EnemyHit layers; does nothing once the part
	/// is dead.
	/// </summary>
	private void SetTailCollidersToLethal(bool com)
	{
		if (IsAlive)
		{
			foreach (HitCollider hc in HitColliders)
			{
				if (com)
					hc.SetLayer(Constants.Layers.EnemyBody);
				else
					hc.SetLayer(Constants.Layers.EnemyHit);
			}
		}
	}

	protected override DamageData DamageTaken(DamageData damageData)
	{
		damageData = base.DamageTaken(damageData);

		// The tail's final damage also counts against the DragonMech.
		DragonMech.BodyPartDamaged(damageData.FinalDamage);

		return damageData;
	}
}
