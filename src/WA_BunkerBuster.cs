/// <summary>
/// Fires a single bomb from a holder carried on the destroyer hand, then reloads the holder once
/// that bomb has impacted. Initiate picks projectile type and speed by gravity mode, pools the
/// projectile, creates and places the holder, then SetRank installs the explosion effect pool for
/// the rank. FireShot launches only when the holder reports Loaded and gives the projectile that
/// explosion pool; RoutineLoadBomb then waits and reloads.
/// </summary>
public class WA_BunkerBuster : WeaponAction
{
	protected override float TimeCD => 0.5f;

	protected override WeaponActionBufferMode BufferMode => WeaponActionBufferMode.Timed_OtherActions;

	protected override WeaponActionInterruptMode InterruptMode => WeaponActionInterruptMode.Timed;

	protected override float AllowInterruptTimeRemaining_Other => 0.425f;

	protected override float AllowAllActionsToBeBufferedTimeRemaining => 0.28f;

	protected override float AllowInterruptTimeRemaining_All => 0.15f;

	protected override bool UsesSingleShots => true;

	protected override int EnergyRequired => 100;

	public override bool CanBeBuffered => true;

	private bool IsZeroG { get; set; }

	private PooledProjectileType ProjectileType { get; set; }

	private float ProjectileSpeed { get; set; }

	private BunkerBusterHolder BunkerBusterHolder { get; set; }

	private UnityEngine.YieldInstruction YieldMinimumLoadTime { get; set; }

	private PTFXPool ExplosionPool { get; set; }

	public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
	{
		base.Initiate(runnerStage, player, weaponManager, weaponData);
		// Cached so each reload waits at least 0.125 s without a new wait object per shot.
		YieldMinimumLoadTime = new UnityEngine.WaitForSeconds(0.125f);
		IsZeroG = runnerStage.IsZeroGravityStage;
		// Zero-gravity stages use a different projectile at speed 12 instead of 5.
		if (!IsZeroG)
		{
			ProjectileType = PooledProjectileType.BunkerBuster;
			ProjectileSpeed = 5f;
		}
		else
		{
			ProjectileType = PooledProjectileType.BunkerBusterZeroG;
			ProjectileSpeed = 12f;
		}
		ObjectPool.AddProjectilePool(ProjectileType);
		BunkerBusterHolder = UnityEngine.Object.Instantiate(WeaponBaseData.WeaponObj).GetComponent<BunkerBusterHolder>();
		BunkerBusterHolder.Initiate(RunnerStage, Player);
		SetHolderPosition();
		SetRank(weaponData.Rank);
	}

	public override void SetRank(int rank)
	{
		base.SetRank(rank);
		// The explosion pool is picked by rank index, reset and initiated on each call;
		// UndoPreviousRank removes it.
		ExplosionPool = WeaponBaseData.PTFXPoolArray[rank];
		ExplosionPool.ResetForStartOfStage();
		RunnerStage.ObjectPool.InitiatePTFXPool(ExplosionPool, RunnerStage);
	}

	protected override void UndoPreviousRank(int rankPrevious)
	{
		if (ExplosionPool != null)
		{
			ExplosionPool.Remove();
		}
	}

	public override void SetVisibility(bool com)
	{
		if (BunkerBusterHolder != null)
		{
			BunkerBusterHolder.IsVisible = com;
		}
	}

	private void SetHolderPosition()
	{
		if (BunkerBusterHolder != null)
		{
			// Under the weapon it copies the missile bay's position and local angles, then moves
			// under the hand, keeping that world pose so it follows the hand.
			BunkerBusterHolder.transform.SetParent(DestroyerWeapon.transform);
			BunkerBusterHolder.transform.position = MissileBayTransform.transform.position;
			BunkerBusterHolder.transform.localEulerAngles = MissileBayTransform.transform.localEulerAngles;
			BunkerBusterHolder.transform.SetParent(WeaponManager.DestroyerHandTransform);
		}
	}

	public override bool FirePressed()
	{
		ShouldFire = base.FirePressed();
		return ShouldFire;
	}

	public override bool FireShot()
	{
		bool flag = false;
		// Fires only if the holder exists and is Loaded; if the pool returns no projectile, the
		// shot counts as not fired.
		if (BunkerBusterHolder != null && BunkerBusterHolder.BombLoadingState == BunkerBuster_BombLoadingState.Loaded)
		{
			flag = true;
		}
		if (flag)
		{
			Projectile projectile = RunnerStage.FirePooledProjectile(ProjectileType, BunkerBusterHolder.BombHoldPointTrans.transform.position, Player.FacingDirV3, Player.MainRouteForward, BunkerBusterHolder.transform, AttackerType.Player, ProjectileSpeed);
			if (projectile != null)
			{
				projectile.PTFXPool = ExplosionPool;
				BunkerBusterHolder.Fire();
				StartCoroutine(RoutineLoadBomb());
			}
			else
			{
				flag = false;
			}
		}
		return flag;
	}

	private System.Collections.IEnumerator RoutineLoadBomb()
	{
		// After at least 0.125 s, each unpaused frame while the bomb is Impacted tries
		// base.FireShot and loads when it succeeds; the loop ends once the state leaves Impacted
		// or the player dies.
		yield return YieldMinimumLoadTime;
		while (Player.IsAlive && BunkerBusterHolder != null && BunkerBusterHolder.BombLoadingState == BunkerBuster_BombLoadingState.Impacted)
		{
			if (Stage.CanUpdate && base.FireShot())
			{
				BunkerBusterHolder.LoadBomb();
			}
			yield return null;
		}
	}

	public override UnityEngine.Transform GetFocusTransForLandingPadInfoLines()
	{
		return BunkerBusterHolder.CentralPointTrans;
	}

	public override void DestroyerWeaponChanged(DestroyerType destroyerType)
	{
		SetHolderPosition();
	}

	public override void Explode(DamageData damageData)
	{
		// Removes the holder but keeps the reference, so later calls still reach it.
		BunkerBusterHolder.Remove();
	}

	public override void Remove()
	{
		base.Remove();
		ObjectPool.RemoveProjectilePool(ProjectileType);
		// UndoPreviousRank ignores its argument and removes the current explosion pool.
		UndoPreviousRank(-1);
		BunkerBusterHolder.Remove();
		BunkerBusterHolder = null;
	}
}
