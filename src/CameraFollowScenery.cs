/*
 * Each physics step moves a rigidbody to the camera's X and Z, holding it at height zero.
 */
using UnityEngine;

public class CameraFollowScenery : MonoBehaviour
{
	private void FixedUpdate()
	{
		Vector3 position = new Vector3(this.Cam.transform.position.x, 0f, this.Cam.transform.position.z);
		this.RB.MovePosition(position);
	}

	[SerializeField]
	private Rigidbody RB;

	[SerializeField]
	private Camera Cam;
}
