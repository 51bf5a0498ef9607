/*
 * Keeps pools of BloodSpray objects, one pool per spray size, and launches them as fluid sprays.
 * NewStage must run before any spray call, because it builds the pools and the colour table that
 * every lookup needs. SprayIndividual takes the first pooled spray of the requested size, tints it
 * with a random mix of the fluid type's two colours and launches it. Sprays rejoin their pool
 * through ReturnFluidGlobule. BloodBurstGo builds a dome of directions and hands them to a
 * coroutine that releases them in shrinking batches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoreManager : MonoBehaviour
{
	private Dictionary<BloodSpraySize, List<BloodSpray>> BloodSprayDictionary { get; set; }

	private Dictionary<BloodSprayType, Color[]> FluidColourDictionary { get; set; }

	private GameObject GoreHolder { get; set; }

	private RunnerStage RunnerStage { get; set; }

	/// <summary>
	/// Does nothing; all setup happens per stage in NewStage.
	/// </summary>
	public void Initiate(Persistence persistence)
	{
	}

	public void NewStage(RunnerStage runnerStage)
	{
		this.RunnerStage = runnerStage;
		this.GoreHolder = new GameObject("Gore Holder");
		this.SetupBloodSprays();
	}

	private void SetupBloodSprays()
	{
		this.FluidColourDictionary = new Dictionary<BloodSprayType, Color[]>();
		this.FluidColourDictionary[BloodSprayType.Blood] = this.BloodColour;
		this.FluidColourDictionary[BloodSprayType.Jelly] = this.JellyColour;
		this.FluidColourDictionary[BloodSprayType.Acid] = this.AcidColour;
		this.BloodSprayDictionary = new Dictionary<BloodSpraySize, List<BloodSpray>>();
		// Index 0 fills the Standard pool from the medium data, 1 fills Large and 2 fills Small.
		// Each pool gets NumberInPool instances parented to the holder.
		for (int i = 0; i < 3; i++)
		{
			BloodSprayObjData bloodSprayObjData = default(BloodSprayObjData);
			List<BloodSpray> list = null;
			switch (i)
			{
			case 0:
				bloodSprayObjData = this.BloodSprayMedium;
				this.BloodSprayDictionary[BloodSpraySize.Standard] = new List<BloodSpray>();
				list = this.BloodSprayDictionary[BloodSpraySize.Standard];
				break;
			case 1:
				bloodSprayObjData = this.BloodSprayLarge;
				this.BloodSprayDictionary[BloodSpraySize.Large] = new List<BloodSpray>();
				list = this.BloodSprayDictionary[BloodSpraySize.Large];
				break;
			case 2:
				bloodSprayObjData = this.BloodSpraySmall;
				this.BloodSprayDictionary[BloodSpraySize.Small] = new List<BloodSpray>();
				list = this.BloodSprayDictionary[BloodSpraySize.Small];
				break;
			}
			for (int j = 0; j < bloodSprayObjData.NumberInPool; j++)
			{
				BloodSpray component = UnityEngine.Object.Instantiate<GameObject>(bloodSprayObjData.BloodSprayObj, this.GoreHolder.transform).GetComponent<BloodSpray>();
				component.Initiate(this.RunnerStage, this, bloodSprayObjData.Size);
				// The instance index is appended to each name so pooled copies can be told apart.
				component.name = component.name + " " + j.ToString();
				list.Add(component);
			}
		}
	}

	/// <summary>
	/// Tilts baseDir by a random angle within 12.5 degrees either way about the forward axis, then
	/// launches one spray of the requested size.
	/// </summary>
	public void BloodSprayGo(BloodSprayType fluidType, BloodSpraySize fluidSize, Vector3 pos, Vector3 baseDir, Vector3 forward)
	{
		float angle = UnityEngine.Random.Range(-12.5f, 12.5f);
		Vector3 dir = Quaternion.AngleAxis(angle, forward) * baseDir;
		this.SprayIndividual(fluidType, fluidSize, pos, dir);
	}

	/// <summary>
	/// Five rows tilt away from straight up by 0, 22, 44, 66 and 88 degrees about the Z axis. Row i
	/// holds 1, 3, 5, 7 and 9 sprays spaced evenly around Y from a random start angle, 25 in all.
	/// Each origin is pushed out along its own direction by a random distance of 0 to 0.25.
	/// </summary>
	public void BloodBurstGo(BloodSprayType fluidType, Vector3 pos)
	{
		List<GoreManager.BloodSprayData> list = new List<GoreManager.BloodSprayData>();
		float offsetMin = 0f;
		float d = 0.25f;
		int rowTotal = 5;
		float rowAngleSpacing = 110f / (float)rowTotal;
		int sprayTotal = 1;
		float startAngle = UnityEngine.Random.Range(0f, 360f);
		for (int i = 0; i < rowTotal; i++)
		{
			float angleSpacing = 360f / (float)sprayTotal;
			float angle = startAngle + angleSpacing;
			Vector3 rowDir = Quaternion.AngleAxis(rowAngleSpacing * (float)i, Vector3.forward) * Vector3.up;
			for (int j = 0; j < sprayTotal; j++)
			{
				Vector3 sprayDir = Quaternion.AngleAxis(angle, Vector3.up) * rowDir;
				angle += angleSpacing;
				Vector3 origin = pos + sprayDir * UnityEngine.Random.Range(offsetMin, d);
				list.Add(new GoreManager.BloodSprayData(origin, sprayDir));
			}
			sprayTotal += 2;
		}
		base.StartCoroutine(this.RoutineSpray(list, fluidType));
	}

	/// <summary>
	/// Each pass removes and fires up to fluidPerBurst randomly chosen entries, then waits 0.03
	/// seconds. The batch size drops by one per pass from 4 down to a floor of 2. For
	/// BloodBurstGo's 25 entries, the passes fire 4, 3, and then 2 nine times, giving 11 passes.
	/// </summary>
	private IEnumerator RoutineSpray(List<GoreManager.BloodSprayData> bloodSprayList, BloodSprayType bloodType)
	{
		float timeBetweenBursts = 0.03f;
		int fluidPerBurst = 4;
		int fluidPerBurstMin = 2;
		while (bloodSprayList.Count > 0)
		{
			for (int i = 0; i < fluidPerBurst; i++)
			{
				if (bloodSprayList.Count > 0)
				{
					int index = UnityEngine.Random.Range(0, bloodSprayList.Count);
					GoreManager.BloodSprayData bloodSprayData = bloodSprayList[index];
					bloodSprayList.RemoveAt(index);
					this.SprayIndividual(bloodType, BloodSpraySize.Standard, bloodSprayData.Origin, bloodSprayData.Dir);
				}
			}
			if (fluidPerBurst > fluidPerBurstMin)
			{
				fluidPerBurst--;
			}
			yield return new WaitForSeconds(timeBetweenBursts);
		}
		yield break;
	}

	/// <summary>
	/// If the pool for that size is empty, the request is dropped. A taken spray stays out of the
	/// pool until ReturnFluidGlobule adds it back at the end. The colour comes from a random point
	/// between the type's first two colours, so each colour array needs at least two entries.
	/// </summary>
	public void SprayIndividual(BloodSprayType bloodType, BloodSpraySize size, Vector3 pos, Vector3 dir)
	{
		if (this.BloodSprayDictionary[size].Count > 0)
		{
			BloodSpray bloodSpray = this.BloodSprayDictionary[size][0];
			this.BloodSprayDictionary[size].RemoveAt(0);
			Color[] array = this.FluidColourDictionary[bloodType];
			Color color = Color.Lerp(array[0], array[1], UnityEngine.Random.value);
			bloodSpray.Go(pos, dir, color);
		}
	}

	public void ReturnFluidGlobule(BloodSpray bloodSpray, BloodSpraySize size)
	{
		this.BloodSprayDictionary[size].Add(bloodSpray);
	}

	public BloodSprayObjData BloodSpraySmall;

	public BloodSprayObjData BloodSprayMedium;

	public BloodSprayObjData BloodSprayLarge;

	private const int FluidGlobuleTypeTotal = 3;

	public Color[] BloodColour;

	public Color[] JellyColour;

	public Color[] AcidColour;

	private const float BloodSprayAngleRange = 12.5f;

	public const float BurstTimeIntervalNormal = 0.09f;

	public const float BurstTimeIntervalQuick = 0.075f;

	/// <summary>
	/// One queued burst spray: its starting point and its direction.
	/// </summary>
	private struct BloodSprayData
	{
		public BloodSprayData(Vector3 origin, Vector3 dir)
		{
			this.Origin = origin;
			this.Dir = dir;
		}

		public Vector3 Origin;

		public Vector3 Dir;
	}
}
