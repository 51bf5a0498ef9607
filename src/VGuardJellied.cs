/*
 * A basic VGuard whose pulsator runs only while it is in the active view and is stopped when the
 * object is first pooled.
 */
using UnityEngine;

public class VGuardJellied : VGuardBasic
{
    [SerializeField] private PulsatorModule PulsatorModule;
    
    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);
        
        PulsatorModule.Stop();
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);
        if (inView)
        {
            PulsatorModule.Go();
        }
        else
        {
            PulsatorModule.Stop();
        }
    }
}
