/*
 * A boss character staged through public methods. He bursts spinning out of an exploding ship,
 * turns with the camera around the player, is impaled and shows a boss bar, may throw a punch, and
 * is finally pushed away to explode and dissolve. Coroutines move him through the rigidbody on
 * fixed steps, and only while Stage.CanUpdate. CutsceneState ends the burst flight once camera
 * rotation takes over. BattleManager is stored in BurstFromShip and later used for the route
 * angle, the explode mood and the exploded notice, so BurstFromShip must come before those steps.
 * A punch can be cancelled until an animation event marks its point of no return.
 */
using UnityEngine;

public class LordVroll : HumanCharacter
{
    /// <summary>
    /// Angles used in RoutineRotateWithCamera: the first yaws about the route up, and the second,
    /// minus SwivelAngle, yaws about world up.
    /// </summary>
    [SerializeField] private float TestAngleY_0 = -90;
    [SerializeField] private float TestAngleY_1 = 270;
    [SerializeField] private float TestAngleX = 90;

    [SerializeField] Transform StabPointTrans = null;
    [SerializeField] PooledPTFX StabImpactPTFX = null;
    [SerializeField] PooledPTFX[] BloodSprayPTFXArray = null;
    [SerializeField] PooledPTFX BackBloodBurst = null;
    [SerializeField] PooledPTFX[] DeathExplosion = null;
    [SerializeField] SoundData[] VrollVoiceArray = null;
    [SerializeField] SoundData GushingBloodSound = null;
    [SerializeField] ParticleSystem[] FlyOutOfShipSmokeArray = null;
    [SerializeField] DamageCollider PunchDamageCollider = null;
    [SerializeField] Material DeathDissolveMaterial = null;

    private DragonBattleManager BattleManager { get; set; }
    public Transform ChestBone = null;
    /// <summary>
    /// 0 while bursting from the ship. StartRotatingWithCamera sets it to 1, which ends
    /// RoutineBurstFromShip's loop.
    /// </summary>
    private int CutsceneState { get; set; }
    private SoundLooper GushingBloodSoundLoop { get; set; }
    protected override bool AddsToKillCount { get { return true; } }

    /// <summary>
    /// Set by the punch's animation event. Once true, EnablePunch(false) no longer cancels the
    /// punch.
    /// </summary>
    private bool PunchHasPassedPointOfNoReturn { get; set; }
    private bool IsPunching { get; set; }
    /// <summary>
    /// Roll about world right, animated by RoutinePushAway and applied by RoutineRotateWithCamera.
    /// </summary>
    private float Spin { get; set; }


