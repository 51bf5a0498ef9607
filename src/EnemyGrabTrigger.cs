/*
 * A component that only carries a settable GrabbedFunction callback and has no behavior of its
 * own.
 */
using UnityEngine;

public class EnemyGrabTrigger : MonoBehaviour
{
    public Function GrabbedFunction { get; set; }
}
