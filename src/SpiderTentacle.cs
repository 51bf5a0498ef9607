/*
 * Animates a firing tentacle as a chain of bones that weave and pulsate, fires plasma orbs, and
 * moves its damage colliders between layers. Each frame while active, UpdateTentacle walks
 * BoneDataArray in order and places every bone after the first relative to the bone before it, so
 * bends add up along the chain.
 */
using UnityEngine;

public class SpiderTentacle : FiringFlexibleTentacle
{
	[SerializeField] DamageCollider[] DamageColliderArray;


	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
		// Every bone's scale multiplier starts at 1.
		for (int i = 0; i < this.BoneScaleMultiplier.Length; i++)
		{
			this.BoneScaleMultiplier[i] = 1f;
		}
	}

	public override void UpdateNonFixed()
	{
		if(this.TentacleIsActive)
        {
			UpdateDamageAccumulation();
			UpdateTentacle();
		}
	}
	protected override void UpdateTentacle()
	{
		int i = 0;
		// Element 0 is read before the loop, so BoneDataArray must hold at least one bone.
		CoiledTentacleBoneData previousBoneData = this.BoneDataArray[0];
		foreach (CoiledTentacleBoneData boneData in this.BoneDataArray)
		{
			float zRotationMotionTime = Calculations.GetMotionTime(this.GetWeaveAngleOffset(boneData), EaseType.EaseInOutSine);
			float zRotation = zRotationMotionTime * this.WeaveAngle;

			if (i > 0)
			{
				// Each later bone sits behind the previous one along that bone's negative right
				// axis, Reach times ToPreviousDistanceDecimal away. It adds its own weave angle to
				// the previous bone's rotation.
				boneData.Bone.transform.position = previousBoneData.Bone.transform.position + -previousBoneData.Bone.transform.right * Reach * boneData.ToPreviousDistanceDecimal;
				boneData.Bone.transform.rotation = previousBoneData.Bone.transform.rotation * Quaternion.AngleAxis(zRotation, Vector3.forward);
				previousBoneData = boneData;
			}
			else
			{
				// The first bone keeps its position and only turns relative to the tentacle,
				// offset by -90 degrees.
				boneData.Bone.transform.rotation = this.transform.rotation * Quaternion.AngleAxis(zRotation - 90f, Vector3.forward);
			}

			float pulsateMotionTime = Calculations.GetMotionTime(this.GetPulsateOffset(boneData), EaseType.EaseInOutSine);
			// Scale is lerped between the pulsate limits, then multiplied by each bone's own
			// factor.
			float scale = Mathf.Lerp(PulsateScaleMin, PulsatescaleMax, pulsateMotionTime) * boneData.PulsateMultiplier;
			this.UpdateBoneScale(boneData.Bone, i, scale);
			i++;
		}
	}
	protected override float GetWeaveAngleOffset(CoiledTentacleBoneData boneData)
	{
		// Adding the shared timer offset, the manual time and a per-bone offset gives each bone
		// its own phase.
		return this.TimerOffset + this.ManualWeaveTime + boneData.WeaveTimeOffset;
	}
	protected override float GetPulsateOffset(CoiledTentacleBoneData boneData)
	{
		return this.TimerOffset + this.ManualPulsateTime + boneData.PulsateTimeOffset;
	}
	protected override void Fire(Vector3 fireBasePos, Vector3 fireBaseDir)
	{
		this.RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, fireBasePos, fireBaseDir, this.Parent.PersonalForward, this.Turret, AttackerType.Enemy, this.ProjectileSpeed, false, 1f);
	}
	public override void EnableAllColliders(bool com)
	{
		base.EnableAllColliders(com);
		foreach (DamageCollider dc in this.DamageColliderArray)
		{
			if (com)
			{
				// Colliders use the EnemyAttack layer while enabled and the Default layer
				// otherwise.
				dc.Collider.gameObject.layer = Constants.Layers.EnemyAttack;
			}
			else
			{
				dc.Collider.gameObject.layer = Constants.Layers.Default;
			}
		}
	}
}
