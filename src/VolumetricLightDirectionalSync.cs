/*
 * Runs in the editor too, keeping this object's own Light aligned with directionalLight and
 * matching its color and intensity after each frame's updates.
 */
using UnityEngine;

[AddComponentMenu("")]
[ExecuteInEditMode]
public class VolumetricLightDirectionalSync : MonoBehaviour
{
    public Light directionalLight;
    Light fakeLight;

    void OnEnable()
    {
        fakeLight = GetComponent<Light>();
    }

    void LateUpdate()
    {
        if (directionalLight != null)
        {
            transform.forward = directionalLight.transform.forward;
            fakeLight.color = directionalLight.color;
            fakeLight.intensity = directionalLight.intensity;
        }
    }
}
