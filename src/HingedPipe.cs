/*
 * Places the two end bodies of a jointed pipe, attaches its first hinge to another rigidbody, and
 * can detach that end with a given velocity.
 */
using UnityEngine;

public class HingedPipe : MonoBehaviour
{
    [SerializeField]
    private HingeJoint FirstHinge;

    [SerializeField]
    private Rigidbody FirstHingeRB;

    [SerializeField]
    private Rigidbody EndHingeRB;

    [SerializeField]
    public PulsatingPipe PulsatingPipe;

    public void SetPosition(Vector3 startPos, Vector3 endPos)
    {
        FirstHingeRB.transform.position = startPos;
        EndHingeRB.transform.position = endPos;
    }

    public void Connect(Vector3 front, Rigidbody frontConnection, Vector3 end)
    {
        FirstHingeRB.transform.position = front;
        FirstHinge.connectedBody = frontConnection;
        EndHingeRB.transform.position = end;
    }

    public void BreakAtFront(Vector3 velocity)
    {
        // Clearing connectedBody releases the joint at once, since Destroy on a component only
        // takes effect at the end of the frame.
        FirstHinge.connectedBody = null;
        Destroy(FirstHinge);
        FirstHingeRB.velocity = velocity;
    }
}
