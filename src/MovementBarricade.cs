/*
 * Holds boundary values for a barricade Width by Height, centred on its transform, recomputed by
 * UpdateValues. For each enabled axis it stores local offset vectors at plus and minus half the
 * size, and scalar limits from projecting the world position onto the transform's right or up
 * axis. A disabled axis zeroes all its values. RotationRight is the transform's rotation turned 90
 * degrees about up.
 */
using UnityEngine;

public class MovementBarricade : MonoBehaviour
{
#region Variables

	[SerializeField]
	private RouteConnected RouteConnected;

	[SerializeField]
	public bool UsesAxisX = true;

	[SerializeField]
	private float Width = 5f;

	public float WidthHalf;

	[SerializeField]
	public bool UsesAxisY;

	[SerializeField]
	private float Height = 5f;

	public float HeightHalf;

	public Vector3 BoundaryXLowerV3;

	public Vector3 BoundaryXUpperV3;

	public float BoundaryXLower;

	public float BoundaryXUpper;
	
	public bool ReverseDir;

	public Vector3 BoundaryYLowerV3;

	public Vector3 BoundaryYUpperV3;

	public float BoundaryYLower;

	public float BoundaryYUpper;

	public Quaternion RotationRight;

#endregion

#region Update

	public void UpdateValues(bool updateGizmos)
	{
		if (this.UsesAxisX)
		{
			float width = this.Width * 0.5f;
			Vector3 dir = Vector3.right;
			this.BoundaryXLowerV3 = dir * -width;
			this.BoundaryXUpperV3 = dir * width;
			// For example, at position (3,0,0) with right along world X and Width 5, dot is 3,
			// upper is 5.5 and lower is 0.5. With ReverseDir they become -5.5 and -0.5, so Upper
			// is then the smaller value.
			float dot = Vector3.Dot(this.transform.right, this.transform.position);
			int reverseDir = 1;
			if (this.ReverseDir)
			{
				reverseDir = -1;
			}
			this.BoundaryXUpper = (dot + width) * reverseDir;
			this.BoundaryXLower = (dot - width) * reverseDir;
			this.WidthHalf = this.Width * 0.5f;
		}
		else
		{
			this.BoundaryXLowerV3 = Vector3.zero;
			this.BoundaryXUpperV3 = Vector3.zero;
			this.BoundaryXUpper = 0f;
			this.BoundaryXLower = 0f;
			this.WidthHalf = 0f;
		}

		if (this.UsesAxisY)
		{
			float height = this.Height * 0.5f;
			Vector3 dir2 = Vector3.up;
			this.BoundaryYLowerV3 = dir2 * -height;
			this.BoundaryYUpperV3 = dir2 * height;
			// The Y limits have no reverse option and always keep Upper above Lower.
			float dot2 = Vector3.Dot(this.transform.up, this.transform.position);
			this.BoundaryYUpper = dot2 + height;
			this.BoundaryYLower = dot2 - height;
			this.HeightHalf = this.Height * 0.5f;
		}
		else
		{
			this.BoundaryYLowerV3 = Vector3.zero;
			this.BoundaryYUpperV3 = Vector3.zero;
			this.BoundaryYUpper = 0f;
			this.BoundaryYLower = 0f;
			this.HeightHalf = 0f;
		}

		this.RotationRight = this.transform.rotation * Quaternion.AngleAxis(90f, Vector3.up);
		
	}
#endregion
}
