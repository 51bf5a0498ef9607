/*
 * Stores a PooledProjectileType value on a game object so other components can read it.
 */
using UnityEngine;

public class PooledProjectileReference : MonoBehaviour
{
    public PooledProjectileType ProjectileType;
}
