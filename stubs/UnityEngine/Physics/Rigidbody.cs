// Stand-in for the Unity engine: UnityEngine.Rigidbody and joints, which keep their values and move only when told to (nothing is simulated).
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		private Vector3 m_Velocity;

		private Vector3 m_AngularVelocity;

		private bool m_Sleeping;

		public float drag { get; set; }

		public float angularDrag { get; set; } = 0.05f;

		public bool useGravity { get; set; } = true;

		public bool isKinematic { get; set; }

		public RigidbodyInterpolation interpolation { get; set; }

		public CollisionDetectionMode collisionDetectionMode { get; set; }

		public RigidbodyConstraints constraints { get; set; }

		/// <summary>Same as constraining all three rotation axes.</summary>
		public bool freezeRotation
		{
			get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
			set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
		}

		public float sleepThreshold { get; set; } = 0.005f;

		/// <summary>Kept as set: the body is not moved by it.</summary>
		public Vector3 velocity
		{
			get { return m_Velocity; }
			set
			{
				m_Velocity = value;
				m_Sleeping = false;
			}
		}

		/// <summary>Kept as set: the body is not turned by it.</summary>
		public Vector3 angularVelocity
		{
			get { return m_AngularVelocity; }
			set
			{
				m_AngularVelocity = value;
				m_Sleeping = false;
			}
		}

		/// <summary>The transform's position.</summary>
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		/// <summary>The transform's rotation.</summary>
		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}

		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		/// <summary>Forces act in the physics step, which is not simulated.</summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
		}

		/// <summary>Torques act in the physics step, which is not simulated.</summary>
		public void AddTorque(Vector3 torque, ForceMode mode)
		{
		}

		public void Sleep()
		{
			m_Sleeping = true;
		}

		public bool IsSleeping()
		{
			return m_Sleeping;
		}
	}

	public enum RigidbodyInterpolation
	{
		None,
		Interpolate
	}

	public enum CollisionDetectionMode
	{
		Discrete,
		Continuous,
		ContinuousSpeculative
	}

	[System.Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionZ = 8,
		FreezePosition = 14,
		FreezeRotation = 112
	}

	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
	}

	public class HingeJoint : Joint
	{
	}
}
