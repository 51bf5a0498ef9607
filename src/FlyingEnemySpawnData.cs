/*
 * Carries the placement, formation, speed, activity list, facing and firing flag for one flying
 * enemy spawn.
 */
using System.Collections.Generic;
using UnityEngine;

public struct FlyingEnemySpawnData
{
	public Vector2 SpawnPos;

	public Vector2 FormationOffset;

	public float IntroOffset;

	public Vector2 OverallOffset;

	public FlyingEnemySpeedType SpeedType;

	public List<FlyingEnemyActivityData> ActivityList;

	public float CircularMotionAngleOffset;

	public int CircularMotionDir;

	public int DepthZ;

	public int FacingDir;

	public bool CanFire;

	public FlyingEnemySpawnData(Vector2 spawnPos, Vector2 formationOffset, float introOffset, Vector2 overallOffset, int facingDir, FlyingEnemySpeedType speedType, List<FlyingEnemyActivityData> activityList, int depthZ, float circularMotionAngleOffset, int circularMotionDir, bool canFire)
	{
		// The overall offset is applied to SpawnPos here and also kept separately. Example:
		// spawnPos (10,0) with overallOffset (2,1) stores SpawnPos (12,1).
		SpawnPos = spawnPos + overallOffset;
		FormationOffset = formationOffset;
		IntroOffset = introOffset;
		OverallOffset = overallOffset;
		DepthZ = depthZ;
		FacingDir = facingDir;
		SpeedType = speedType;
		ActivityList = activityList;
		CanFire = canFire;
		CircularMotionAngleOffset = circularMotionAngleOffset;
		CircularMotionDir = circularMotionDir;
	}
}
