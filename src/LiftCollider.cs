/*
 * Forwards the player-entered event from a separate collider object to its Lift, which starts
 * raising.
 */
using UnityEngine;

public class LiftCollider : MonoBehaviour
{
    [SerializeField] private Lift Lift;

    public void PlayerEnteredLift()
    {
        Lift.PlayerEnteredLift();
    }
}
