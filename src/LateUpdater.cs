/*
 * Calls the LateUpdateFunction delegate on every LateUpdate, so it must be assigned before then.
 */
using UnityEngine;

public class LateUpdater : MonoBehaviour
{
    public Function LateUpdateFunction;

    private void LateUpdate()
    {
        LateUpdateFunction();
    }
}
