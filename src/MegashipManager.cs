/*
 * Entry points that spawn the Megaship beside the route and forward calls to it.
 */
using UnityEngine;

public class MegashipManager : MonoBehaviour
{
	[SerializeField]
	private RunnerStage RunnerStage;

	[SerializeField]
	private GameObject MegashipObj;

	private Megaship Megaship { get; set; }

	public void ET_SpawnMegaship()
	{
		// The ship is placed 35 up, 55 to the left (negative right), and 25 ahead of the route
		// position.
		Vector3 position = RunnerStage.RoutePosition + Vector3.up * 35f + RunnerStage.MainRouteData.RightDir * -55f + RunnerStage.MainRouteData.ForwardDir * 25f;
		Megaship = Object.Instantiate(MegashipObj, position, RunnerStage.MainRouteData.RotationRight).GetComponent<Megaship>();
		Megaship.EnemyControl.InitiateEnemyControl(RunnerStage, null);
		Megaship.EnemyControl.Activate(true, SpawnType.Instant);
		Megaship.StartWallOverheadChase();
	}

	public void ET_SpawnMissiles()
	{
	}

	public void ET_ScreenChangedAngle()
	{
		Megaship.ScreenChangedAngle();
	}

	public void ET_MegashipRise()
	{
		// Rise and removal do nothing if no ship has spawned.
		if (Megaship != null)
		{
			Megaship.Rise();
		}
	}

	public void ET_RemoveMegaship()
	{
		if (Megaship != null)
		{
			Megaship.RemoveInstantly();
		}
	}
}
