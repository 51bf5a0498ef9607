/*
 * Stores one wing's transforms and base rotations and poses wing and tendon from two inputs: a
 * flap amount on the Y axis and a fold amount on the Z axis.
 */
using System;
using UnityEngine;

[Serializable]
public struct EnemyWing
{
	public Transform WingTrans;

	public Vector3 WingBaseRotation;

	public float WingDownAngle;

	public float WingFoldedDownAngle;

	public Transform TendonTrans;

	public float TendonAngleFollowMultiplier;

	public Vector3 TendonBaseRotation;

	public void UpdateWingAngle(float time, float foldedTime)
	{
		// With time 0.5 and WingDownAngle 40, angle is 20. Mathf.Lerp clamps t to 0..1. The tendon
		// gets 20 times its follow multiplier.
		float angle = Mathf.Lerp(0f, this.WingDownAngle, time);
		float angle2 = Mathf.Lerp(0f, this.WingFoldedDownAngle, foldedTime);
		this.WingTrans.transform.localEulerAngles = new Vector3(this.WingBaseRotation.x, this.WingBaseRotation.y + angle, this.WingBaseRotation.z + angle2);
		this.TendonTrans.transform.localEulerAngles = new Vector3(this.TendonBaseRotation.x, this.TendonBaseRotation.y + angle * this.TendonAngleFollowMultiplier, this.TendonBaseRotation.z + angle2 * this.TendonAngleFollowMultiplier);
	}
}
