/*
 * Four particle effects that each frame read the live particles, move them and write them back.
 * Three pull particles toward a target transform: one by a share of the remaining gap, one by a
 * fixed distance, and one along an arc. The fourth draws each particle toward the next one in the
 * buffer.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class particleAttractorLinear : MonoBehaviour {

	public float speed = 5.0f;
	ParticleSystem ps;
	private ParticleSystem.Particle[] m_Particles;
	public Transform target;
	int numParticlesAlive;

	// Use this for initialization
	void Start () 
	{
		ps = GetComponent<ParticleSystem>();

		if (!GetComponent<Transform>())
		{
			GetComponent<Transform>();
		} 
	}

	// Update is called once per frame
	void Update () 
	{
		// The buffer is sized to the particle cap each frame. GetParticles fills it and returns
		// the live count, and SetParticles writes back only that many.
		m_Particles = new ParticleSystem.Particle[ps.main.maxParticles];
		numParticlesAlive = ps.GetParticles(m_Particles);
		float step = speed * Time.deltaTime;

		for (int i = 0; i < numParticlesAlive; i++)
		{
			// step is the share of the remaining gap covered this frame, about 0.083 at speed 5
			// and 60 frames per second. Because the lerp is unclamped, a step above 1 carries
			// particles past the target.
			m_Particles[i].position = Vector3.LerpUnclamped(m_Particles[i].position, target.position, step);
		}
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}

[RequireComponent(typeof(ParticleSystem))]
public class particleAttractorMove : MonoBehaviour {

	public float speed = 5.0f;
	ParticleSystem ps;
	private ParticleSystem.Particle[] m_Particles;
	public Transform target;
	int numParticlesAlive;

	// Use this for initialization
	void Start () 
	{
		ps = GetComponent<ParticleSystem>();

		if (!GetComponent<Transform>())
		{
			GetComponent<Transform>();
		} 
	}

	// Update is called once per frame
	void Update () 
	{
		m_Particles = new ParticleSystem.Particle[ps.main.maxParticles];
		numParticlesAlive = ps.GetParticles(m_Particles);
		float step = speed * Time.deltaTime;

		for (int i = 0; i < numParticlesAlive; i++)
		{
			// Moves each particle speed units per second in a straight line and stops it on the
			// target.
			m_Particles[i].position = Vector3.MoveTowards(m_Particles[i].position, target.position, step);
		}
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}

[RequireComponent(typeof(ParticleSystem))]
public class particleAttractorSelf : MonoBehaviour {

	public float speed = 5.0f;
	ParticleSystem ps;
	private ParticleSystem.Particle[] m_Particles;
	int numParticlesAlive;

	// Use this for initialization
	void Start () 
	{
		ps = GetComponent<ParticleSystem>();

		if (!GetComponent<Transform>())
		{
			GetComponent<Transform>();
		} 
	}

	// Update is called once per frame
	void Update () 
	{
		m_Particles = new ParticleSystem.Particle[ps.main.maxParticles];
		numParticlesAlive = ps.GetParticles(m_Particles);
		float step = speed * Time.deltaTime;

		for (int i = 0; i < numParticlesAlive; i++)
		{
			// The last particle uses itself as next, so it stays put while the others trail their
			// neighbours.
			int next = Mathf.Min(i + 1, numParticlesAlive - 1);
			m_Particles[i].position = Vector3.SlerpUnclamped(m_Particles[i].position, m_Particles[next].position, step);
		}
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}

[RequireComponent(typeof(ParticleSystem))]
public class particleAttractorSpherical : MonoBehaviour {

	public float speed = 5.0f;
	ParticleSystem ps;
	private ParticleSystem.Particle[] m_Particles;
	public Transform target;
	int numParticlesAlive;

	// Use this for initialization
	void Start () 
	{
		ps = GetComponent<ParticleSystem>();

		if (!GetComponent<Transform>())
		{
			GetComponent<Transform>();
		} 
	}

	// Update is called once per frame
	void Update () 
	{
		m_Particles = new ParticleSystem.Particle[ps.main.maxParticles];
		numParticlesAlive = ps.GetParticles(m_Particles);
		float step = speed * Time.deltaTime;

		for (int i = 0; i < numParticlesAlive; i++)
		{
			// Slerp treats both positions as vectors from the world origin, so particles curve
			// around that origin rather than moving in a straight line.
			m_Particles[i].position = Vector3.SlerpUnclamped(m_Particles[i].position, target.position, step);
		}
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}
