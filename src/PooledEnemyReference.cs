/*
 * Tags a GameObject with a PooledEnemyType held in a public field.
 */
using UnityEngine;

public class PooledEnemyReference : MonoBehaviour
{
#region Variables

	public PooledEnemyType EnemyType;

#endregion
}
