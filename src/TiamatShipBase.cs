/*
 * Gives a ship character switchable effect groups: underside jets, back thrusters, flickering
 * glows and side lights, plus vent objects that follow visibility and can be destroyed. Each
 * Activate method plays or stops its whole group by a flag. DeactivateAllFX turns every group off,
 * along with the light particles.
 */
using UnityEngine;

public class TiamatShipBase : Character
{
    [SerializeField] protected CircularMotionModule CircularMotionModule = null;
    protected Vector3[] UndersideJetBaseRotationArray { get; set; }

    [SerializeField] protected Transform[] UndersideJetTransArray = null;
    [SerializeField] private Transform[] VentTransArray = null;
    [SerializeField] private ParticleSystem[] UndersideJetArray = null;
    [SerializeField] protected SoundData EntranceSound = null;
    [SerializeField] protected SoundData ThrustersOnSound = null;
    [SerializeField] protected SoundData EnginePowerUpSnd = null;
    [SerializeField] private ParticleSystem[] BackThrusterArray = null;
    [SerializeField] private FlickeringLight[] GlowingLightArray = null;
    [SerializeField] private LightControl[] SideLightArray = null;
    [SerializeField] private ParticleSystem[] LightPTFXArray = null;

    public override Vector3 PersonalRight { get; set; }
    protected Vector3 FlightPos { get; set; }
    protected bool UndersideJetsOn { get; set; }

    protected void SetupUndersideJetRotation()
    {
        // Records each jet's starting local Euler angles at the same index as its transform;
        // UndersideJetTransArray must be assigned first.
        UndersideJetBaseRotationArray = new Vector3[UndersideJetTransArray.Length];
        for (int i = 0; i < UndersideJetTransArray.Length; i++)
        {
            UndersideJetBaseRotationArray[i] = UndersideJetTransArray[i].transform.localEulerAngles;
        }
    }

    protected void ActivateGlows(bool com)
    {
        // Flickering lights play or stop at once, while side lights fade in over 0.2 seconds and
        // fade out more slowly over 0.4.
        foreach (FlickeringLight item in GlowingLightArray)
        {
            if (com) {
                item.Play();
            } else {
                item.Stop();
            }
        }
        foreach (LightControl item in SideLightArray)
        {
            if (com) {
                item.FadeInLight(0.2f);
            } else {
                item.FadeOutLight(0.4f);
            }
        }
    }

    protected virtual void ActivateUndersideJets(bool com)
    {
        UndersideJetsOn = true;
        foreach (ParticleSystem item in UndersideJetArray)
        {
            if (com) {
                item.Play();
            } else {
                item.Stop();
            }
        }
    }

    protected void ActivateBackThrusters(bool com)
    {
        foreach (ParticleSystem item in BackThrusterArray)
        {
            if (com) {
                item.Play();
            } else {
                item.Stop();
            }
        }
    }

    protected override void SetVisibility(bool isVisible)
    {
        base.SetVisibility(isVisible);
        // Vents are shown or hidden together with the character.
        foreach (Transform item in VentTransArray)
        {
            item.gameObject.SetActive(isVisible);
        }
    }

    public void RemoveVents()
    {
        // Disables the animator, then destroys vents 0 to 5, so the vent array must hold at least
        // six entries.
        Animator.enabled = false;
        Destroy(VentTransArray[0].gameObject);
        Destroy(VentTransArray[1].gameObject);
        Destroy(VentTransArray[2].gameObject);
        Destroy(VentTransArray[3].gameObject);
        Destroy(VentTransArray[4].gameObject);
        Destroy(VentTransArray[5].gameObject);
    }

    protected void DeactivateAllFX()
    {
        ActivateUndersideJets(false);
        ActivateBackThrusters(false);
        ActivateGlows(false);
        foreach (ParticleSystem item in LightPTFXArray)
        {
            item.Stop();
        }
    }
}
