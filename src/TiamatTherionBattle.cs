/*
 * Runs a large ship's part in a battle: entry, side-to-side sway with missile volleys, and a crash
 * after death. SetupForBattle starts it 90 units along battleForward from the centre.
 * RoutineMoveToDestination then glides FlightPos to AttackCentre, 8 units along that axis, calling
 * one function at 80% of the way and another on arrival. UpdateFixed combines FlightPos, the sway
 * offset and a circular wobble into the rigidbody's position, and builds its rotation from tilt
 * and pitch. After death, the sway stops and two seconds later RoutineCrash flies forward, noses
 * down and explodes.
 */
using System.Collections;

using UnityEngine;

public class TiamatTherionBattle : TiamatShipBase
{
	[SerializeField] PooledPTFX PreExplodePTFX;
	[SerializeField] PooledPTFX ExplosionPTFX;
	[SerializeField] ParticleSystem NoseDiveSmokePTFX;
	[SerializeField] ParticleSystem CrashedSmokePTFX;
	[SerializeField] ParticleSystem KickUpDustPTFX;


	private TherionBattleManager ShooterManager { get; set; }
	private Vector3 AttackCentre { get; set; }
	public override Vector3 PersonalRight { get; set; }
	private float TiltAngle { get; set; }
	private float TiltAngleTarget { get; set; }
    /// <summary>
    /// SmoothDamp updates this velocity for TiltAngle. It must persist between frames, so it is a
    /// field.
    /// </summary>
    private float TiltAngleVelRef = 0f;
	private const float TiltAngleDuration = 0.8f;
	private float MovementOffset { get; set; }
	private float MovementOffsetTarget { get; set; }
	/// <summary>
	/// The sway target moves at MoveSpeed between -1.75 and 1.75, so one full 3.5-unit sweep takes
	/// 3.5 / 0.8 ≈ 4.4 s.
	/// </summary>
	private const float MoveOffsetLimit = 1.75f;
	private const float MoveSpeed = 0.8f;
	private bool IsMovingLeftAndRight { get; set; }
	private int MoveDir { get; set; }
	private const float MoveSpeedDuration = 0.8f;
    private float MoveSpeedVelRef = 0f;
    private float Pitch { get; set; }
    /// <summary>
    /// RotationBase faces opposite battleForward. UpdateFixed applies tilt and pitch on top of it.
    /// </summary>
    private Quaternion RotationBase { get; set; }
    private bool HasExploded { get; set; }
    private float SurfaceY { get; set; }


    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
    }
	public void SetupForBattle(TherionBattleManager shooterManager, Vector3 battleCentre, Vector3 battleForward, Vector3 battleRight)
    {
        RB.interpolation = RigidbodyInterpolation.None;

        base.SetupUndersideJetRotation();
		this.MoveDir = 1;

        RotationBase = Quaternion.LookRotation(-battleForward);
		this.Rotation = RotationBase;
		this.transform.rotation = this.Rotation;

		this.ShooterManager = shooterManager;
        this.PersonalUp = Vector3.up;
        this.PersonalForward = -battleForward;
        this.PersonalRight = battleRight;

        //Start position
        base.ActivateBackThrusters(true);
		this.SoundPlayer.PlaySound(this.EnginePowerUpSnd);

        // Both points sit 3 units above battleCentre. With a unit battleForward, entry covers 90 -
        // 8 = 82 units at speed 20, about 4.1 s, and the halfway call comes at 0.8 of the linear
        // timer.
        float heightY = 30f * 0.1f;
        this.FlightPos = battleCentre + (battleForward * 90f) + (Vector3.up * heightY);
		this.AttackCentre = battleCentre + (battleForward * 8f) + (Vector3.up * heightY);
		StartCoroutine(RoutineMoveToDestination(this.AttackCentre, 20f, EaseType.EaseOutSine, this.ReachedHalfwayToBattleStartPoint, 0.8f, this.ReachedBattleStartPoint));
        RB.interpolation = RigidbodyInterpolation.Interpolate;

		// The dust effect is unparented so it stays on the surface rather than following the ship.
		// SurfaceY is the height it is placed at.
		this.KickUpDustPTFX.transform.SetParent(null);
		this.SurfaceY = battleCentre.y;
    }
	public override void UpdateNonFixed()
    {
        this.UpdateDamageAccumulation();
		this.TiltAngle = Mathf.SmoothDamp(this.TiltAngle, this.TiltAngleTarget, ref TiltAngleVelRef, TiltAngleDuration);

		if (!this.HasExploded)
		{
			int i = 0;
			foreach (Transform trans in this.UndersideJetTransArray)
			{
				// Each jet is reset to its base angles before Rotate, because Rotate adds to the
				// current rotation and would otherwise pile up tilt every frame.
				trans.transform.localEulerAngles = this.UndersideJetBaseRotationArray[i];
				trans.transform.Rotate(this.PersonalForward, this.TiltAngle);
				i++;
			}
		}

		if(this.BodyPartList != null)
        {
			foreach (BodyPart bodyPart in this.BodyPartList)
			{
				bodyPart.UpdateNonFixed();
			}
		}
    }
	public override void UpdateFixed()
	{
		base.UpdateFixed();

		if (this.IsMovingLeftAndRight)
		{
			// The target walks toward the limit in MoveDir and reverses there. The tilt target is
			// -8 degrees for MoveDir 1 and 8 for -1.
			this.MovementOffsetTarget += Time.deltaTime * this.MoveDir * MoveSpeed;
			if (this.MoveDir == 1)
			{
				if (this.MovementOffsetTarget >= MoveOffsetLimit)
				{
					this.MovementOffsetTarget = MoveOffsetLimit;
					this.MoveDir = -1;
				}
			}
			else
			{
				if (this.MovementOffsetTarget <= -MoveOffsetLimit)
				{
					this.MovementOffsetTarget = -MoveOffsetLimit;
					this.MoveDir = 1;
				}
			}
			this.TiltAngleTarget = this.MoveDir * -8f;
		}
		else
		{
			this.TiltAngleTarget = 0f;
			// When the sway stops, the tilt target is 0 and the offset target returns to 0 at the
			// same speed.
			this.MovementOffsetTarget = Mathf.MoveTowards(this.MovementOffsetTarget, 0f, Time.deltaTime * MoveSpeed);
		}
        // MovementOffset trails its target through SmoothDamp over about 0.8 s, which softens the
        // turn-arounds.
        this.MovementOffset = Mathf.SmoothDamp(this.MovementOffset, this.MovementOffsetTarget, ref MoveSpeedVelRef, MoveSpeedDuration);

        this.Position3D = this.FlightPos + (this.PersonalRight * this.MovementOffset) + this.CircularMotionModule.UpdateCircularMotion(this.PersonalUp, PersonalRight);
        this.RB.MovePosition(this.Position3D);

        // Roll around the forward axis is three quarters of the tilt with its sign flipped. Pitch
        // is raised only during the crash.
        this.Rotation = this.RotationBase * Quaternion.AngleAxis(this.TiltAngle * -0.75f, Vector3.forward) * Quaternion.AngleAxis(this.Pitch, Vector3.right);
        this.RB.MoveRotation(this.Rotation);
	}
	private IEnumerator RoutineMoveToDestination(Vector3 targetPos, float speed, EaseType easeType, Function halfwayFunction, float halfwayTime, Function reachedDestinationFunction)
	{
		Vector3 startPos = this.FlightPos;
		float timer = 0f;
		// duration is in seconds and timer runs from 0 to 1, so halfwayTime is a fraction of the
		// linear, uneased progress.
		float duration = Vector3.Distance(startPos, targetPos) / speed;
		bool reachedHalfway = false;
		// The loop also ends on death, yet reachedDestinationFunction still runs; this is why
		// ReachedBattleStartPoint checks IsAlive.
		while (timer < 1f && this.IsAlive)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

				if (!reachedHalfway && timer >= halfwayTime)
				{
					reachedHalfway = true;
					if (halfwayFunction != null)
					{
						halfwayFunction();
					}
				}

				//Ease
				float easedTimer = Calculations.GetEaseValue(timer, easeType);
				this.FlightPos = Vector3.Lerp(startPos, targetPos, easedTimer);
			}
			yield return this.RunnerStage.YieldFixedUpdate;
		}
		if (reachedDestinationFunction != null)
		{
			reachedDestinationFunction();
		}
	}
	private void ReachedHalfwayToBattleStartPoint()
	{
		this.CircularMotionModule.EnableCircularMotion(1f, 1.5f);
		this.ActivateBackThrusters(false);
		this.ActivateUndersideJets(true);
		this.SoundPlayer.PlaySound(this.EntranceSound);
	}
    private void ReachedBattleStartPoint()
    {
		if(this.IsAlive)
        {
			this.IsMovingLeftAndRight = true;
			StartCoroutine(this.RoutineAttack());
		}
    }
	private IEnumerator RoutineAttack()
    {
		// State 0 waits 5.75 s, then state 1 fires volleySize missiles volleyInterval apart and
		// returns to state 0. Because timer is preset to 10, the first missile leaves on the next
		// update and the other two follow 0.5 s and 1.0 s later.
		int state = 0;
		float timer = 0f;
		float volleyInterval = 0.5f;
		int volleyCount = 0;
		int volleySize = 3;
		float missileGroundOffsetY = 0.5f;

        while (this.IsAlive)
        {
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;

				switch(state)
                {
					case 0:
						if(timer >= 5.75f)
                        {
							timer = 10f;//Fire instantly since the fire sfx is loud
							state++;
                        }
						break;
					case 1:
						if(timer >= volleyInterval)
                        {
							Vector3 dir = this.PersonalForward;
							Vector3 playerDir = Calculations.GetFlattenedDirBetween2Vectors(this.TurretPoint, this.RunnerStage.PlayerControl.Therion.CentralPoint);
							// Aim starts from PersonalForward and turns toward the player's
							// flattened direction by at most 17 degrees.
							dir = Vector3.RotateTowards(this.PersonalForward, playerDir, 17f * Mathf.Deg2Rad, float.MaxValue);

							Projectile missile = this.RunnerStage.FirePooledProjectile(PooledProjectileType.TiamatDropDownMissile, this.TurretPoint, dir, this.PersonalRight, this.Turret, AttackerType.Enemy, 9f, true, 1f);
							if (missile)
							{
								//Y distance is important for how high to fire the shoot up/drop down missile
								float missileY = TurretPoint.y - this.SurfaceY - missileGroundOffsetY;
								// For example, a turret 3.6 above a surface at 0 gives 3.6 - 0 -
								// 0.5 = 3.1.
								missile.SetupDroppedMissile(Vector3.down, missileY);
							}

							timer = 0f;
							volleyCount++;
							if(volleyCount == volleySize)
                            {
								volleyCount = 0;
								state = 0;
                            }
                        }
						break;
                }
			}
			yield return null;
        }
    }
	protected override void ActivateUndersideJets(bool com)
	{
		base.ActivateUndersideJets(com);

		if(com)
        {
			// The dust is moved under the ship only when the jets switch on, at the ship's x and z
			// and the surface height.
			this.UpdateKickUpDustPosition();
			this.KickUpDustPTFX.Play();
        }
        else
        {
			this.KickUpDustPTFX.Stop();
		}
	}
	private void UpdateKickUpDustPosition()
    {
		this.KickUpDustPTFX.transform.position = new Vector3(this.Position3D.x, this.SurfaceY, this.Position3D.z);
	}



	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		// Stopping the sway lets UpdateFixed ease the offset and tilt back to zero while the
		// pre-explode effect plays.
		this.IsMovingLeftAndRight = false;

		this.PreExplodePTFX.Go(this.RunnerStage, true);
		StartCoroutine(this.RoutineDeath());
	}

	private IEnumerator RoutineDeath()
	{
		yield return new WaitForSeconds(2f);

		this.ActivateUndersideJets(false);
		this.ActivateBackThrusters(true);
		this.SoundPlayer.PlaySound(this.ThrustersOnSound);

		this.CircularMotionModule.EnableCircularMotion(0f, 2f);
		StartCoroutine(this.RoutineCrash());
    }
	private IEnumerator RoutineCrash()
    {
		// Speed rises at 5 per second per second up to 6, which takes 1.2 s and covers 3.6 units.
		// After 11 units the pitch turns toward 60 degrees at 14 degrees per second and dir
		// follows the nose, so the ship drops. After 15 units the parts explode, once.
		float acc = 5f;
		float speed = 0f;
		float speedTarget = 6f;
		Vector3 dir = this.PersonalForward;

		float distanceTravelled = 0f;
		bool startedNoseDiving = false;
		// The crash ends once FlightPos falls 5.5 below the attack height.
		while(this.FlightPos.y > this.AttackCentre.y - 5.5f)
        {
			if (Stage.CanUpdate)
			{
				speed = Mathf.MoveTowards(speed, speedTarget, Time.deltaTime * acc);

				distanceTravelled += (speed * Time.deltaTime);
				if (distanceTravelled > 11f)
				{
					this.Pitch = Mathf.MoveTowards(this.Pitch, 60f, Time.deltaTime * 14f);
					dir = this.Rotation * Vector3.forward;

					if (!startedNoseDiving)
					{
						startedNoseDiving = true;

						// These effects switch only once, on the first step past 11 units.
						this.ActivateGlows(false);
						this.ActivateBackThrusters(false);
						this.NoseDiveSmokePTFX.Play();
					}
				}

				if (!this.HasExploded && distanceTravelled > 15f)
				{
					this.HasExploded = true;
					this.ExplodeParts(default(DamageData), false);
				}

				Vector3 vel = dir * speed;
				this.FlightPos += vel * Time.deltaTime;
			}
			yield return this.RunnerStage.YieldFixedUpdate;
        }
		this.Explode();
	}
	public override void Explode(Vector3 explodePoint)
	{
		RunnerStage.CreateFlashFade(FaderColour.White, 0.35f, 0.45f);

		this.RemoveVents();
		this.PreExplodePTFX.Stop(0.2f);
		this.NoseDiveSmokePTFX.Stop();

		// The first mesh renderer is hidden and the ship is marked invisible, so the explosion and
		// smoke stay in view.
		this.MeshFX.MeshList[0].Renderer.enabled = false;
		this._IsVisible = false;
		this.ExplosionPTFX.Go(this.RunnerStage, true);

		// The crash smoke is detached and pointed upward so it stays at the crash site.
		this.CrashedSmokePTFX.transform.SetParent(null);
		this.CrashedSmokePTFX.transform.rotation = Quaternion.LookRotation(Vector3.up);
		this.CrashedSmokePTFX.Play();
	}
	public override void RemoveInstantly()
	{
		// The detached smoke is no longer a child of the ship, so it is destroyed here separately.
		GameObject.Destroy(this.CrashedSmokePTFX.gameObject);
		base.RemoveInstantly();
	}
}
