/*
 * Drives a chain of worm segments that chase the player and later burst apart one by one. Go
 * starts two coroutines: one grows every segment from zero scale, and the other runs on each fixed
 * step. The fixed-step routine steers a lead point toward the player until a give-up time has
 * passed, then turns it toward a final direction. It records the lead's path as points, newest
 * first, and places each segment along that path at the segment's own distance offset. When the
 * lead gets more than 30 units from its start, the routine hides the mesh and removes the parent
 * character. Explode spawns a power-up at the head and starts a timed chain that shrinks each
 * segment and then destroys the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


public class HernWormSegments: FreeWorm
{
	/// <summary>
	/// The growth coroutine stops early if this parent dies, and the movement routine removes the
	/// parent instantly once it ends.
	/// </summary>
	[SerializeField] private HernWorm Parent = default;
	[SerializeField] private PooledPTFX SegmentExplodePTFX = default;
	protected override float PulsateSegementInterval => 0.3f;


    public void Go(Vector3 firePos, Vector3 fireDir, Vector3 finalDir, Vector3 forwardDir, bool grow, float giveUpDuration)
    {	
		// Calls made while the worm is already moving are ignored. RoutineUpdateFixed sets
		// IsActive before its first yield, so the flag is already true when Go returns.
		if(!IsActive)
		{
			RunnerStage.SoundPlayer.PlaySound(LaunchSound, firePos);

			foreach(var seg in SegmentArray)
			seg.Reset();

			if(grow)
			StartCoroutine(RoutineGrow());

			StartCoroutine(RoutineUpdateFixed(firePos, fireDir, finalDir, forwardDir, giveUpDuration));
		}
    }


	IEnumerator RoutineGrow()
	{
		// The timer advances by deltaTime / 0.5, so growth takes half a second of updating time.
		// At 60 fps each frame adds about 0.033.
		float growDuration = 0.5f;

		float timer = 0;

		foreach(var seg in SegmentArray)
		{
			// All segments start at zero scale so the worm visibly grows out of the fire point.
			seg.ScaleXY = 0;
			seg.ScaleZ = 0;
			seg.UpdateScale();
		}

		// If the parent dies mid-growth the loop stops, and scales stay at whatever eased value
		// they had reached.
		while(Parent.IsAlive && timer < 1)
		{
			if(Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime/growDuration);
				float easeVal = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);

				foreach(var seg in SegmentArray)
				{
					seg.ScaleXY = easeVal;
					seg.ScaleZ = easeVal;
				}
			}

			yield return null;
		}
	}


    //Fixed - add pos to record, and move whole worm
    IEnumerator RoutineUpdateFixed(Vector3 firePos, Vector3 fireDir, Vector3 finalDir, Vector3 forwardDir, float giveUpDuration)
    {
        // IsActive is set before any yield so that Go's guard rejects a second launch straight
        // away.
        IsActive = true;
        MeshRenderer.enabled = true;

        Quaternion rot = Quaternion.LookRotation(fireDir);
        float speed = SpeedStart;
		float turnSpeed = TurnSpeedStart;
		float timer = 0;
		// A new path record is added only once the lead has moved more than 0.1 from the newest
		// record, so a lead that barely moves does not flood the list.
		float minNodeDistance = 0.1f;

		Vector3 dir = fireDir;
		// Once the lead is more than 30 units from its start point, the loop ends and the worm is
		// removed.
		float maxDisanceFromStartPoint = 30;
		float pulsateTimer = 0;

		Vector3 leadPos = firePos;
		List<SplineNode> nodeList = new List<SplineNode>();
		List<FreeWormSplinePoint> posRecordList = new List<FreeWormSplinePoint>();
		// The record list is kept newest first, so index 0 is always the lead's latest recorded
		// point.
		posRecordList.Add(new FreeWormSplinePoint(leadPos, rot));

		foreach(var seg in SegmentArray)
		{
			// All segments start stacked on the fire point, and they spread out as the recorded
			// path lengthens.
			seg.Transform.position = leadPos;
			seg.Transform.rotation = rot;
			seg.RB.interpolation = RigidbodyInterpolation.Interpolate;
		}

		Vector3 startPoint = leadPos;
		bool isFollowingTarget = true;
		float giveUpTimer = 0;
		Quaternion finalDirRot = Quaternion.LookRotation(finalDir, forwardDir);

		while(IsActive)
        {
			if(Stage.CanUpdate)
			{
				if(isFollowingTarget)
				{
					// While chasing, the aim is recalculated toward the player every step. The
					// turn is capped at turnSpeed degrees per second, so the worm curves instead
					// of snapping.
					dir = Calculations.GetDirBetween2Vectors(leadPos, RunnerStage.Player.CentralPoint);	//Get direction between the lead point and the player
					rot = Quaternion.RotateTowards(rot, Quaternion.LookRotation(dir, forwardDir), turnSpeed * Time.deltaTime);

					giveUpTimer += Time.deltaTime;

					// After giveUpDuration seconds of updating, chasing stops for good. From then
					// on the worm only turns toward finalDirRot.
					if(giveUpTimer >= giveUpDuration)
					isFollowingTarget = false;	//Give up
				}
				else
				{
					rot = Quaternion.RotateTowards(rot, finalDirRot, turnSpeed * Time.deltaTime);		//Turn towards final dir
				}

				//Travel forward
				var vel = rot * Vector3.forward * speed;
				// The camera velocity is added so that the worm moves relative to the scrolling
				// stage and not to world space.
				vel += RunnerStage.CameraVelocity;
				leadPos += vel * Time.deltaTime;

				//Go Inactive if travelled too far
				if(Vector3.Distance(leadPos, startPoint) > maxDisanceFromStartPoint)
				IsActive = false;


				//Update the postion record
				if(Vector3.Distance(leadPos, posRecordList[0].Position) > minNodeDistance)	//A record is added when the position is greater than the specified distance
				posRecordList.Insert(0, new FreeWormSplinePoint(leadPos, rot));		//Create new record


				//Update the node list
				nodeList.Clear();
				float nodeDist = 0;
				float dist = 0;

				// Nodes are built from the head to the tail, and dist accumulates the path length.
				// For example, records spaced 0.2 and then 0.3 apart give nodes with cumulative
				// distances 0, 0.2 and 0.5.
				for(int i = 0; i < posRecordList.Count; i ++)
				{
					if(i > 0)
					{
						nodeDist = Vector3.Distance(posRecordList[i].Position, posRecordList[i-1].Position);
						dist += nodeDist;
					}

					nodeList.Add(new SplineNode(i, posRecordList[i].Position, posRecordList[i].Rotation, 0, nodeDist, dist, 1, 1));
				}

				



				//Update the worm's segments with movers
				pulsateTimer += Time.deltaTime * 5;

				// The timer advances 5 per second and wraps within [0, 2), so one pulse cycle
				// lasts 0.4 s.
				if(pulsateTimer >= 2)	//Reset the timer when it reaches 2
				pulsateTimer -= 2;


				int count = 0;
				
				foreach(var seg in SegmentArray)
				{
					//Position objects and update scales
					seg.SplineMover.SetNodes(nodeList);
					// Each segment samples the rebuilt spline at its own DistanceOffsetCurrent
					// from the head, which keeps the segments spaced along the recorded trail.
					seg.SplineMover.UpdateMovement(seg.DistanceOffsetCurrent, true);
					seg.RB.MovePosition(seg.SplineMover.MoverData.Position);
					seg.RB.MoveRotation(seg.SplineMover.MoverData.Rotation);


					// Every segment except the head pulsates. Each uses its own PulsateOffset, so
					// the pulse travels along the body.
					if(count > 0)
					seg.UpdatePulsate(Calculations.GetMotionTimeZeroToOne(pulsateTimer + seg.PulsateOffset, EaseType.EaseInOutSine));
					else	//The first segment does not need pulsating
					seg.UpdateScale();
					

					count ++;
				}


				//Update speed and turn speed				
				if(timer < 1 & isFollowingTarget)
				{
					// Speed and turn speed ramp linearly over SpeedUpDuration, but only while the
					// worm is chasing. After it gives up, both keep the value they had reached.
					timer = Mathf.MoveTowards(timer, 1, Time.deltaTime/SpeedUpDuration);
					speed = Mathf.Lerp(SpeedStart, SpeedEnd, timer);
					turnSpeed = Mathf.Lerp(TurnSpeedStart, TurnSpeedEnd, timer);
				}
			}
			

			yield return RunnerStage.YieldFixedUpdate;
        }

		// Interpolation was switched on only for the flight, and is switched off again here.
		foreach(var seg in SegmentArray)
		seg.RB.interpolation = RigidbodyInterpolation.None;

        MeshRenderer.enabled = false;
		Parent.RemoveInstantly();
    }






	public void Explode(DamageData damageData)
	{
		// The drop point is the head's position flattened onto the main route.
		var position = RunnerStage.GetFlattenedZPosition(SegmentArray[0].Transform.position, RunnerStage.MainRouteForward);

		RunnerStage.SpawnPooledItem(PooledItemType.PowerUp, null, position, RunnerStage.MainRouteData.Rotation, Vector3.zero, FindScreenType.On, false, ItemMovementType.Static, 0);

		StartCoroutine(RoutineChainDestroy(damageData));
	}


	IEnumerator RoutineChainDestroy(DamageData damageData)
	{
		YieldInstruction waitTime = new WaitForSeconds(0.09f);

		// The head shrinks at once, before the chain starts on the remaining segments.
		SegmentArray[0].ScaleXY = 0;
		SegmentArray[0].UpdatePulsate(0);

		


		// Every segment's layer is changed together, before the first wait.
		foreach(var segment in SegmentArray)
		segment.Transform.gameObject.layer = Constants.Layers.Default;


		yield return waitTime;


		// The chain starts at index 1 because the head was already handled. Each remaining segment
		// bursts 0.09 s after the previous one, so with 10 segments the last one bursts about 0.9
		// s after the head.
		for(int i = 1; i < SegmentArray.Length; i ++)
		{
			// A single particle effect is moved and replayed for every segment.
			SegmentExplodePTFX.transform.position = SegmentArray[i].Transform.position;
			SegmentExplodePTFX.Go(RunnerStage, true);

			SegmentArray[i].ScaleXY = 0;
			
			yield return waitTime;
		}


		// The object is destroyed 2 s after the last segment bursts.
		yield return new WaitForSeconds(2.0f);

		Destroy(gameObject);
	}
}
