/*
 * A pooled flying enemy that can also be launched from a jelly queen's mouth.
 * SetupJellyQueenAttack snaps it to the mouth, marks it in view and starts a fixed-update
 * coroutine. That coroutine arcs it to a target, then speeds it away against the queen's facing
 * until it has travelled 50 units and is removed. While the jelly-queen flag is set,
 * UpdateNonFixed skips the base update and only accumulates damage, and RestoreFromPool clears the
 * flag.
 */
using UnityEngine;
using System.Collections;

public class Biter : FlyingEnemy
{
	[SerializeField]
	private Transform[] LegBoneArray = null;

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

	private bool IsSpawnedFromJellyQueen { get; set; }

    public override void RestoreFromPool()
    {
		// Cleared so a reused instance gets the normal base update again.
		IsSpawnedFromJellyQueen = false;
        base.RestoreFromPool();
        

        Animator.SetFloat("Time", Random.Range(0.9f, 1.1f));
        Animator.Play(Constants.AnimationStates.Fly, -1, Random.value);
    }

	public void SetupJellyQueenAttack(Vector3 mouthPoint, Vector3 jellyQueenForwardDir, Vector3 targetPos)
	{
		// Interpolation is off while the body is placed at the mouth and is turned back on once
		// placement is done.
		RB.interpolation = RigidbodyInterpolation.None;
		SetPosition3D(mouthPoint);
		Rotation = Quaternion.LookRotation(jellyQueenForwardDir);
		transform.rotation = Rotation;
		IsSpawnedFromJellyQueen = true;
		InActiveView = true;
		InHitView = true;
		RB.interpolation = RigidbodyInterpolation.Interpolate;
		// The biter ends the arc facing against the queen's forward and then flies in that
		// direction.
		StartCoroutine(RoutineJellyQueenAttack(mouthPoint, targetPos, Quaternion.LookRotation(-jellyQueenForwardDir), -jellyQueenForwardDir));
	}

	private IEnumerator RoutineJellyQueenAttack(Vector3 mouthPoint, Vector3 targetPos, Quaternion targetRot, Vector3 moveDir)
	{
		float timer = 0f;
		float duration = 1.7f;
		int state = 0;
		Quaternion startRot = Rotation;
		float moveSpeedTarget = 7f;
		float speedUpDuration = 1.3f;
		float speedUpCounter = 0f;
		float travelDistance = 0f;
		float maximumTravelDistance = 50f;
		while (IsAlive)
		{
			if(Stage.CanUpdate)
			{
				switch(state)
				{
					case 0:
						// timer goes from 0 to 1 over 1.7 s and drives both the lerp toward the
						// target and the rotation slerp.
						timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
						float easedTimer = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
						float halfValue = 0f;
						// halfValue rises from 0 to 1 and falls back, so timer 0.25 and timer 0.75
						// both give 0.5. The bulge along world forward therefore peaks at 7 units
						// mid-arc and is zero at both ends.
						if (timer < 0.5f)
						{
							halfValue = timer * 2f;
						}
						else
						{
							halfValue = 1f - (timer - 0.5f) * 2f;
						}
						float easedHalf = Calculations.GetEaseValue(halfValue, EaseType.EaseInOutSine) * 7f;
						Position3D = Vector3.Lerp(mouthPoint, targetPos, easedTimer) + Vector3.forward * easedHalf;
						Rotation = Quaternion.Slerp(startRot, targetRot, easedTimer);
						RB.MoveRotation(Rotation);
						if (Mathf.Approximately(timer, 1f))
						{
							state += 1;
						}
						break;
					case 1:
						// Speed ramps from 0 to 7 units/s over 1.3 s, then holds. The exit is
						// decided by summed distance, not time.
						speedUpCounter = Mathf.MoveTowards(speedUpCounter, 1f, Time.deltaTime / speedUpDuration);
						float moveDistance = Mathf.Lerp(0f, moveSpeedTarget, speedUpCounter) * Time.deltaTime;
						travelDistance += moveDistance;
						Position3D = Position3D + moveDir * moveDistance;
						if (travelDistance > maximumTravelDistance)
						{
							state += 1;
							RemoveInstantly();
						}
						break;
				}
				// Applied after either state so the rigidbody follows the updated Position3D.
				RB.MovePosition(Position3D);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	public override void UpdateNonFixed()
	{
		// Launched biters skip the base update, since the coroutine moves them.
		if(IsSpawnedFromJellyQueen == false)
		{
			base.UpdateNonFixed();
		}
		else
		{
			UpdateDamageAccumulation();
		}
	}

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
		SoundPlayer.PlaySound(ExplodeSound, transform.position);
		DeathPTFX.transform.rotation = Quaternion.LookRotation(damageData.HitDir3D);
		DeathPTFX.Play();
        if (IsPooled == false)
        {
            ReleasePTFX(DeathPTFX, 3f);
            Destroy(this.gameObject);
        }
    }
}
