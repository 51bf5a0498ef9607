/*
 * Drives the player's visual and audio feedback from gameplay state, covering engine particles,
 * foot jets, the boost loop sound, ground dust, the core pulse light, the heal effect, auras and
 * the stun status. SetEngineMode is the hub: it stops the outgoing mode's effects, records the new
 * mode and starts the new mode's effects. It also decides whether the player's direction comes
 * from input or is forced to the right, and other code reads that through UsesPlayerDirFromInput
 * and ForcedPlayerDir. Initiate must run first, because it creates the boost sound looper that
 * boost mode fades in and out and it sets the dust distance scale. Stun runs as a coroutine
 * counting down StatusCounter, and PlayerDied tears down status, dust, engine and core light in
 * one call.
 */
using System.Collections;
using UnityEngine;

public class PlayerFX : MonoBehaviour
{
    /// <summary>
    /// Source of the sound player, stage, skin widths, boost action, weapons, shaker and control
    /// that the effects below act on.
    /// </summary>
    [SerializeField] private Player Player = null;
    [SerializeField] private PlayerControl PlayerControl = null;

    [SerializeField] private ParticleSystem EngineNormalPTFX = null;
    [SerializeField] private ParticleSystem EngineHighSpeedPTFX = null;
    [SerializeField] private ParticleSystem EngineHighSpeedOnPTFX = null;
    [SerializeField] private SoundData HighSpeedStartSound = null;
    [SerializeField] private SoundData EngineBoostLoopSound = null;

    [SerializeField] private ParticleSystem[] FootJetsPTFX = null;
    [SerializeField] private ParticleSystem[] FootJetsTakeOffPTFX = null;
    [SerializeField] private ParticleSystem HealedPTFX = null;

    [SerializeField] private SoundData TakeOffSound = null;
    [SerializeField] private Transform KickUpDustHolder = null;
    [SerializeField] private ParticleSystem KickUpDustPTFX = null;

    [SerializeField] public Lightning DamageLightning = null;
    [SerializeField] public PooledPTFX DamagePTFX = null;
    [SerializeField] public PooledPTFX FirstWallCollisionPTFX = null;
    [SerializeField] public Lightning AfterBoostLightning = null;

    [SerializeField] private PooledPTFX BoostReadyPTFX = null;
    [SerializeField] private SoundData BoostReadySound = null;

    [SerializeField] public GameObject TherionBeamUpObj = null;
    [SerializeField] private GameObject BoMAuraObj = null;
    [SerializeField] private GameObject VisceraAuraObj = null;
    [SerializeField] public Transform BeamUpPointTrans = null;

    [SerializeField] private SoundData CorePulseSound = null;
    [SerializeField] private FlickeringLight CoreLight = null;
    [SerializeField] private ParticleSystem CoreWavePTFX = null;

    [SerializeField] private LightControl MainLight = null;
    
    public Transform CoreTrans = null;

    /// <summary>
    /// Dust appears only when terrain lies within KickUpDustHeightMax below the player, and its
    /// rate blends from KickUpDustRateMin to KickUpDustRateMax by that distance (see
    /// UpdateKickUpDust).
    /// </summary>
    const float KickUpDustHeightMin = 1f;
    const float KickUpDustHeightMax = 4f;
    const float KickUpDustRateMax = 150f;
    const float KickUpDustRateMin = 5f;

    // Shaking
    const float StunDuration = 1.5f;
    /// <summary>
    /// The same ID goes to Shake and StopShake, so CancelStatusEffect ends only the stun shake.
    /// </summary>
    const string STUN_SHAKE_ID = "Stunned";

    SoundPlayer SoundPlayer
    {
        get { return Player.SoundPlayer; }
    }

    // References
    RunnerStage RunnerStage
    {
        get { return Player.RunnerStage; }
    }

    /// <summary>
    /// Null until Initiate creates it, so entering or leaving Boost before Initiate would fail.
    /// </summary>
    SoundLooper BoostSoundLooper
    {
        get; set;
    }

    /// <summary>
    /// Tracks whether the core light has been faded in, so UpdateCoreLight fades it in once and
    /// SwitchOffCoreLight fades it out once.
    /// </summary>
    bool CoreLightOn
    {
        get; set;
    }

    /// <summary>
    /// Status
    /// </summary>
    /// 
    public bool SuppressHighSpeedOnFX
    {
        // Callers set this before switching into HighSpeed to skip the start burst and sound.
        // SetEngineMode clears it at the end of each real mode change, so it covers one
        // transition.
        get; set;
    }

