/*
 * Delegate type for a void callback that receives one Entity.
 */
using UnityEngine;

public delegate void EntityFunction(Entity entity);
