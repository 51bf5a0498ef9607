/*
 * Prepares every area of a stage. FindEverything works in this order: it recalculates enemy paths,
 * links each route spline to the one whose start meets its end, rebuilds each area's lists, and
 * only then fills the transition areas from their neighbours. Initiate gives each area the stage.
 * It also replaces event nodes already triggered in the saved game data with their
 * already-triggered alternatives.
 */
using System.Collections.Generic;
using UnityEngine;

public class AreaManager : MonoBehaviour
{
	public List<Area> AreaList;

	public void Initiate(RunnerStage runnerStage)
	{
		SetupEventNodes(runnerStage);
	}

	private void SetupEventNodes(RunnerStage runnerStage)
	{
		CurrentGameData currentGameData = runnerStage.CurrentGameData;

		foreach (Area area in AreaList)
		{
			area.RunnerStage = runnerStage;

			// Iterates a copy because the loop both removes from and appends to
			// area.EventNodeList.
			List<RouteSplineEventBase> nodeList = new List<RouteSplineEventBase>(area.EventNodeList);

			foreach (RouteSplineEventBase eventNode in nodeList)
			{
				bool isTriggered = false;

				// Only SoftSave and HardSave nodes are checked against saved data; other save
				// types never count as triggered.
				switch (eventNode.SaveType)
				{
					case EventNodeSaveType.SoftSave:

						if (currentGameData.ActivatedEventListSoft.Contains(eventNode.Id))
						{
							isTriggered = true;
						}

						break;

					case EventNodeSaveType.HardSave:

						if (currentGameData.ActivatedEventListHard.Contains(eventNode.Id))
						{
							isTriggered = true;
						}

						break;
				}

				if (isTriggered)
				{
					eventNode.IsActive = false;
					area.EventNodeList.Remove(eventNode);

					if (eventNode.AlreadyTriggeredEvent != null)
					{
						eventNode.AlreadyTriggeredEvent.IsActive = true;
						area.EventNodeList.Add(eventNode.AlreadyTriggeredEvent);
					}
				}

				// Removes any node whose parent has no RouteSpline, whether or not it was
				// triggered; every node must have a parent transform.
				if (eventNode.transform.parent.gameObject.GetComponent<RouteSpline>() == null)
				{
					if (area.EventNodeList.Contains(eventNode))
					{
						area.EventNodeList.Remove(eventNode);
					}
				}
			}
		}
	}

	public void FindEverything()
	{
		CalculateAllEnemySplinePaths();
		JoinRoutes();

		if (AreaList != null)
		{
			foreach (Area area in AreaList)
			{
				area.FindRoutes();
			}

			// A second pass is needed because transition areas copy lists that the first pass
			// builds for every area.
			foreach (Area area in AreaList)
			{
				if (area.IsTransitionArea)
				{
					area.PopulateTransitionLists();
				}
			}
		}
	}

	private void JoinRoutes()
	{
		RouteSpline[] rsList = FindObjectsOfType<RouteSpline>();

		foreach (RouteSpline rs in rsList)
		{
			// Clears all links first so links from an earlier run do not survive.
			rs.PreviousRoute = null;
			rs.NextRoute = null;
		}

		foreach (RouteSpline rsA in rsList)
		{
			foreach (RouteSpline rsB in rsList)
			{
				if (rsA != rsB)
				{
					if (rsB.IsActive)
					{
						Transform[] pointsA = rsA.GetPoints(false);
						Transform[] pointsB = rsB.GetPoints(false);

						Vector3 endA = pointsA[pointsA.Length - 1].transform.position;
						Vector3 startB = pointsB[0].transform.position;

						// Joins when the points are under 1 unit apart horizontally and
						// vertically; for example, end (0,5,0) and start (0.6,5.5,0.6) are 0.85
						// apart horizontally and 0.5 vertically, so the splines are joined.
						if (Vector3.Distance(new Vector3(endA.x, 0f, endA.z), new Vector3(startB.x, 0f, startB.z)) < 1f && Mathf.Abs(endA.y - startB.y) < 1f)
						{
							// Only an active B is ever linked, and B records A as its predecessor
							// only if A is also active; if several splines match, the last one
							// checked wins.
							if (rsA.IsActive)
							{
								rsB.PreviousRoute = rsA;
							}

							rsA.NextRoute = rsB;
						}
					}
				}
			}
		}
	}

	public void CalculateAllEnemySplinePaths()
	{
		EnemySplinePath[] espList = FindObjectsOfType<EnemySplinePath>();

		foreach (EnemySplinePath esp in espList)
		{
			esp.CalculatePath();
		}
	}

	public void ShowAllRoutes(bool com)
	{
		RouteSpline[] rsList = FindObjectsOfType<RouteSpline>();

		foreach (RouteSpline rs in rsList)
		{
			rs.IsVisible = com;
		}
	}

	public void ShowAllEnemyPaths(bool com)
	{
		EnemySplinePath[] espList = FindObjectsOfType<EnemySplinePath>();

		foreach (EnemySplinePath esp in espList)
		{
			esp.IsVisible = com;
		}
	}
}
