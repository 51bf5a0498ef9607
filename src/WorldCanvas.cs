using UnityEngine;

/// <summary>
/// World space canvas that UI elements such as targets are placed on. It faces along the route and
/// follows its connection: the player, the camera centre, or a world point set by WorldPointSetup.
/// The WithOffset connections move it by CameraOffset across that plane, so an element at the
/// canvas centre marks WorldPointWithOffset.
/// </summary>
public class WorldCanvas : MonoBehaviour
{
	private RunnerStage RunnerStage { get; set; }
	private WorldCanvasConnectionType ConnectionType { get; set; }

	/// <summary>
	/// Right and up, in world units, across the canvas plane.
	/// </summary>
	public Vector2 CameraOffset { get; set; }

	private Vector3 WorldPoint { get; set; }
	private Quaternion WorldRotation { get; set; }

	public Vector3 WorldPointWithOffset { get { return WorldPoint + WorldRotation * CameraOffset; } }

	public void Initiate(RunnerStage runnerStage, WorldCanvasConnectionType connectionType)
	{
		RunnerStage = runnerStage;
		ConnectionType = connectionType;
		WorldRotation = Quaternion.identity;
	}

	/// <summary>
	/// The fixed point and facing a WorldPointWithOffset canvas keeps.
	/// </summary>
	public void WorldPointSetup(Vector3 worldPoint, Quaternion rotation)
	{
		WorldPoint = worldPoint;
		WorldRotation = rotation;
		UpdatePosition();
	}

	/// <summary>
	/// Moves the canvas to the offset now rather than at the next late update.
	/// </summary>
	public void ForceUpdatePosition(Vector2 cameraOffset)
	{
		CameraOffset = cameraOffset;
		UpdatePosition();
	}

	/// <summary>
	/// Runs after the camera and the player have moved this frame, and also while the stage is
	/// paused, since targets stay steerable then.
	/// </summary>
	private void LateUpdate()
	{
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		switch (ConnectionType)
		{
			case WorldCanvasConnectionType.Player:
				WorldPoint = RunnerStage.Player.CentralPoint;
				WorldRotation = RunnerStage.MainRouteData.Rotation;
				transform.position = WorldPoint;
				break;
			case WorldCanvasConnectionType.CameraCentreWithOffset:
				// Matches RunnerStage.GetPosition3D, which turns the same offset back into the
				// world point.
				WorldPoint = RunnerStage.MainRouteData.Position;
				WorldRotation = RunnerStage.MainRouteData.Rotation;
				transform.position = WorldPointWithOffset;
				break;
			case WorldCanvasConnectionType.WorldPointWithOffset:
				transform.position = WorldPointWithOffset;
				break;
		}

		transform.rotation = WorldRotation;
	}
}
