/*
 * At Awake, turns off the light and any Animator on this object when the LimitMode value plus the
 * current quality level is negative.
 */
using UnityEngine;

public class LightLimiter : MonoBehaviour
{
    [SerializeField]
    private Light Light;

    [SerializeField]
    private LimitModeType LimitMode;

    private void Awake()
    {
        if ((int)LimitMode + QualitySettings.GetQualityLevel() < 0)
        {
            Light.enabled = false;

            // Disable animation as well
            Animator anim = gameObject.GetComponent<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
            }
        }
    }
}