    const int VOCAL_SLOT_INTRO = 0;
    const int VOCAL_SLOT_LAUGH = 1;
    const int VOCAL_SLOT_FALL = 2;
    const int VOCAL_SLOT_STABBED = 3;
    const int VOCAL_SLOT_DEATH = 4;
    const int PortalPTFXSlot = 2;


    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        IsVisible = true;
    }

    public void ET_Intro()
    {
        SoundPlayer.PlaySound(VrollVoiceArray[VOCAL_SLOT_INTRO]);
    }

    /// <summary>
    /// Laughs, then dissolves over 2s and destroys the object when the dissolve reports it has
    /// finished.
    /// </summary>
    public void DissolveVrollBeamUp()
    {
        SoundPlayer.PlaySound(VrollVoiceArray[VOCAL_SLOT_LAUGH]);   // Vroll says stuff again
        MeshFX.Dissolver.Dissolve(true, 2f, VrollDissolveFinished);     // Vroll dissolves and beams up
    }

    private void VrollDissolveFinished()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// DeathExplosion slot 2 acts as the portal effect: started here, and faded out over 0.5s by
    /// EruptPortal.
    /// </summary>
    public void OpenPortal()
    {
        DeathExplosion[2].Go(RunnerStage, true);
    }

    public void EruptPortal()
    {
        DeathExplosion[2].Stop(0.5f);
    }


    /// <summary>
    /// Stores the battle manager, resets CutsceneState to 0, starts the burst flight and the smoke,
    /// and adds one phase value of 0.45.
    /// </summary>
    public void BurstFromShip(DragonBattleManager battleManager, Vector3 shipExplodePoint, Vector3 burstToPoint)
    {
        SoundPlayer.PlaySound(VrollVoiceArray[VOCAL_SLOT_FALL]);

        BattleManager = battleManager;
        CutsceneState = 0;

        PlayAnim(Constants.AnimationStates.Vroll.Float);

        StartCoroutine(RoutineBurstFromShip(shipExplodePoint, burstToPoint));

        foreach (ParticleSystem newShip in FlyOutOfShipSmokeArray)
            newShip.Play();

        AddPhases(new float[1] { 0.45f });
    }

    /// <summary>
    /// Over 7s of unpaused time, eases from the explosion point to burstToPoint with EaseOutSine.
    /// Meanwhile it rolls two full turns (720°) about world right on top of a base facing −X.
    /// </summary>
    System.Collections.IEnumerator RoutineBurstFromShip(Vector3 shipExplodePoint, Vector3 burstToPoint)
    {
        var dir = Calculations.GetDirBetween2Vectors(shipExplodePoint, burstToPoint);
        var rotBase = Quaternion.LookRotation(-Vector3.right);
        Rotation = rotBase;
        float spinAngle = 0;
        float spinAngleTarget = 360 * 2;

        transform.rotation = Rotation;

        Position3D = shipExplodePoint;
        transform.position = shipExplodePoint;
        // Interpolation smooths the fixed-step MovePosition calls between rendered frames.
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        var timer = 0f;
        var duration = 7f;
        while (timer < 1 && CutsceneState == 0)
        {
            if (Stage.CanUpdate)
            {
                // timer is progress from 0 to 1. Each step adds deltaTime / 7, so after 3.5s it is
                // 0.5.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                var eValue = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);

                Position3D = Vector3.Lerp(shipExplodePoint, burstToPoint, eValue);

                var spin = Mathf.Lerp(spinAngle, spinAngleTarget, eValue);


                Rotation = rotBase * Quaternion.AngleAxis(spin, Vector3.right);

                RB.MovePosition(Position3D);
                RB.MoveRotation(Rotation);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }

        // Snaps to the end point, also when the flight was cut short by CutsceneState.
        RB.MovePosition(burstToPoint);
    }

    //This will make the player feel like Vroll is rotating about them
    public void StartRotatingWithCamera()
    {
        CutsceneState = 1;
        StartCoroutine(RoutineRotateWithCamera());
        StartCoroutine(RoutineUpdate());
    }

    /// <summary>
    /// On every unpaused fixed step, rebuilds the rotation from the two yaws and Spin, then rolls
    /// the result by the manager's RouteAngleY around the route forward. It loops without any exit
    /// condition.
    /// </summary>
    System.Collections.IEnumerator RoutineRotateWithCamera()
    {
        while (true)
        {
            if (Stage.CanUpdate)
            {
                var rot1 = Quaternion.AngleAxis(this.TestAngleY_0, MainRouteUp);
                var rot2 = Quaternion.AngleAxis(this.TestAngleY_1 - SwivelAngle, Vector3.up);
                Rotation = Quaternion.AngleAxis(BattleManager.RouteAngleY, this.MainRouteForward) * (rot1 * rot2 * Quaternion.AngleAxis(Spin, Vector3.right));

                RB.MoveRotation(Rotation);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Calls UpdateNonFixed once per rendered frame while the stage updates. It loops without any
    /// exit condition.
    /// </summary>
    System.Collections.IEnumerator RoutineUpdate()
    {
        while (true)
        {
            if (Stage.CanUpdate)
            {
                UpdateNonFixed();
            }
            yield return null;
        }
    }

    public void Impaled()
    {
        // The loop created here is faded by RoutinePushAway, so Impaled must run before PushAway.
        GushingBloodSoundLoop = RunnerStage.CreateSoundLooper(GushingBloodSound, transform, false, true, false);
        GushingBloodSoundLoop.FadeIn(0.15f);
        StabImpactPTFX.Go(RunnerStage, true);
        PlayAnim(Constants.AnimationStates.Vroll.Impaled, 0.22f);

        // The boss bar appears only once he is impaled.
        AddBossBar(BossType.Vroll, false);

        BloodSprayPTFXArray[0].Go(RunnerStage, true);

        SoundPlayer.PlaySound(VrollVoiceArray[VOCAL_SLOT_STABBED]);
    }


    /// <summary>
    /// Applies the given damage collider to Vroll's first hit collider at the stab point, with a
    /// direction opposite to the stab point's forward.
    /// </summary>
    public void StabHit(DamageCollider damageCollider)
    {
        damageCollider.Collision(HitColliders[0], StabPointTrans.transform.position, -StabPointTrans.transform.forward);
    }


    /// <summary>
    /// Entering phase 1 adds the back blood burst and the second blood spray.
    /// </summary>
    protected override void SetPhase(int phase)
    {
        base.SetPhase(phase);

        if (phase == 1)
        {
            BackBloodBurst.Go(RunnerStage, true);
            BloodSprayPTFXArray[1].Go(RunnerStage, true);
        }
    }


    protected override DamageData DamageTaken(DamageData damageData)
    {
        return base.DamageTaken(damageData);
    }

    /// <summary>
    /// Plays the death cry, a white bloom and a critical-hit effect facing out from the stab point,
    /// then floats away in RoutinePushAway.
    /// </summary>
    public void PushAway()
    {
        SoundPlayer.PlaySound(VrollVoiceArray[VOCAL_SLOT_DEATH]);
        RunnerStage.CamStage.CamFX.BloomExplosion(new BloomExplosionData(10f, 6f, 0.15f, 0.3f, 0.5f, BloomColourType.White));
        RunnerStage.CreatePooledPTFX(PooledPTFXType.CriticalSlashHit, StabPointTrans.transform.position, Quaternion.LookRotation(-StabPointTrans.transform.forward));
        PlayAnim(Constants.AnimationStates.Vroll.Float, 0.3f);

        StartCoroutine(RoutinePushAway());
    }

    /// <summary>
    /// Moves 10 units along world right over 3.5s while Spin goes from 0 to −360°, a full backward
    /// turn that shows only while RoutineRotateWithCamera runs. It then shifts the mood to the
    /// manager's explode mood, plays two explosions with a red bloom between them, stops the
    /// sprays, dissolves and notifies BattleManager.
    /// </summary>
    System.Collections.IEnumerator RoutinePushAway()
    {
        var startPoint = Position3D;
        var endPoint = Position3D + Vector3.right * 10;
        var duration = 3.5f;
        var timer = 0f;
        var targetSpin = -360;


        GushingBloodSoundLoop.FadeOut(duration);

        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                var eValue = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);

                Position3D = Vector3.Lerp(startPoint, endPoint, eValue);

                RB.MovePosition(Position3D);

                Spin = Mathf.Lerp(0f, targetSpin, eValue);

            }
            yield return RunnerStage.YieldFixedUpdate;
        }

        // 0.4s after arriving, the mood change and the first explosion start. 1.3s later, the red
        // bloom and the second explosion follow.
        yield return new WaitForSeconds(0.4f);

        RunnerStage.MoodManager.ChangeMoodTimed(RunnerStage.MoodManager.MoodCurrent, BattleManager.VrollExplodeMood, 1.5f, EaseType.EaseInOutSine);

        DeathExplosion[0].Go(RunnerStage, true);

        yield return new WaitForSeconds(1.3f);

        RunnerStage.CamStage.CamFX.BloomExplosion(new BloomExplosionData(25f, 10f, 0.2f, 1.1f, 2.2f, BloomColourType.Red));

        BloodSprayPTFXArray[0].Stop(0.2f);
        BloodSprayPTFXArray[1].Stop(0.2f);

        DeathExplosion[1].Go(RunnerStage, true);

        // The material is set before Dissolve so that this dissolve uses the death look.
        // DeathDissolveFinished does nothing when it is called back.
        MeshFX.Dissolver.DissolveMaterial = DeathDissolveMaterial;
        MeshFX.Dissolver.Dissolve(true, 2f, DeathDissolveFinished);

        BattleManager.VrollExploded();
    }

    private void DeathDissolveFinished()
    {
    }

    /// <summary>
    /// Passing true starts the punch animation once and ignores repeats. Passing false returns to
    /// the impaled pose only before the point of no return.
    /// </summary>
    public void EnablePunch(bool com)
    {
        if (com)
        {
            if (IsPunching == false)
            {
                IsPunching = true;
                PlayAnim(Constants.AnimationStates.Vroll.Punch);
            }
        }
        else
        {
            if (IsPunching && PunchHasPassedPointOfNoReturn == false)
            {
                PlayAnim(Constants.AnimationStates.Vroll.Impaled, 0.15f);
                IsPunching = false;
            }
        }
    }

    /// <summary>
    /// Any animation event during a punch marks the point of no return, whatever i is.
    /// </summary>
    public override void AE_AnimEvent(int i)
    {
        if (IsAlive)
        {
            if (IsPunching)
            {
                PunchHasPassedPointOfNoReturn = true;
            }
        }
    }

    /// <summary>
    /// During a punch, stops the second blood spray and hits the player's first hit collider at the
    /// player's central point, with Vroll's forward as the direction.
    /// </summary>
    public override void AE_AttackHit(int i)
    {
        if (IsAlive)
        {
            if (IsPunching)
            {
                BloodSprayPTFXArray[1].Stop(0.2f);
                PunchDamageCollider.Collision(RunnerStage.Player.HitColliders[0], RunnerStage.Player.CentralPoint, transform.forward);
            }
        }
    }
}