    public EngineMode EngineMode
    {
        get; private set;
    }

    /// <summary>
    /// Every mode change first resets this to true, and only HighSpeed, Boost and
    /// EnteringAtmosphere then set it false and force ForcedPlayerDir to Vector2.right.
    /// </summary>
    public bool UsesPlayerDirFromInput
    {
        get; private set;
    }

    public Vector2 ForcedPlayerDir
    {
        get; private set;
    }

    /// <summary>
    /// Mirrors whether KickUpDustPTFX was last told to Play or Stop, so ActivateKickUpDust only
    /// acts on a change.
    /// </summary>
    bool IsKickingUpDust
    {
        get; set;
    }

    /// <summary>
    /// Set to 1/3 in Initiate, so dust strength falls from full at a height of 1 to zero at 4: 1 -
    /// (4 - 1) * 1/3 = 0.
    /// </summary>
    float KickUpDustDistanceMultiplier
    {
        get; set;
    }

    /// <summary>
    /// Only Stun has effects here, and any other value is just recorded until cancelled.
    /// </summary>
    AttackStatusEffect StatusCurrent
    {
        get; set;
    }

    /// <summary>
    /// Seconds of stun left, refilled to StunDuration on each stun hit and counted down by
    /// RoutineStun.
    /// </summary>
    float StatusCounter
    {
        get; set;
    }

    bool VisceraAuraOn
    {
        get; set;
    }

    bool BoMAuraOn
    {
        get; set;
    }

    /// <summary>
    /// Live instance made by EnableVisceraAura, null while the aura is off, which is why
    /// SetVisibility checks it.
    /// </summary>
    ParticleSystem VisceraAura
    {
        get; set;
    }

    /// <summary>
    /// Live instance made by EnableBoMAura, null while that aura is off.
    /// </summary>
    PooledPTFX BoMAura
    {
        get; set;
    }

    #region Setup

    /// <summary>
    /// Must run before any engine mode change: it enables input-driven direction, builds the boost
    /// looper and readies the main light.
    /// </summary>
    public void Initiate()
    {
        UsesPlayerDirFromInput = true;
        BoostSoundLooper = RunnerStage.CreateSoundLooper(EngineBoostLoopSound, transform, false, true);
        MainLight.Initiate();

        KickUpDustDistanceMultiplier = 1f / 3f;
    }

    /// <summary>
    /// Engine Types
    /// </summary>
    /// 

    public void SetEngineMode(EngineMode newEngineMode)
    {
        // Asking for the current mode does nothing at all, and a pending SuppressHighSpeedOnFX
        // stays set.
        if (EngineMode != newEngineMode)
        {
            // Defaults applied before the switch: slow skin width and input direction. The new
            // mode's branch may override them.
            Player.SkinWidth = Player.SkinWidthSlow;
            UsesPlayerDirFromInput = true;

            // Kept so the HighSpeed branch can tell where the player came from.
            EngineMode previousMode = EngineMode;

            // Shared between multiple methods
            foreach (ParticleSystem footJetFX in FootJetsPTFX)
            {
                footJetFX.Stop();
            }

            // The first switch tears down the outgoing mode's effects and flags.
            switch (EngineMode)
            {
                case EngineMode.NormalSpeed:
                    EngineNormalPTFX.Stop();
                    break;

                case EngineMode.HighSpeed:
                    EngineHighSpeedPTFX.Stop();
                break;

                case EngineMode.Boost:
                    Player.BoostAction.ActivateBoostStream(false);
                    // The boost loop fades out over 0.5s, slower than its 0.15s fade in.
                    BoostSoundLooper.FadeOut(0.5f);
                    break;

                case EngineMode.Reverse:
                    Player.IsReverseThrusting = false;
                    Player.ReverseThrustCounter = 0f;
                    break;

                default:
                    break;
            }

            EngineMode = newEngineMode;

            // The second switch starts the incoming mode's effects.
            switch (newEngineMode)
            {
                case EngineMode.NormalSpeed:
                    EngineNormalPTFX.Play();

                    foreach (ParticleSystem footJetFX in FootJetsPTFX)
                    {
                        footJetFX.Play();
                    }

                    break;

                case EngineMode.HighSpeed:
                    Player.SkinWidth = Player.SkinWidthFast;

                    foreach (ParticleSystem footJetFX in FootJetsPTFX)
                    {
                        footJetFX.Play();
                    }

                    EngineHighSpeedPTFX.Play();

                    // The start burst plays only when arriving from a mode other than Boost or
                    // NormalSpeed and not suppressed. For example, LiftOff to HighSpeed plays it,
                    // but NormalSpeed to HighSpeed or Boost to HighSpeed does not.
                    if (previousMode != EngineMode.Boost && previousMode != EngineMode.NormalSpeed && !SuppressHighSpeedOnFX)
                    {
                        EngineHighSpeedOnPTFX.Play();
                        SoundPlayer.PlaySound(HighSpeedStartSound);
                    }

                    UsesPlayerDirFromInput = false;
                    ForcedPlayerDir = Vector2.right;
                    break;

                case EngineMode.Boost:
                    Player.BoostAction.ActivateBoostStream(true);
                    Player.SkinWidth = Player.SkinWidthFast;

                    foreach (ParticleSystem footJetFX in FootJetsPTFX)
                    {
                        footJetFX.Stop();
                    }

                    BoostSoundLooper.FadeIn(0.15f);

                    EngineHighSpeedOnPTFX.Play();

                    UsesPlayerDirFromInput = false;
                    ForcedPlayerDir = Vector2.right;
                    break;

                case EngineMode.Reverse:
                    Player.IsReverseThrusting = true;
                    Player.ReverseThrustCounter = 0f;
                    break;

                case EngineMode.EnteringAtmosphere:
                    UsesPlayerDirFromInput = false;
                    ForcedPlayerDir = Vector2.right;
                    break;

                // Modes such as LiftOff and Off land here, so everything torn down above stays
                // off.
                default:
                    break;
            }

            SuppressHighSpeedOnFX = false;
        }
    }

