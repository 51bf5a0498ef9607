/*
 * Base camera component that holds the rigidbody, camera, effects, shaker and distance-camera
 * references. It gives subclasses empty per-frame update hooks and a cutscene placement that adds
 * screen shake.
 */
using UnityEngine;

public class CamBase : MonoBehaviour {

	[SerializeField]
	public Rigidbody RB;
	[SerializeField]
	public Camera Cam;
	[SerializeField]
    public CamFX CamFX;
	[SerializeField]
	public Shaker Shaker;
	[SerializeField]
    protected CamDistance CamDistance;
	float _FoV;
	/// <summary>
	/// Setting this writes the same field of view to the main camera and to the distance camera, so
	/// the two always match.
	/// </summary>
	protected float FoV
	{
		get{ return _FoV; }
		set
		{
			_FoV = value;
			this.Cam.fieldOfView = value;
			this.CamDistance.Cam.fieldOfView = value;
		}
	}

    protected virtual void Initiate()
    {
        if(CamFX)
        {
            CamFX.Initiate();
        }
    }

	public virtual void UpdateCamNonFixed()
	{
	}

	public virtual void UpdateCamFixed()
	{
	}

    public void UpdateCutsceneCamera(Vector3 camPos, Quaternion camRot)
    {
        // Shake is applied in the camera's own right/up plane, so an offset of (1, 0) moves the
        // camera one unit along camRot's right axis.
        Vector3 shakeOffset = camRot * Vector3.right * Shaker.ShakeOffset.x + camRot * Vector3.up * Shaker.ShakeOffset.y;
        transform.position = camPos + shakeOffset;
        transform.rotation = camRot;
    }
}
