/*
 * A hittable on/off switch whose state lives in a SwitchToken. Each toggle disables the colliders,
 * plays an animation or swaps the mesh, and fires the token's on or off trigger, either at once or
 * after a delay. The colliders come back after ReactivationTime unless the switch is now on and
 * not allowed to switch off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Switch : Entity
{
    private SwitchToken ST
    {
        get;
        set;
    }
    /// <summary>
    /// Reads and writes go straight to the token, so the switch state is held in the token rather
    /// than here.
    /// </summary>
    private bool IsOn
    {
        get
        {
            return ST.IsOn;
        }
        set
        {
            ST.IsOn = value;
        }
    }

    [SerializeField]
    private MeshFilter MeshFilter;
    [SerializeField]
    private SoundData SwitchSound;
    [SerializeField]
    private float ReactivationTime = 0.4f;
    [SerializeField]
    private float ActivateTriggerDelay;
    [SerializeField]
    private SwitchActivationType ActivationType;
    [SerializeField]
    private Mesh OnMesh;
    [SerializeField]
    private bool MustBeDestroyed;

    /// <summary>
    /// Must run before any hit or SetSwitch, since ST is null until then. It also links the token
    /// back to this switch for SwitchOn and SwitchOff.
    /// </summary>
    public void InitiateSwitch(RunnerStage runnerStage, SwitchToken switchToken)
    {
        base.Initiate(runnerStage);
        ST = switchToken;
        ST.Switch = this;
        ST.IsActive = true;
        if (IsOn)
        {
            // A switch that starts on jumps straight to the On state at time 0. If it may not
            // switch off, its colliders are disabled so it can never be hit again.
            Animator.Play(Constants.AnimationStates.Switch.On, -1, 0);
            if(ST.CanSwitchOff == false)
            {
                EnableAllColliders(false);
            }
        }
    }
    public override HitResultType Hit(DamageData damageData)
    {
        // A normal switch toggles on each hit. A MustBeDestroyed switch passes damage to the base
        // class and toggles in RunDeathAction instead.
        if (MustBeDestroyed == false)
        {
            if (IsOn)
            {
                SetSwitch(false);
            }
            else
            {
                SetSwitch(true);
            }
        }
        else
        {
            base.Hit(damageData);
        }
        return HitResultType.Success;
    }
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        
        if (IsOn)
        {
            SetSwitch(false);
        }
        else
        {
            SetSwitch(true);
        }
    }
    public void SetSwitch(bool on)
    {
        IsOn = on;
        // Colliders go off first so repeated hits within ReactivationTime are ignored.
        EnableAllColliders(false);
        switch (ActivationType)
        {
            case SwitchActivationType.Animation:
                if (on == true)
                {
                    Animator.Play(Constants.AnimationStates.Switch.OffToOn, -1, 0);
                }
                else
                {
                    Animator.Play(Constants.AnimationStates.Switch.OnToOff, -1, 0);
                }
                break;
            case SwitchActivationType.MeshChange:
                // MeshChange only swaps in OnMesh when turning on; turning off keeps the current
                // mesh.
                if (on == true)
                {
                    MeshFilter.mesh = OnMesh;
                }
                break;
        }
        StartCoroutine(RoutineReactivate());
        if (ActivateTriggerDelay > 0)
        {
            StartCoroutine(RoutineActivateTriggerDelay());
        }
        else
        {
            ActivateTrigger();
        }
    }
    private IEnumerator RoutineActivateTriggerDelay()
    {
        yield return new WaitForSeconds(ActivateTriggerDelay);
        ActivateTrigger();
    }
    /// <summary>
    /// IsOn is read when the trigger fires, not when the toggle happened. If the switch flips again
    /// during the delay, the trigger for the newer state is fired.
    /// </summary>
    private void ActivateTrigger()
    {
        if (IsOn == true)
        {
            if (ST.OnTrigger != null)
            {
                ST.OnTrigger.Trigger(RunnerStage);
            }
        }
        else
        {
            if (ST.OffTrigger != null)
            {
                ST.OffTrigger.Trigger(RunnerStage);
            }
        }
    }
    private IEnumerator RoutineReactivate()
    {
        yield return new WaitForSeconds(ReactivationTime);
        // Colliders come back if the switch is off, or if it is on and allowed to switch off. An
        // on switch with CanSwitchOff false stays unhittable.
        if (IsOn == false || (IsOn == true && ST.CanSwitchOff == true))
        {
            EnableAllColliders(true);
        }
    }
    public override void RemoveInstantly()
    {
        Destroy(gameObject);
    }
}
