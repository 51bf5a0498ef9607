// Stand-in for the Unity engine: UnityEngine.ParticleSystem with its modules, which keep their values (nothing is simulated or drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		/// <summary>The values behind the module structs, so that a module's setter writes through to its system.</summary>
		[System.Serializable]
		internal class Settings
		{
			public int maxParticles = 1000;
			public MinMaxCurve startSize = new MinMaxCurve(1f);
			public MinMaxCurve startSpeed = new MinMaxCurve(5f);
			public MinMaxCurve startLifetime = new MinMaxCurve(5f);
			public MinMaxGradient startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
			public bool loop = true;
			public bool emissionEnabled = true;
			public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
			public MinMaxCurve rateOverDistance = new MinMaxCurve(0f);
			public List<Burst> bursts = new List<Burst>();
			public float shapeRadius = 1f;
			public Vector3 shapeScale = new Vector3(1f, 1f, 1f);
			public float shapeLength = 5f;
			public MinMaxCurve trailLifetime = new MinMaxCurve(1f);
			public MinMaxCurve velocityX = new MinMaxCurve(0f);
			public MinMaxCurve velocityY = new MinMaxCurve(0f);
			public MinMaxCurve velocityZ = new MinMaxCurve(0f);
			public List<Component> triggerColliders = new List<Component>();
		}

		private Settings m_Settings = new Settings();

		private Particle[] m_Particles = new Particle[0];

		public MainModule main
		{
			get { return new MainModule(m_Settings); }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(m_Settings); }
		}

		public ShapeModule shape
		{
			get { return new ShapeModule(m_Settings); }
		}

		public TrailModule trails
		{
			get { return new TrailModule(m_Settings); }
		}

		public TriggerModule trigger
		{
			get { return new TriggerModule(m_Settings); }
		}

		public VelocityOverLifetimeModule velocityOverLifetime
		{
			get { return new VelocityOverLifetimeModule(m_Settings); }
		}

		/// <summary>Starts emitting: nothing is simulated.</summary>
		public void Play()
		{
		}

		/// <summary>Stops emitting: nothing is simulated.</summary>
		public void Stop()
		{
		}

		/// <summary>Removes the particles kept by SetParticles.</summary>
		public void Clear()
		{
			m_Particles = new Particle[0];
		}

		/// <summary>Copies the particles last given to SetParticles into the array and answers how many.</summary>
		public int GetParticles(Particle[] particles)
		{
			int count = Mathf.Min(particles.Length, m_Particles.Length);
			System.Array.Copy(m_Particles, particles, count);
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles = new Particle[size];
			System.Array.Copy(particles, m_Particles, size);
		}

		/// <summary>No particle is simulated, so none has collided: the list is emptied.</summary>
		public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
		{
			collisionEvents.Clear();
			return 0;
		}

		/// <summary>No particle is simulated, so none is in a trigger: the list is emptied.</summary>
		public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
		{
			particles.Clear();
			return 0;
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
		}

		/// <summary>A value given as a constant, a range or a curve; a curve's value is its multiplier times the curve.</summary>
		[System.Serializable]
		public struct MinMaxCurve
		{
			public float constantMin;
			public float constantMax;
			public float curveMultiplier;
			public AnimationCurve curve;

			public MinMaxCurve(float constant)
			{
				constantMin = constant;
				constantMax = constant;
				curveMultiplier = 0f;
				curve = null;
			}

			public MinMaxCurve(float min, float max)
			{
				constantMin = min;
				constantMax = max;
				curveMultiplier = 0f;
				curve = null;
			}

			public MinMaxCurve(float multiplier, AnimationCurve curve)
			{
				constantMin = 0f;
				constantMax = 0f;
				curveMultiplier = multiplier;
				this.curve = curve;
			}

			public float constant
			{
				get { return constantMax; }
				set { constantMin = value; constantMax = value; }
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		/// <summary>A colour given as a constant.</summary>
		[System.Serializable]
		public struct MinMaxGradient
		{
			public Color color;

			public MinMaxGradient(Color color)
			{
				this.color = color;
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}
		}

		/// <summary>A number of particles given out at once.</summary>
		[System.Serializable]
		public struct Burst
		{
			public MinMaxCurve count { get; set; }

			/// <summary>The most particles the burst gives.</summary>
			public short maxCount
			{
				get { return (short)count.constantMax; }
				set { count = value; }
			}
		}

		public struct MainModule
		{
			private readonly Settings m_Settings;

			internal MainModule(Settings settings)
			{
				m_Settings = settings;
			}

			public int maxParticles
			{
				get { return m_Settings.maxParticles; }
				set { m_Settings.maxParticles = value; }
			}

			public MinMaxCurve startSize
			{
				get { return m_Settings.startSize; }
				set { m_Settings.startSize = value; }
			}

			public MinMaxCurve startSpeed
			{
				get { return m_Settings.startSpeed; }
				set { m_Settings.startSpeed = value; }
			}

			public MinMaxCurve startLifetime
			{
				get { return m_Settings.startLifetime; }
				set { m_Settings.startLifetime = value; }
			}

			public MinMaxGradient startColor
			{
				get { return m_Settings.startColor; }
				set { m_Settings.startColor = value; }
			}

			public bool loop
			{
				get { return m_Settings.loop; }
				set { m_Settings.loop = value; }
			}
		}

		public struct EmissionModule
		{
			private readonly Settings m_Settings;

			internal EmissionModule(Settings settings)
			{
				m_Settings = settings;
			}

			public bool enabled
			{
				get { return m_Settings.emissionEnabled; }
				set { m_Settings.emissionEnabled = value; }
			}

			public MinMaxCurve rateOverTime
			{
				get { return m_Settings.rateOverTime; }
				set { m_Settings.rateOverTime = value; }
			}

			/// <summary>The rate of a constant rateOverTime.</summary>
			public float rateOverTimeMultiplier
			{
				// A rate built from a curve keeps its scale in curveMultiplier and has a
				// constantMax of zero, so this stub reads zero for it and its setter writes the
				// constant, where Unity reads and writes the curve's multiplier.
				get { return m_Settings.rateOverTime.constant; }
				set { m_Settings.rateOverTime.constant = value; }
			}

			public MinMaxCurve rateOverDistance
			{
				get { return m_Settings.rateOverDistance; }
				set { m_Settings.rateOverDistance = value; }
			}

			public Burst GetBurst(int index)
			{
				return m_Settings.bursts[index];
			}

			/// <summary>Sets the burst at the index, adding empty ones up to it.</summary>
			public void SetBurst(int index, Burst burst)
			{
				while (m_Settings.bursts.Count <= index)
				{
					m_Settings.bursts.Add(new Burst());
				}
				m_Settings.bursts[index] = burst;
			}
		}

		public struct ShapeModule
		{
			private readonly Settings m_Settings;

			internal ShapeModule(Settings settings)
			{
				m_Settings = settings;
			}

			public float radius
			{
				get { return m_Settings.shapeRadius; }
				set { m_Settings.shapeRadius = value; }
			}

			public Vector3 scale
			{
				get { return m_Settings.shapeScale; }
				set { m_Settings.shapeScale = value; }
			}

			public float length
			{
				get { return m_Settings.shapeLength; }
				set { m_Settings.shapeLength = value; }
			}
		}

		public struct TrailModule
		{
			private readonly Settings m_Settings;

			internal TrailModule(Settings settings)
			{
				m_Settings = settings;
			}

			public MinMaxCurve lifetime
			{
				get { return m_Settings.trailLifetime; }
				set { m_Settings.trailLifetime = value; }
			}
		}

		public struct TriggerModule
		{
			private readonly Settings m_Settings;

			internal TriggerModule(Settings settings)
			{
				m_Settings = settings;
			}

			public int colliderCount
			{
				get { return m_Settings.triggerColliders.Count; }
			}

			public void AddCollider(Component collider)
			{
				m_Settings.triggerColliders.Add(collider);
			}

			public void RemoveCollider(int index)
			{
				m_Settings.triggerColliders.RemoveAt(index);
			}
		}

		public struct VelocityOverLifetimeModule
		{
			private readonly Settings m_Settings;

			internal VelocityOverLifetimeModule(Settings settings)
			{
				m_Settings = settings;
			}

			public MinMaxCurve x
			{
				get { return m_Settings.velocityX; }
				set { m_Settings.velocityX = value; }
			}

			public MinMaxCurve y
			{
				get { return m_Settings.velocityY; }
				set { m_Settings.velocityY = value; }
			}

			public MinMaxCurve z
			{
				get { return m_Settings.velocityZ; }
				set { m_Settings.velocityZ = value; }
			}
		}
	}

	public struct ParticleCollisionEvent
	{
		public Vector3 intersection { get; internal set; }
	}

	public enum ParticleSystemTriggerEventType
	{
		/// <summary>
		/// Unity also has Outside, Enter and Exit, which this stub does not have.
		/// </summary>
		Inside
	}

	public class ParticleSystemRenderer : Renderer
	{
		public Material trailMaterial { get; set; }

		public Vector3 flip { get; set; }
	}
}