    public void ReturnToNormalEngine()
    {
        // Only Standard and Fast are mapped, and any other flight mode leaves the engine mode
        // unchanged.
        switch (PlayerControl.FlightMode)
        {
            case FlightMode.Standard:
                SetEngineMode(EngineMode.NormalSpeed);
                break;

            case FlightMode.Fast:
                SetEngineMode(EngineMode.HighSpeed);
                break;
        }
    }

    public void TakeOff()
    {
        // LiftOff has no setup branch, so the previous mode's effects are stopped and only the
        // take-off jets and sound below play.
        SetEngineMode(EngineMode.LiftOff);

        SoundPlayer.PlaySound(TakeOffSound);

        foreach (ParticleSystem footJetFX in FootJetsTakeOffPTFX)
        {
            footJetFX.Play();
        }
    }

    public void BoostIsReady()
    {
        // The cue shows only while the player has control and auto movement is off.
        if (PlayerControl.InputOn && PlayerControl.AutoMovementMode == AutoMovmentMode.Off)
        {
            BoostReadyPTFX.Go(RunnerStage);
            SoundPlayer.PlayUISound(BoostReadySound);

            if (RunnerStage.StageType == StageType.Tutorial)
            {
                StartCoroutine(RoutineBoostReadyText());
            }
        }
    }

    /// <summary>
    /// Shows a text following the player that fades out after 1.75s of unpaused time, or sooner
    /// once fuel drops below the boost cost.
    /// </summary>
    IEnumerator RoutineBoostReadyText()
    {
        UIText boostReadyText = RunnerStage.UISystem.CreateText(
            "MSG_BoostReady",
            RunnerStage.StageCanvas.transform, Vector2.zero, new Vector2(0.5f, 0.5f), TextColourType.Red);

        boostReadyText.FollowTarget(Player.CentralPointTrans.gameObject, Vector3.up * -1.25f);
        boostReadyText.TypeText(true, delay: 3);
        boostReadyText.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;
        boostReadyText.SetColour(TextColourType.Green, true);

        float counter = 0f;
        float duration = 1.75f;
        while (counter < duration && Player.Fuel >= Player.ModuleManager.BoostFuelCost)
        {
            // The counter advances only when the stage can update, so paused time doesn't shorten
            // the message.
            if (Stage.CanUpdate)
            {
                counter += Time.deltaTime;
            }

            yield return null;
        }

        boostReadyText.FadeOut(0.15f);
    }

    public void CT_FadeOutBoost(CutsceneMessage msg)
    {
        // The cutscene message's Time is used as the fade duration.
        BoostSoundLooper.FadeOut(msg.Time);
    }

