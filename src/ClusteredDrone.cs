/*
 * Drives a drone that holds a fixed position and bobs through a circular motion.
 * ClusteredDroneSetup places it with interpolation off, sets its axes and starts the motion at a
 * given phase. Each UpdateFixed moves the rigidbody to Position3D plus the circular offset. On
 * death it plays sound and effects, stops the motion and hides.
 */
using UnityEngine;

public class ClusteredDrone : Character
{
	public override Vector3 PersonalRight {get;set;}
	private Vector3 FlightPos {get;set;}
	[SerializeField] private CircularMotionModule CircularMotionModule;

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
	}

	public void ClusteredDroneSetup(Vector3 pos, Quaternion rot, Vector3 up, Vector3 right, Vector3 forward, float circularAngle)
	{
		RB.interpolation = RigidbodyInterpolation.None;
		FlightPos = pos;
		Position3D = pos;
		// Transform is written directly while interpolation is off, so no interpolated jump from
		// the pooled location appears.
		transform.rotation = rot;
		transform.position = Position3D;
		PersonalUp = up;
		PersonalRight = right;
		PersonalForward = forward;
		RB.interpolation = RigidbodyInterpolation.Interpolate;
		// The phase angle lets each drone start at a different point of its circle.
		CircularMotionModule.SetAngle(circularAngle);
		CircularMotionModule.EnableCircularMotion(1f, 0.5f);
	}

	public override void RestoreFromPool()
	{
		base.RestoreFromPool();
		IsVisible = true;
	}

	public override void UpdateFixed()
	{
		base.UpdateFixed();

		RB.MovePosition(Position3D + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight));
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		SoundPlayer.PlaySound(ExplodeSound, CentralPoint);
		CircularMotionModule.EnableCircularMotion(0f, 0f);
		RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, transform.position, Quaternion.identity);
		ExplodingPTFXManager.Explode(IsPooled);
		MeshFX.StopDamageFlash();
		IsVisible = false;
	}

}
