/*
 * Places an orbiting bot on a circle around a parent MechPriest and lets it fire at intervals and
 * draw lightning back to the parent. The bot borrows its orientation axes from the parent. Each
 * fixed step it moves to the parent's central point plus an offset along the orbit direction.
 * PriestBotSetup must run before any fixed update, because UpdatePosition and the axis properties
 * read Parent. The fire and lightning coroutines end on death, and the lightning loop also ends
 * when its flag is cleared by ActivateChargerLightning(false) or by unregistering.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.ThunderAndLightning;

public class PriestBot : Character
{
    [SerializeField] ParticleSystem ChargeUpPTFX;
    [SerializeField] ParticleSystem ExplodingBitsPTFX;
    [SerializeField] LightningBoltPathScriptBase ChargerLightning;
    [SerializeField] Transform TargetLightningPointTrans;
    [SerializeField] SoundData FireSound = null;
    MechPriest Parent { get; set; }
    public override Vector3 PersonalRight => Parent.PersonalRight;
    public override Vector3 PersonalForward => Parent.PersonalForward;
    public override Vector3 PersonalUp => Parent.PersonalUp;
    float OrbitAngleOffset { get; set; }
    Vector3 OrbitDir { get; set; }
    
    bool ChargerLightningOn { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        ChargerLightning.Camera = runnerStage.CamStage.Cam;
    }

    public void PriestBotSetup(MechPriest parent, float angleOffset)
    {
        Parent = parent;
        OrbitAngleOffset = angleOffset;
        // Interpolation is switched off while the bot is snapped to its start pose, so the
        // rigidbody does not blend from its previous pooled position; it is switched back on once
        // the pose is set.
        RB.interpolation = RigidbodyInterpolation.None;
        UpdatePosition();
        transform.position = Position3D;
        UpdateAxisPosition(PersonalRight, PersonalUp);
        Rotation = MainRouteData.Rotation;
        transform.rotation = Rotation;
        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    public override void UpdateFixed()
    {
        base.UpdateFixed();
        UpdatePosition();
    }

    /// <summary>
    /// velocityMultiplier is not used here; the position comes only from the parent's orbit state.
    /// </summary>
    public override void UpdatePosition(float velocityMultiplier = 1)
    {
        float angle = Parent.OrbitAngle + OrbitAngleOffset;
        // Rotates world up about the parent's forward axis. For example, a parent OrbitAngle of 30
        // with an offset of 120 gives 150 degrees, and several bots with different offsets share
        // the ring.
        OrbitDir = Quaternion.AngleAxis(angle, PersonalForward) * Vector3.up;
        Vector3 pos = OrbitDir * Parent.OrbitDistance;
        Position3D = Parent.CentralPoint + pos;
        RB.MovePosition(Position3D);
    }

    public void Fire()
    {
        StartCoroutine(RoutineFire());
    }

    IEnumerator RoutineFire()
    {
        float timer = 0;
        ChargeUpPTFX.Play();
        // The 0.4 s charge counts only frames where the stage can update, so pauses lengthen it;
        // death ends the wait and skips the shot.
        while (timer < 0.4f && IsAlive)
        {
            if (Stage.CanUpdate) timer += Time.deltaTime;
            yield return null;
        }

        if (IsAlive)
        {
            Vector3 pos = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
            // The orb leaves along OrbitDir, pointing away from the parent, and the sound plays
            // only when the pooled projectile was actually fired.
            if(RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, pos, OrbitDir, PersonalForward, 
            Turret, AttackerType.Enemy, ProjectileSpeed))
            {
                SoundPlayer.PlaySound(FireSound, CentralPoint);
            }
                   
        }
    }

    public void ActivateChargerLightning(bool com)
    {
        if(IsAlive)
        {
            // The coroutine polls this flag each frame, so passing false stops it on its next
            // frame. Each call with true starts another coroutine.
            ChargerLightningOn = com;
            if(com)
            {
                StartCoroutine(RoutineChargerLightning());
            }
        }      
    }

    IEnumerator RoutineChargerLightning()
    {
        float interval = ChargerLightning.IntervalRange.Minimum;
        // Starting at 1 means that when the interval minimum is 1 or less (for example 0.3), a
        // bolt triggers on the first updating frame and then at least every 0.3 s.
        float timer = 1;
        while (ChargerLightningOn && IsAlive)
        {
            if(Stage.CanUpdate)
            {
                // The bolt's end point is moved to the parent's turret every updating frame, so
                // the bolt follows the parent as it moves.
                TargetLightningPointTrans.transform.position = Parent.TurretPoint;
                timer += Time.deltaTime;
                if(timer >= interval)
                {
                    timer = 0;
                    ChargerLightning.Trigger();
                }
            }
            yield return null;
        }
    }

    public override void RemoveInstantly()
    {
        base.RemoveInstantly();
    }

    protected override void UnregisterPooled()
    {
        base.UnregisterPooled();
        // Clearing the flag lets any running lightning coroutine exit on its next frame when the
        // object goes back to the pool.
        ChargerLightningOn = false;
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        Explode(CentralPoint);
        ExplodingBitsPTFX.Play();
        IsVisible = false;
        EnemyControl.Activate(false, SpawnType.Instant);
    }
}
