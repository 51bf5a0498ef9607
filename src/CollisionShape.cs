using UnityEngine;

/// <summary>
/// Size of an entity's collision capsule; Entity.SetupCollisionShape copies these values. The
/// shape starts CollisionOffsetY above the entity's position and is CollisionHeight tall.
/// </summary>
public class CollisionShape : MonoBehaviour
{
    public float CollisionRadius;
    public float CollisionOffsetY;
    public float CollisionHeight;
}
