/*
 * A firing tentacle attached to a parent character. Each frame it takes its aim from its own
 * transform, times its sway and pulse from the parent token's timer plus TimerOffset, and fires a
 * fan of three plasma orbs. Initiate hides the tentacle with colliders off. RestoreFromPool shows
 * it and sets every bone multiplier to 1 so the bones render at full size.
 */
using UnityEngine;

public class JellyWarriorTentacle : FiringFlexibleTentacle
{
    [SerializeField]
    private float BaseReach = 3.5f;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        Reach = BaseReach;

        EnableAllColliders(false);

        IsVisible = false;
    }

    public override void RestoreFromPool()
    {
        base.RestoreFromPool();

        IsVisible = true;

        for (int index = 0; index < BoneScaleMultiplier.Length; index++)
        {
            BoneScaleMultiplier[index] = 1;
        }
    }


    public override void UpdateNonFixed()
    {
        UpdateDamageAccumulation();

        // The aim follows the transform directly each frame with no smoothing.
        AimRotation = transform.rotation * Quaternion.AngleAxis(-90, Vector3.forward);

        UpdateTentacle();
    }

    protected override float GetWeaveAngleOffset(CoiledTentacleBoneData boneData)
    {
        return Parent.EnemyToken.UniversalTimer.GetCounterFromOffset(TimerOffset + Parent.EnemyToken.UniversalTimerOffset + boneData.WeaveTimeOffset);
    }

    protected override float GetPulsateOffset(CoiledTentacleBoneData boneData)
    {
        return Parent.EnemyToken.UniversalTimer.GetCounterFromOffset(Parent.EnemyToken.UniversalTimerOffset + boneData.PulsateTimeOffset + TimerOffset);
    }

    protected override void Fire(Vector3 fireBasePos, Vector3 fireBaseDir)
    {
        // Three orbs fire: one straight and one at ±25°, rotated about the parent's forward axis.
        float[] degreesArray = { 0, -25, 25 };

        foreach (float f in degreesArray)
        {
            Vector3 actualDir = Quaternion.AngleAxis(f, Parent.PersonalForward) * fireBaseDir;
            RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, fireBasePos, actualDir, Parent.PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed, false, 1);
        }
    }

    protected override void UnregisterPooled()
    {
        //Unregisters on parent much later
    }

    /// <summary>
    /// This does not call the base removal. It unregisters and hides the tentacle only once, while
    /// it is alive.
    /// </summary>
    public override void RemoveInstantly()
    {
        if (IsAlive == true)
        {
            UnregisterEnemy();
            IsVisible = false;
            IsAlive = false;
        }
    }
}
