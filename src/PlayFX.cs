/*
 * Spawns effectToPlay at the world position effectPos, unrotated, 0.2 seconds after this object is
 * clicked.
 */
using System.Collections;
using UnityEngine;

public class PlayFX : MonoBehaviour 
{
	public Transform effectToPlay;
	public Vector3 effectPos;

	void OnMouseDown()
	{
		StartCoroutine(PlayEffect());
	}
	
	IEnumerator PlayEffect () 
	{
		yield return new WaitForSeconds(0.2f);
		Instantiate (effectToPlay, effectPos, Quaternion.identity);
	}
}