    public void EnableLight(bool com, float duration = 0f)
    {
        if (com)
        {
            MainLight.FadeInLight(duration);
        }
        else
        {
            MainLight.FadeOutLight(duration);
        }
    }

    #endregion Setup

    /// <summary>
    /// Casts down along -MainRouteUp up to KickUpDustHeightMax against terrain, with triggers
    /// included. Outside NormalSpeed, a hit moves the dust holder to the contact point and sets the
    /// rate, and a miss or NormalSpeed turns the dust off.
    /// </summary>
    public void UpdateKickUpDust()
    {
        bool kickingUpDust = false;

        // Updates rate and location
        if (EngineMode != EngineMode.NormalSpeed && Physics.Raycast(Player.Position3D, -Player.MainRouteUp, out RaycastHit raycastHit, KickUpDustHeightMax, Player.ReferenceHolder.LayerMaskTerrain, QueryTriggerInteraction.Collide))
        {
            kickingUpDust = true;
            KickUpDustHolder.transform.position = raycastHit.point;
            KickUpDustHolder.transform.rotation = transform.rotation;

            // Worked example: a hit at distance 2.5 gives 1 - 1.5/3 = 0.5 and a rate of Lerp(5,
            // 150, 0.5) = 77.5. Any distance of 1 or less clamps to 1, giving 150.
            float distanceMultiplier = Mathf.Clamp(1f - (raycastHit.distance - KickUpDustHeightMin) * KickUpDustDistanceMultiplier, 0f, 1f);
            ParticleSystem.EmissionModule emission = KickUpDustPTFX.emission;
            emission.rateOverTime = Mathf.Lerp(KickUpDustRateMin, KickUpDustRateMax, distanceMultiplier);
        }

        // Updates whether or not we should be emitting
        if (IsKickingUpDust != kickingUpDust)
        {
            ActivateKickUpDust(kickingUpDust);
        }
    }

    public void ActivateKickUpDust(bool com)
    {
        // Repeated calls with the same value are no-ops, which keeps Play from restarting the
        // system each frame.
        if (com != IsKickingUpDust)
        {
            if (com)
            {
                KickUpDustPTFX.Play();
            }
            else
            {
                KickUpDustPTFX.Stop();
            }

            IsKickingUpDust = com;
        }        
    }

