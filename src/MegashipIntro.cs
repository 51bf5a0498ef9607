/*
 * Builds the boss intro scene. Initiate spawns one trooper per child of a holder transform,
 * parents each trooper to the smashable segment and then discards the holder. When the Wolfship
 * appears, the troopers fire in a staggered sequence. Smashed hides the segment, explodes its
 * parts, flings the troopers outward and sends two halves spinning apart for 16 seconds before
 * destroying the intro. Initiate must run first because it sets RunnerStage and fills the trooper
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MegashipIntro : MonoBehaviour
{
	[SerializeField]
	private GameObject FootTrooperObj;

	[SerializeField]
	private Transform FootTrooperHolder;

	[SerializeField]
	private Transform SmashableSegmentTrans;

	[SerializeField]
	private MeshRenderer SmashableSegmentRenderer;

	[SerializeField]
	private Transform TrooperFlyCentreTrans;

	[SerializeField]
	private PooledPTFX SmashPTFX;

	[SerializeField]
	private SoundData GuardsFiringSound;

	[SerializeField]
	private BloomExplosionData SmashBloom;

	[SerializeField]
	private Transform[] BreakableHalfArray;

	[SerializeField]
	private ExplodingPartManager ExplodingPartManager;

	[SerializeField]
	private Transform ExplosionCentreTrans;

	[SerializeField]
	private Transform RemovePartsHolderTrans;

	private RunnerStage RunnerStage { get; set; }

	private List<IntroFootTrooper> FootTrooperList { get; set; }

	public void Initiate(RunnerStage runnerStage)
	{
		RunnerStage = runnerStage;
		FootTrooperList = new List<IntroFootTrooper>();
		foreach (Transform spawnPoint in FootTrooperHolder)
		{
			Transform spawnTrans = spawnPoint.transform;
			IntroFootTrooper footTrooper = Object.Instantiate(FootTrooperObj, spawnTrans.position, spawnTrans.rotation).GetComponent<IntroFootTrooper>();
			// Parenting to the segment keeps the troopers attached to it until the smash.
			footTrooper.transform.SetParent(SmashableSegmentTrans);
			footTrooper.Initiate(runnerStage);
			FootTrooperList.Add(footTrooper);
		}
		Object.Destroy(FootTrooperHolder.gameObject);
	}

	public void WolfshipAppeared(Wolfship wolfship)
	{
		StartCoroutine(RoutineWolfshipAppeared(wolfship));
	}

	private IEnumerator RoutineWolfshipAppeared(Wolfship wolfship)
	{
		// After a 0.35 second pause the firing sound plays once. Trooper i then fires after 0.09·i
		// seconds, so the fourth fires at 0.27.
		yield return new WaitForSeconds(0.35f);
		float fireDelay = 0.09f;
		int index = 0;
		RunnerStage.SoundPlayer.PlaySound(GuardsFiringSound);
		foreach (IntroFootTrooper footTrooper in FootTrooperList)
		{
			footTrooper.WolfshipAppeared(wolfship, fireDelay * (float)index);
			index++;
		}
	}

	public void Smashed()
	{
		RunnerStage.CreateFlashFade(FaderColour.White, 0.4f, 0.25f);
		SmashPTFX.Go(RunnerStage, true);
		RunnerStage.CamStage.CamFX.BloomExplosion(SmashBloom);
		SmashableSegmentRenderer.enabled = false;
		RemovePartsHolderTrans.gameObject.SetActive(false);
		ExplodingPartManager.Explode(RunnerStage, ExplosionCentreTrans.transform.position, default(DamageData), false);
		StartCoroutine(RoutineHalvesFlyAway());
		int speedIndex = 0;
		// Speeds cycle through six values, so a seventh trooper reuses 0.9.
		float[] flySpeeds = new float[6] { 0.9f, 1.1f, 0.65f, 1f, 1.35f, 0.8f };
		foreach (IntroFootTrooper footTrooper in FootTrooperList)
		{
			footTrooper.Smashed(TrooperFlyCentreTrans.transform.position, flySpeeds[speedIndex]);
			speedIndex++;
			if (speedIndex == flySpeeds.Length)
			{
				speedIndex = 0;
			}
		}
	}

	private IEnumerator RoutineHalvesFlyAway()
	{
		float rotSpeed = 8f;
		// Entries pair by index with BreakableHalfArray. The first half turns at -8 degrees per
		// second and moves backward along forward at 4 units per second; the second half mirrors
		// it.
		float[] rotVel = new float[2] { -rotSpeed, rotSpeed };
		float moveSpeed = 4f;
		Vector3[] vel = new Vector3[2]
		{
			base.transform.forward * -moveSpeed,
			base.transform.forward * moveSpeed
		};
		float timer = 0f;
		// Unlike the core's routines, this one doesn't check Stage.CanUpdate.
		while (timer < 16f)
		{
			int index = 0;
			foreach (Transform half in BreakableHalfArray)
			{
				half.Rotate(Vector3.right, rotVel[index] * Time.deltaTime, Space.Self);
				half.position += vel[index] * Time.deltaTime;
				index++;
			}
			timer += Time.deltaTime;
			yield return null;
		}
		Object.Destroy(base.gameObject);
	}
}
