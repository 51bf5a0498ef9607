/*
 * Destroys its game object Lifespan seconds after it wakes.
 */
using UnityEngine;

public class ParticleLife : MonoBehaviour
{
    [SerializeField]
    private float Lifespan;

    private void Awake()
    {
        Destroy(gameObject, Lifespan);
    }
}
