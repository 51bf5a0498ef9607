/*
 * A drone that sweeps once along part of an oval around a centre point and then removes itself,
 * spinning and looping an engine sound as it flies. SetupTherionDrone, called after Initiate,
 * picks the side and start angle and places the body at its first point. Each fixed update
 * advances the angle by 22 degrees per second in MoveDir's direction, adds a circular wobble and
 * moves the rigidbody. After 250 degrees of travel the drone is removed. On death it explodes,
 * shakes the camera and drops a heart pickup.
 */
using UnityEngine;

public class DroneTherion : Character {
	[SerializeField]
	private GameObject HeartObj;
	[SerializeField]
	private SoundData DroneSound;
	[SerializeField]
	private CircularMotionModule CircularMotionModule;
	private const float CircleRadius = 4.5f;
	private const float MoveSpeed = 22f;
	private const float SpinSpeed = 160f;
	private const float StartAngleOffset = 125f;
	public override Vector3 PersonalRight { get; set; }
	private Vector2 MovementElipse { get; set; }
	private int MoveDir { get; set; }
	private Vector3 PositionCentre { get; set; }
	private Vector3 FlightPos { get; set; }
	private float AngleCurrent { get; set; }
	private float AngleDistance { get; set; }
	private float SpinAngle { get; set; }
	private float AngleDistanceTravelTotal { get; set; }
	private SoundLooper DroneLoopSound { get; set; }
	private bool HasStartedFadingOutSound { get; set; }
	public override void Initiate(RunnerStage runnerStage) {
		base.Initiate(runnerStage);
		MovementElipse = new Vector2(1f, 0.55f);
	}
	public void SetupTherionDrone(Vector3 spawnPosCentre, TherionShooterDroneType droneType, int sideDir, Vector3 forward, Vector3 right) {
		// Interpolation is off while the body is placed at its start, and turned back on once it
		// is there.
		RB.interpolation = RigidbodyInterpolation.None;
		DroneLoopSound = RunnerStage.CreateSoundLooper(DroneSound, base.transform.transform, false, true, false);
		DroneLoopSound.FadeIn(2f);
		MoveDir = sideDir;
		// With sideDir 1 the start is 90 - 125 = -35 degrees, and it moves up to 215. With -1 it
		// starts at 215 and moves down to -35, so the two sides mirror each other.
		AngleCurrent = 90f + (float)sideDir * -125f;
		AngleDistanceTravelTotal = 250f;
		PersonalForward = forward;
		PersonalRight = right;
		PositionCentre = spawnPosCentre;
		CircularMotionModule.EnableCircularMotion(1f, 1f);
		UpdateFlightPos();
		base.transform.position = FlightPos;
		Position3D = FlightPos;
		RB.interpolation = RigidbodyInterpolation.Interpolate;
	}
	public override void UpdateNonFixed() {
		UpdateDamageAccumulation();
		// Spins at 160 degrees per second, kept within 0 to 360.
		SpinAngle += Time.deltaTime * 160f;
		if (SpinAngle >= 360f) {
			SpinAngle -= 360f;
		}
		SwivelTrans.transform.localEulerAngles = new Vector3(0f, SpinAngle, 0f);
	}
	public override void UpdateFixed() {
		// The position is taken from the angle before this step advances it.
		UpdateFlightPos();
		float num = Time.deltaTime * 22f;
		AngleCurrent += num * (float)MoveDir;
		AngleDistance += num;
		// The fade-out starts once 220 of the 250 degrees are covered.
		if (!HasStartedFadingOutSound && AngleDistance > AngleDistanceTravelTotal - 30f) {
			HasStartedFadingOutSound = true;
			DroneLoopSound.FadeOut(1.5f);
		}
		Position3D = FlightPos + CircularMotionModule.UpdateCircularMotion(Vector3.up, PersonalRight);
		RB.MovePosition(Position3D);
		if (AngleDistance >= AngleDistanceTravelTotal) {
			RemoveInstantly();
		}
	}
	private void UpdateFlightPos() {
		// A radius of 4.5 on an ellipse of (1, 0.55): horizontal along PersonalRight, vertical
		// along world up.
		Vector2 pointAroundOval = Calculations.GetPointAroundOval(4.5f, AngleCurrent, MovementElipse);
		FlightPos = PositionCentre + pointAroundOval.x * PersonalRight + pointAroundOval.y * Vector3.up;
	}
	protected override void RunDeathAction(DamageData damageData) {
		base.RunDeathAction(damageData);
		RunnerStage.ShakeCamera(0.1f, 0.2f);
		IsVisible = false;
		ExplodingPTFXManager.Explode(false, false);
		Explode();
		ItemPickup component = Object.Instantiate(HeartObj, Position3D, Quaternion.identity).GetComponent<ItemPickup>();
		component.Initiate(null, RunnerStage);
		component.Go(Position3D, Quaternion.identity, Vector2.zero, null, false, FindScreenType.Off, false, ItemMovementType.Static);
		DroneLoopSound.FadeOut(0.1f);
		// The object is destroyed 2 s after death.
		Object.Destroy(base.gameObject, 2f);
	}
}
