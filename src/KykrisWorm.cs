/*
 * A worm projectile that homes on the world point beneath a fixed screen point, bursts, and then
 * collapses its body into the burst. Go plays the launch sound and trail and starts a fixed-step
 * coroutine. Each step, the routine moves the lead, records its path newest first, rebuilds spline
 * nodes and places the segments along them. It bursts either when the lead comes within
 * CollisionRadius of the target, or, after 8 units of travel, when the lead comes back within 2.5
 * of its launch point. After bursting, the lead only drifts with the camera while every segment's
 * offset shrinks to zero. The loop ends when the tail reaches zero. ExplosionPool is read at the
 * burst, and a null result from it skips the effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KykrisWorm: FreeWorm
{
	[SerializeField] private ParticleSystem TrailPTFX = default;
	[SerializeField] private float CollisionRadius = 0.4f;
	[SerializeField] private MeshRenderer HeadRenderer = default;

	public PTFXPool ExplosionPool { get; set; }
	private Vector3 ForwardDir => RunnerStage.MainRouteData.ForwardDir;

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
		// The head stays hidden until Go shows it.
		HeadRenderer.enabled = false;
	}



	public void Go(Vector3 firePos, Vector3 fireDir, Vector3 screenTargetPoint)
	{
		// Launches made while the worm is active are ignored.
		if(!IsActive)
		{
			RunnerStage.SoundPlayer.PlaySound(LaunchSound, firePos);
			TrailPTFX.Play();
			StartCoroutine(RoutineUpdateFixed(firePos, fireDir, screenTargetPoint));
		}
	}


	//Fixed - add pos to record, and move whole worm
    IEnumerator RoutineUpdateFixed(Vector3 firePos, Vector3 fireDir, Vector3 screenTargetPoint)
    {
        IsActive = true;
        MeshRenderer.enabled = true;
		HeadRenderer.enabled = true;


        float speed = SpeedStart;
		float turnSpeed = TurnSpeedStart;
		float timer = 0;
		float minNodeDistance = 0.1f;
		float pulsateTimer = 0;
		float travelDistance = 0;
		bool hasTravelledMininmumDistance = false;

		// The route's forward direction is used as the up vector, so the worm rolls consistently
		// relative to the route.
		Quaternion rot = Quaternion.LookRotation(fireDir, ForwardDir);
		Vector3 dir = fireDir;

		Vector3 leadPos = firePos;
		List<SplineNode> nodeList = new List<SplineNode>();
		List<FreeWormSplinePoint> posRecordList = new List<FreeWormSplinePoint>();		
		posRecordList.Add(new FreeWormSplinePoint(leadPos, rot));

		bool hasExploded = false;
		

		foreach(var seg in SegmentArray)
		{
			seg.Transform.position = leadPos;
			seg.Transform.rotation = rot;
			// Segments are reset on every launch, so their distance offsets, which were shrunk to
			// zero by the previous collapse, start again from their reset values.
			seg.Reset();
			seg.RB.interpolation = RigidbodyInterpolation.Interpolate;
		}


		while(IsActive)
        {
			if(Stage.CanUpdate)
			{
				Vector3 targetWorldPoint = Vector3.zero;

				if(!hasExploded)	//Keep track of player
				{
					// The same screen point is converted to a world point every step, so the
					// target moves with the camera.
					targetWorldPoint = RunnerStage.GetPosition3D(screenTargetPoint);
					dir = Calculations.GetDirBetween2Vectors(leadPos, targetWorldPoint);	//Get direction between the lead point and the player
					rot = Quaternion.RotateTowards(rot, Quaternion.LookRotation(dir, ForwardDir), turnSpeed * Time.deltaTime);


					var vel = rot * Vector3.forward * speed;
					vel += RunnerStage.CameraVelocity;
					leadPos += vel * Time.deltaTime;


					if(!hasTravelledMininmumDistance)
					{
						// Only the worm's own speed counts toward the 8-unit minimum, not the
						// camera drift. Once the minimum is passed, the flag stays set.
						travelDistance += speed * Time.deltaTime;

						if(travelDistance > 8)
						hasTravelledMininmumDistance = true;
					}
				}
				else	//Just move forward when finished turning
				{
					// After the burst the lead no longer steers and only moves with the camera.
					leadPos += RunnerStage.CameraVelocity * Time.deltaTime;
				}



				//Update the position record
				if(Vector3.Distance(leadPos, posRecordList[0].Position) > minNodeDistance)
				{
					posRecordList.Insert(0, new FreeWormSplinePoint(leadPos, rot));
				}



				//Update the node list
				nodeList.Clear();
				float nodeDist = 0;
				float dist = 0;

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
				pulsateTimer += Time.deltaTime * 12;

				if(pulsateTimer >= 2)	//Reset the timer when it reaches 2
				pulsateTimer -= 2;


				int count = 0;
				foreach(var seg in SegmentArray)
				{
					//Position objects and update scales
					seg.SplineMover.SetNodes(nodeList);
					seg.SplineMover.UpdateMovement(seg.DistanceOffsetCurrent, true);
					seg.RB.MovePosition(seg.SplineMover.MoverData.Position);
					seg.RB.MoveRotation(seg.SplineMover.MoverData.Rotation);

					if(count > 0)
						seg.UpdatePulsate(Calculations.GetMotionTimeZeroToOne(pulsateTimer + seg.PulsateOffset, EaseType.EaseInOutSine));

					count ++;
				}




				//Update speed and turn speed				
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime/SpeedUpDuration);
				speed = Mathf.Lerp(SpeedStart, SpeedEnd, timer);
				turnSpeed = Mathf.Lerp(TurnSpeedStart, TurnSpeedEnd, timer);


				//Check if the worm hits the player
				if(!hasExploded)
				{
					// The last node is the oldest record, which is the launch point. Together with
					// the 8-unit minimum, this makes a worm that loops back near where it started
					// burst as well.
					float leadToTailDist = Vector3.Distance(leadPos, nodeList[nodeList.Count-1].Position);
					// The target point is fresh here, because it was computed this same step while
					// the worm had not yet burst.
					float leadToTargetDist = Vector3.Distance(leadPos, targetWorldPoint);

					if((leadToTailDist < 2.5f & hasTravelledMininmumDistance) || leadToTargetDist < CollisionRadius)
					{
						HeadRenderer.enabled = false;
						TrailPTFX.Stop();

						// The pool can return null, in which case the burst effect is skipped.
						var ptfx = ExplosionPool.PullPTFX();

						if(ptfx != null)
						ptfx.Go(leadPos, rot);

						hasExploded = true;
					}
				}
				else	//Worm explodes, head is removed
				{
					int count2 = 0;

					foreach(var seg in SegmentArray)
					{
						// Each offset moves toward 0 at speed units per second. Offset 0 samples
						// the lead's position, so the body slides forward into the burst point.
						seg.DistanceOffsetCurrent = Mathf.MoveTowards(seg.DistanceOffsetCurrent, 0, Time.deltaTime * speed);

						// Only the last segment's offset ends the loop.
						if(count2 == SegmentArray.Length-1 && Mathf.Approximately(seg.DistanceOffsetCurrent, 0))	//End when tail is reached
						IsActive = false;
						
						count2 ++;
					}
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
        }


		foreach(var seg in SegmentArray)
		seg.RB.interpolation = RigidbodyInterpolation.None;

        MeshRenderer.enabled = false;
    }
}
