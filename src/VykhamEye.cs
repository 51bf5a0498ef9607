/*
 * An eye that belongs to a parent boss, runs attacks when the parent asks and reports back to it.
 * Initiate builds the health bar, the stun beam and a collider list for that beam, then leaves the
 * colliders off. FireStunBeam runs a timed charge, fire and cooldown sequence, and FireEyeBeams
 * fires homing projectiles from the small eyes one after another. Each attack calls the parent's
 * finished method only if both are still alive at the end. Death starts effects and bleeding and
 * tells the parent, and RestoreToLife brings the eye back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VykhamEye : Character
{
    [SerializeField]
    private Vykham Parent;
    private LaserBeam StunBeam { get; set; }
    [SerializeField]
    private ChargeUpFX StunBeamChargeUp;
    [SerializeField]
    private GameObject StunBeamObj;
    /// <summary>
    /// The attack loops check this so that the death of either the eye or its parent ends an attack
    /// early and skips the finished callback.
    /// </summary>
    private bool BothAreAlive => IsAlive && Parent.IsAlive;
    private List<Collider> IgnoreColliderList { get; set; }

    [SerializeField]
    private Transform[] SmallEyeArray;

    [SerializeField]
    private PooledPTFX BleedPTFX;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        StunBeamChargeUp.BaseInitiate(runnerStage);

        StunBeam = Instantiate(StunBeamObj).GetComponent<LaserBeam>();
        StunBeam.Initiate(runnerStage, AttackerType.Enemy);

        // This list is passed to the beam's Fire call and holds the eye's first hit collider.
        IgnoreColliderList = new List<Collider>
        {
            HitColliders[0].Collider
        };

        RestoreHealthBar();
        // The colliders stay off until RestoreToLife turns them on.
        EnableAllColliders(false);
    }

    private void RestoreHealthBar()
    {
        AddMiniHealthBar(MiniHealthBarWidthType.Medium, new Vector3(0f, 1.15f, 0f));
    }

    public void FireStunBeam()
    {
        StartCoroutine(RoutineFireStunBeam());
    }

    private IEnumerator RoutineFireStunBeam()
    {
        StunBeamChargeUp.Play();

        int state = 0;
        float chargeUpDuration = 1.25f;
        float fireDuration = 1.4f;
        float cooldownDuration = 0.5f;

        float timer = 0f;

        // The states are charge for 1.25s, fire for 1.4s and cooldown for 0.5s, about 3.15s in
        // all. The timer only advances while Stage.CanUpdate is true, so a pause stretches the
        // sequence without losing progress.
        while (state < 3 && BothAreAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (timer >= chargeUpDuration)
                        {
                            StunBeamChargeUp.Stop();
                            StunBeam.Fire(Turret, 1.00f, true, false, 0.0f, IgnoreColliderList);
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 1:
                        if (timer >= fireDuration)
                        {
                            StunBeam.Stop();
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 2:
                        if (timer >= cooldownDuration)
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }
            
            yield return null;
        }

        // Stopping both here covers the early exit when a death breaks the loop during the charge
        // or the firing.
        StunBeam.Stop();
        StunBeamChargeUp.Stop();

        if (BothAreAlive)
        {
            Parent.StunBeamFinished();
        }
    }

    public void FireEyeBeams()
    {
        StartCoroutine(RoutineFireEyeBeams());
    }

    private IEnumerator RoutineFireEyeBeams()
    {
        // A single WaitForSeconds instance is reused for every shot.
        YieldInstruction fireInterval = new WaitForSeconds(0.4f);
        // Easy fires only the first two small eyes; SmallEyeArray must hold at least four
        // entries on other levels.
        int eyeTotal = 4;
        if (CurrentGameData.DifficultyLevel == DifficultyType.Easy)
        {
            eyeTotal = 2;
        }

        for (int i = 0; i < eyeTotal; i++)
        {
            // After a death the loop still waits between shots but fires nothing, so four eyes
            // take about 1.6s either way.
            if (BothAreAlive)
            {
                Transform eyeTf = SmallEyeArray[i];

                RunnerStage.FirePooledProjectile(PooledProjectileType.PurpleHomingPlasma,
                    eyeTf.transform.position, eyeTf.transform.forward,
                    Parent.PersonalForward, eyeTf, AttackerType.Enemy);
            }

            yield return fireInterval;
        }

        if (BothAreAlive)
        {
            Parent.EyeBeamsFinished();
        }
    }

    /// <summary>
    /// Nothing checks the current state first: HP returns to full and the colliders and health bar
    /// come back.
    /// </summary>
    public void RestoreToLife()
    {
        IsAlive = true;
        HP = HPMax;
        EnableAllColliders(true);
        RestoreHealthBar();
    }

    public void EnteredWater()
    {
        // This stops the bleeding started in RunDeathAction.
        BleedPTFX.Stop(0.4f);

        MeshFX.StopDamageFlash();
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        MeshFX.DamageFlash(0);
        RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, CentralPoint, Quaternion.identity);
        SoundPlayer.PlaySound(DeathSound);
        RunnerStage.ShakeCamera(0.2f, 0.4f);

        BleedPTFX.Go(RunnerStage, true);

        Parent.EyeKilled();
    }
}
