/*
 * Power cell whose glow pulses while it is alive and in view. Initiate records the default
 * emission colour of its first mesh. Each time the cell comes into view, a coroutine moves a value
 * back and forth between 0 and 1 and blends the runtime material's emission from that base colour
 * toward white, stopping once the cell dies or leaves view.
 */
using System.Collections;
using UnityEngine;

public class DomePowerCell : Destructible
{
    private Color BaseGlowColour { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        BaseGlowColour = MeshFX.MeshList[0].LumosityColourDefault;
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);
        if (inView && IsAlive)
        {
            StartCoroutine(RoutineUpdatePulsate());
        }
    }

    private IEnumerator RoutineUpdatePulsate()
    {
        float pulse = 0.0f;
        float pulseTarget = 1.0f;
        float pulseDuration = 0.5f;
        int pulseDir = 1;

        var glowingMaterial = MeshFX.MeshList[0].MaterialRuntime;
        Color brightColour = Color.white;

        while (IsAlive && InActiveView)
        {
            if (Stage.CanUpdate)
            {
                // The pulse moves at 2 per second, so each rise or fall takes 0.5 seconds and a
                // full bright and dim cycle takes one second.
                pulse = Mathf.MoveTowards(pulse, pulseTarget, Time.deltaTime / pulseDuration);
                if (Mathf.Approximately(pulse, pulseTarget))
                {
                    pulseDir = -pulseDir;

                    if (pulseDir == 1)
                    {
                        pulseTarget = 1.0f;
                    }
                    else
                    {
                        pulseTarget = 0.0f;
                    }
                }

                Color colour = Color.Lerp(BaseGlowColour, brightColour, pulse);
                glowingMaterial.SetColor("_EmissionColor", colour);
            }

            yield return null;
        }
    }
}
