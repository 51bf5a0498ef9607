/*
 * Forwards every physics FixedUpdate to an assignable FixedUpdateFunction delegate.
 */
using UnityEngine;

public class FixedUpdater : MonoBehaviour
{
    public Function FixedUpdateFunction;

    void FixedUpdate()
    {
        FixedUpdateFunction();
    }
}
