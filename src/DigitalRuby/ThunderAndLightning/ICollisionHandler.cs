using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    /// <summary>
    /// Interface for an object that can receive collision notifications from LightningBoltPrefabScript
    /// </summary>
    public interface ICollisionHandler
    {
        /// <summary>
        /// collisionCount gives how many entries of the list are valid, and it may be less than the
        /// list length.
        /// </summary>
        void HandleCollision(GameObject obj, List<ParticleCollisionEvent> collision, int collisionCount);
    }
}
