/*
 * Adds the set Euler amounts to the local rotation about every 0.0167 seconds while the object is
 * enabled.
 */
using UnityEngine;

public class rotation : MonoBehaviour
{
    public float xRotation;
    public float yRotation;
    public float zRotation;

	void OnEnable() {
		InvokeRepeating ("rotate", 0, 0.0167f);
	}

	void OnDisable() {
		CancelInvoke ();
	}

	public void clickOn() {
		// Prevents a second repeat from starting.
		if (!IsInvoking ("rotate"))
			InvokeRepeating ("rotate", 0, 0.0167f);
	}

	public void clickOff() {
		CancelInvoke ();
	}

	void rotate() {
		transform.localEulerAngles += new Vector3 (xRotation, yRotation, zRotation);
	}
}
