/*
 * Serializable pair of a pooled enemy type and an instant-spawn flag.
 */
using System;

[Serializable]
public struct AreaPooledEnemyData
{
	public PooledEnemyType PooledEnemyType;

	public bool SpawnInstantly;
}
