using UnityEngine;

public class KillTime : MonoBehaviour 
{
	//Destroy the effect after a set time
	public float KillDelayTime = 1f;
	
	void Awake () 
	{
		// The countdown starts in Awake, so KillDelayTime must already be set on the prefab.
		Destroy (this.gameObject, KillDelayTime);
	}
}