    /// <summary>
    /// Only foot jets, the two engine systems, the main light and the viscera aura are toggled
    /// here. The high-speed-on burst, boost stream and BoM aura are left as they are.
    /// </summary>
    public void SetVisibility(bool isVisible)
    {
        foreach (ParticleSystem footJetFX in FootJetsPTFX)
        {
            footJetFX.gameObject.SetActive(isVisible);
        }

        EngineNormalPTFX.gameObject.SetActive(isVisible);
        EngineHighSpeedPTFX.gameObject.SetActive(isVisible);

        EnableLight(isVisible, 0.1f);

        if (VisceraAura != null)
        {
            if (isVisible)
            {
                VisceraAura.Play();
            }
            else
            {
                VisceraAura.Stop();
            }
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps force to 0..1. For force 0.5, the core size is 1.5, the light intensity
    /// 2.5, the wave size 1.325 and the pitch 1.075.
    /// </summary>
    public void UpdateCoreLight(float force)
    {        
        {
            ParticleSystem.MainModule main = CoreLight.PTFX.main;
            main.startSize = Mathf.Lerp(0.5f, 2.5f, force);
            CoreLight.DefaultIntensity = Mathf.Lerp(1f, 4f, force);

            main = CoreWavePTFX.main;
            main.startSize = Mathf.Lerp(0.8f, 1.85f, force);
        }

        // Update pitches
        float pitchMin = 0.85f, pitchMax = 1.3f;
        float pitch = Mathf.Lerp(pitchMin, pitchMax, force);

        {
            // Min and max are set equal, so each pulse plays at exactly the force-derived pitch
            // with no random spread.
            CorePulseSound.PitchMin = pitch;
            CorePulseSound.PitchMax = pitch;
        }

        // Trigger PTFX
        SoundPlayer.PlaySound(CorePulseSound);
        CoreWavePTFX.Play();

        // Light state
        if (!CoreLightOn)
        {
            CoreLightOn = true;
            CoreLight.FadeInLight(0.1f);
        }
    }

    public void SwitchOffCoreLight()
    {
        if (CoreLightOn)
        {
            CoreLight.FadeOutLight(0.1f);
            CoreLightOn = false;
        }
    }

    public void PlayHealFX()
    {
        HealedPTFX.Play();
    }

    public void InflictStatus(AttackStatusEffect statusEffect)
    {
        // A different status first cancels the current one, while a repeat Stun only refills the
        // timer below and starts no second coroutine.
        if (StatusCurrent != statusEffect)
        {
            CancelStatusEffect();
            StatusCurrent = statusEffect;

            if (StatusCurrent == AttackStatusEffect.Stun)
            {
                // Stun removes control, cancels weapon actions, plays the lose animation and
                // starts a shake that CancelStatusEffect undoes.
                Player.PlayerControl.SetPlayerControl(false);
                Player.WeaponManager.CancelAllWeaponActions();
                Player.PlayAnim(Constants.AnimationStates.Mech.SwordLockLose, 0.3f);
                Player.MeshFX.Shaker.Shake(0.15f, 0f, STUN_SHAKE_ID);

                StatusCounter = StunDuration;
                StartCoroutine(RoutineStun());
            }
        }
        else if (StatusCurrent == AttackStatusEffect.Stun)
        {
            StatusCounter = StunDuration;
        }
    }

    IEnumerator RoutineStun()
    {
        // Stops on death, on the timer reaching zero, or when another status has replaced Stun.
        while (Player.IsAlive && StatusCounter > 0f && StatusCurrent == AttackStatusEffect.Stun)
        {
            if (Stage.CanUpdate)
            {
                StatusCounter = Mathf.MoveTowards(StatusCounter, 0f, Time.deltaTime);
            }
            yield return null;
        }

        // Leftover from previous statuses if we exit a status loop but still have one going, and hence no change took effect from the renew above
        if (StatusCurrent == AttackStatusEffect.Stun)
        {
            // Skipped when another status took over, so that status is not cancelled by this old
            // routine.
            CancelStatusEffect();
        }
    }

    public void CancelStatusEffect()
    {
        // No-op for None. Only Stun has anything to restore: control, the shake and the animation
        // state.
        if (StatusCurrent != AttackStatusEffect.None)
        {
            StatusCounter = 0f;

            if (StatusCurrent == AttackStatusEffect.Stun)
            {
                Player.PlayerControl.SetPlayerControl(true);
                Player.MeshFX.Shaker.StopShake(STUN_SHAKE_ID);

                Player.RestoreAnimationState(0.2f);
            }

            StatusCurrent = AttackStatusEffect.None;
        }
    }

    #region Visceral

    public void EnableVisceraAura(bool com)
    {
        if (VisceraAuraOn != com)
        {
            if (com)
            {
                // The aura is spawned as a child at the local origin and plays straight away.
                VisceraAura = Instantiate(
                    VisceraAuraObj, transform).GetComponent<ParticleSystem>();
                VisceraAura.transform.localPosition = Vector3.zero;
                VisceraAura.transform.localEulerAngles = Vector3.zero;
                VisceraAura.Play();
            }
            else
            {
                VisceraAura.Stop();
                // The aura stops emitting first, and the object is destroyed 3s later so live
                // particles can finish.
                Destroy(VisceraAura.gameObject, 3f);
                VisceraAura = null;
            }
            VisceraAuraOn = com;
        }
    }

    public void EnableBoMAura(bool com)
    {
        if (BoMAuraOn != com)
        {
            if (com)
            {
                BoMAura = Instantiate(
                    BoMAuraObj, transform).GetComponent<PooledPTFX>();
                // The BoM aura sits 0.225 above the origin and is driven through PooledPTFX rather
                // than a raw ParticleSystem.
                BoMAura.transform.localPosition = new Vector3(0f, 0.225f, 0f);
                BoMAura.transform.localEulerAngles = Vector3.zero;
                BoMAura.Initiate(null, RunnerStage);
                BoMAura.Go(RunnerStage, false);
            }
            else
            {
                BoMAura.Stop(0.2f);
                Destroy(BoMAura.gameObject, 3f);
                BoMAura = null;
            }
            BoMAuraOn = com;
        }
    }

    #endregion Visceral

    public void PlayerDied()
    {
        // Off has no setup branch, so the engine switch only stops the current mode's effects.
        CancelStatusEffect();
        ActivateKickUpDust(false);
        SetEngineMode(EngineMode.Off);
        SwitchOffCoreLight();
    }
}
