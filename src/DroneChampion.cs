/*
 * A DroneBase whose attack sweeps two flamethrowers through a half turn. Initiate creates both
 * flamethrowers on turret transforms. StartAttack charges for 0.75 s, ignites, rolls the body from
 * 90° to 270° over an eased 3 s, shuts off and rotates back to 0. Movement then resumes through
 * ReachedFlightDestinationFunction(false). Death removes the flamethrowers and charge-up and
 * notifies the stage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DroneChampion : DroneBase
{
	[SerializeField] private GameObject FlamethrowerObj;
	[SerializeField] private Transform[] FlamethrowerTurretArray;
	private Flamethrower[] FlamethrowerArray {get;set;}

	private float StartFlamethrowerAngle {get;set;}
	private float RotAngle {get;set;}

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		StartFlamethrowerAngle = 90f;
		// ChargeUp is used without a null check here and in the attack, so it must be assigned.
		ChargeUp.BaseInitiate(runnerStage);

		FlamethrowerArray = new Flamethrower[2];

		for (int i = 0; i < FlamethrowerArray.Length; i++)
		{
			Flamethrower flamethrower = GameObject.Instantiate(FlamethrowerObj).GetComponent<Flamethrower>();
			// Needs at least two turret transforms, one for each flamethrower.
			flamethrower.Initiate(runnerStage, FlamethrowerTurretArray[i].transform, AttackerType.Neutral, new Collider[]{HitColliders[0].Collider});
			FlamethrowerArray[i] = flamethrower;
		}
	}

	protected override void StartAttack()
	{
		StartCoroutine(RoutineFireFlamethrowers());
	}

	private IEnumerator RoutineFireFlamethrowers()
	{
		// This turn to 90° lasts 0.65 s, so it has finished before the sweep starts after the 0.75
		// s charge.
		StartCoroutine(RoutineRotate(StartFlamethrowerAngle));
		ChargeUp.Play();

		yield return new WaitForSeconds(0.75f);

		if(IsAlive)
		{
			ChargeUp.Stop();

			foreach(Flamethrower item in FlamethrowerArray)
			{
				item.ActivateFlame(true);
			}
		}

		float timer = 0f;
		float flamethrowerDuration = 3f;

		float flamethrowerAngleTarget = StartFlamethrowerAngle + 180f;

		while(timer < 1f && IsAlive)
		{
			if(global::Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / flamethrowerDuration);
				float timerEased = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

				RotAngle = Mathf.Lerp(StartFlamethrowerAngle, flamethrowerAngleTarget, timerEased);
				UpdateRotation();
			}

			yield return RunnerStage.YieldFixedUpdate;
		}

		if(IsAlive)
		{
			foreach(Flamethrower item in FlamethrowerArray)
			{
				item.ActivateFlame(false);
			}

			StartCoroutine(RoutineRotate(0f));

			// Passing false makes FinishedMovement wait instead of firing again at once.
			ReachedFlightDestinationFunction(false);
		}
	}

	private IEnumerator RoutineRotate(float angleTarget)
	{
		float timer = 0f;
		float duration = 0.65f;

		float startAngle = RotAngle;

		while(timer < 1f)
		{
			if(global::Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float timerEased = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

				// LerpAngle takes the short way, so the return from 270° to 0° turns +90° through
				// 360°.
				RotAngle = Mathf.LerpAngle(startAngle, angleTarget, timerEased);
				UpdateRotation();
			}

			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	public override void UpdateRotation()
	{
		RB.MoveRotation(BaseRotation * Quaternion.AngleAxis(RotAngle, Vector3.forward));
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		foreach(Flamethrower item in FlamethrowerArray)
		{
			item.Remove();
		}

		ChargeUp.Remove();

		RunnerStage.ChampionDefeated(CentralPoint);
	}
}
