/*
 * Holds a PooledPTFXType value and has no behaviour of its own.
 */
using UnityEngine;

public class PooledPTFXReference : MonoBehaviour
{
	public PooledPTFXType PooledPTFX;
}
