/*
 * Shows a module in an item display. It reparents the model under its rotation point the same way
 * EquippedWeapon does, then spins each configured part about its own up axis. The spin coroutine
 * loops until the object is disabled or destroyed. In menus it advances by the fixed unscaled
 * timestep, so the spin does not depend on time scale.
 */
using System.Collections;
using UnityEngine;

public class ModuleDisplay : WeaponDisplay
{
    [SerializeField] private ModuleRotatingPartData[] RotatingParts;

    public override void SetupForItemDisplay(Transform parentTrans, bool isMenu)
    {
        RotationPointTrans.transform.SetParent(parentTrans.transform);
        transform.SetParent(RotationPointTrans.transform);
        RotationPointTrans.localEulerAngles = RenderTextureCamRotation;
        transform.localEulerAngles = Vector3.zero;
        RotationPointTrans.localPosition = Vector3.zero;

        if (RotatingParts != null)
        {
            StartCoroutine(RoutineRotateParts(isMenu));
        }
    }

    IEnumerator RoutineRotateParts(bool isMenu)
    {
        while (true)
        {
            foreach (ModuleRotatingPartData mrpd in RotatingParts)
            {
                float rotAmount = 0f;

                if (isMenu)
                {
                    // Advances a constant step every frame. For example, RotSpeed 90 with a 0.02
                    // fixed step gives 1.8 degrees per frame.
                    rotAmount = mrpd.RotSpeed * Time.fixedUnscaledDeltaTime;
                }
                else
                {
                    rotAmount = mrpd.RotSpeed * Time.deltaTime;
                }

                mrpd.RotTrans.Rotate(Vector3.up, rotAmount, Space.Self);
            }
            yield return null;
        }
    }

    [System.Serializable]
    struct ModuleRotatingPartData
    {
        public Transform RotTrans;
        /// <summary>
        /// Degrees per second about the part's local up axis. A negative value spins the other way.
        /// </summary>
        public float RotSpeed;
    }
}
