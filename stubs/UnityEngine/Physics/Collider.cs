// Stand-in for the Unity engine: UnityEngine.Collider and its kinds, which keep their shapes (nothing collides).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public bool isTrigger { get; set; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Collider2D : Behaviour
	{
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
	}

	public class PhysicsMaterial2D : Object
	{
	}

	/// <summary>What a collision message tells of a contact.</summary>
	public class Collision
	{
		public Collider collider { get; set; }

		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];

		public GameObject gameObject
		{
			// Unity gives the gameObject of the hit rigidbody when there is one; this stub always
			// takes the collider's, and gives null when there is no collider.
			get { return collider != null ? collider.gameObject : null; }
		}
	}

	public struct ContactPoint
	{
		public Collider otherCollider { get; set; }
	}
}
