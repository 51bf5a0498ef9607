/*
 * Starts or stops a particle effect and a flickering light together; Initiate prepares only the
 * light, and Remove destroys the whole game object.
 */
using UnityEngine;

public class BoostStream : MonoBehaviour
{
	[SerializeField] private ParticleSystem PTFX;
	[SerializeField] private FlickeringLight Light;

	public void Initiate(Player player)
	{
		Light.Initiate();
	}

	public void Activate(bool com)
	{
		if (com)
		{
			PTFX.Play();
			Light.Play();
		}
		else
		{
			PTFX.Stop();
			Light.Stop();
		}
	}

	public void Remove()
	{
		Destroy(gameObject);
	}
}
