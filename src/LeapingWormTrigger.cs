using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Route event that spawns a leaping worm from the first Leap entry in its list.
/// </summary>
public class LeapingWormTrigger : RouteSplineEventBase
{
#region Variables

	public const float UndergroundStartDistance = 2f;
	public const float UndergroundEndDistance = 10f;
	public GameObject WormObj;
	public List<LeapingWormEvent> EventList;
	public LeapingWormSurfaceType SurfaceType;

#endregion

#region Initiate

	public override void Trigger(RunnerStage runnerStage)
	{
		LeapingWormEvent firstEvent = this.EventList[0];
		// Walks the list until a Leap entry is found; an empty list throws at the first
		// index.
		for (int i = 0; firstEvent.Instruction != LeapingWormEventInstruction.Leap && i < this.EventList.Count; firstEvent = this.EventList[i], i++)
		{
		}

		if (firstEvent.Instruction == LeapingWormEventInstruction.Leap)
		{
			if (firstEvent.SplinePath != null)
			{
				LeapingWorm leapingWorm = runnerStage.SpawnEnemy(this.WormObj, null, true).GetComponent<LeapingWorm>();

				// The leap speeds are 11, 22 and 33; any other value leaves the worm's default
				// speed.
				switch (firstEvent.LeapSpeed)
				{
					case LeapingWormLeapSpeed.Normal:
						leapingWorm.SetSpeed(11f);
						break;
					case LeapingWormLeapSpeed.Fast:
						leapingWorm.SetSpeed(22f);
						break;
					case LeapingWormLeapSpeed.SuperFast:
						leapingWorm.SetSpeed(33f);
						break;
				}

				leapingWorm.SetupSegments(firstEvent.SplinePath, 0f);
				leapingWorm.SetupLeaping(this.EventList, this.SurfaceType);
				return;
			}	
			// No worm is spawned without a path.
			print("leaping worm event has no spline path");
			return;
		}	
		print("no leap events for the worm");

	}

#endregion
}
