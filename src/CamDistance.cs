/*
 * Secondary camera body that copies the main camera's rotation exactly and its position scaled per
 * axis.
 */
using UnityEngine;

public class CamDistance : MonoBehaviour
{
	[SerializeField]
	private Rigidbody RB;
	[SerializeField]
	public Camera Cam;
	[SerializeField]
	private Vector3 CamFollowMultiplier = new Vector3(0, 1, 0);

	public void SetFromMainCameraPosition(Vector3 mainCamPos)
	{
		// With the default multiplier (0, 1, 0), a main position of (5, 3, 8) becomes (0, 3, 0),
		// keeping only height.
		Vector3 newPos = new Vector3(mainCamPos.x * CamFollowMultiplier.x, mainCamPos.y * CamFollowMultiplier.y, mainCamPos.z * CamFollowMultiplier.z);
		RB.MovePosition (newPos);
	}

	public void SetFromMainCameraRotation(Quaternion mainCamRot)
	{
		RB.MoveRotation (mainCamRot);
	}
}
