/*
 * Runs a checkpoint pad placed from a LandingPadToken. Initiate copies the token's pose, hides the
 * trail and warp-ring effects, subscribes to the insert input and starts the emission animation; a
 * per-frame detection loop also starts unless the pad is the current checkpoint. That loop lights
 * the pad when it scrolls into camera view, sets InRangeOfPlayer, whose setter calls
 * PlayerBecameInRange, and shuts the pad down once it has passed out of view. The first in-range
 * pass activates and saves the checkpoint; later passes show a land prompt, and InsertPressed then
 * lands the player or opens the equipment menu. Melee hits can destroy the pad.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class LandingPad : Entity
{
    /// <summary>
    /// Camera-space thresholds compared with RunnerStage.GetDotToCamera. For pads along X, the pad
    /// counts as in view once x exceeds -9 and as gone once x exceeds 8. Tokens flagged IsOnYAxis
    /// use the Up and Down values against y the same way.
    /// </summary>
    public const float OutOfRangeDistanceL_X = -9f;
    public const float OutOfRangeDistanceR_X = 8f;
    public const float OutOfRangeDistanceUp_Y = -4.5f;
    public const float OutOfRangeDistanceDown_Y = 6f;

    #region //SERIALIZED FIELDS
    [SerializeField] MeshRenderer MeshRenderer;
    [SerializeField] MeshFilter MeshFilter;
    [SerializeField] Mesh DestroyedMesh;
    [SerializeField] Collider BaseCollider;
    [SerializeField] Texture[] IlluminationTextureArray;
    [SerializeField] ParticleSystem InactivePTFX;
    [SerializeField] ParticleSystem InactivePTFXTrails;
    [SerializeField] ParticleSystem ActivationPTFX;
    [SerializeField] ParticleSystem WarpRingPTFX;
    [SerializeField] ParticleSystemRenderer WarpRingPTFXRenderer;
    [SerializeField] Transform LandingPointTrans;
    [SerializeField] PooledPTFX DestroyedPTFX;
    [SerializeField] PooledPTFX DamagedPTFX;
    [SerializeField] SoundData ActivateSound;
    [SerializeField] SoundData HumSound;
    [SerializeField] GameObject VigorOrbObj;
    [SerializeField] Transform VigorOrbSpawnPointTrans;
    [SerializeField] Transform ExplodingPartsHolder;
    [SerializeField] Transform SkeletonBitsHolder;
    [SerializeField] FlickeringLight FlameLight;
    [SerializeField] Color SwordEmissionColourOn;
    [SerializeField] Color SwordEmissionColourOff;
    [SerializeField] Renderer SwordRenderer;
    #endregion //SERIALIZED FIELDS


    /// <summary>
    /// Tracks the requested flame state so ActivateFlame can skip repeated requests and never
    /// starts a second fade in the same direction.
    /// </summary>
    bool FlameLightOn { get; set; }

    /// <summary>
    /// Backing field for InRangeOfPlayer. PlayerBecameInRange writes it directly so that it can
    /// reset without calling itself again.
    /// </summary>
    bool _InRange;

    public LandingPadToken LandingPadToken { get; set; }

    public Function StartLandingFunction { get; set; }

    GameSaver GameSaver { get { return RunnerStage.GameSaver; } }

    Player Player { get { return RunnerStage.Player; } }
    PlayerControl PlayerControl { get { return Player.PlayerControl; } }
    bool InRangeOfPlayer //Doesn't exactly align with HasComeIntoRangeForTheFirstTime - this gets switched off while actually on a LandingPad
    {
        get { return _InRange; }
        // Calls PlayerBecameInRange only when the value actually changes, so the detection loop
        // can assign it every frame without repeating activation or prompt work.
        set
        {
            if (value != _InRange)
            {
                _InRange = value;
                PlayerBecameInRange(value);
            }
        }
    }

    bool HasComeIntoRangeForTheFirstTime { get; set; } = false;
    /// <summary>
    /// Full trail lifetime read from the particle asset in Initiate. RoutineTrailWidth fades
    /// between 0 and this value.
    /// </summary>
    float TrailLifetimeBase { get; set; }
    /// <summary>
    /// Tint colour of the warp ring as authored. Its alpha is the fade-in target of
    /// RoutineFadeWarpRings.
    /// </summary>
    Color WarpRingColourBase { get; set; }


    public LandingPadState LPState { get; private set; } = LandingPadState.Inactive;

    /// <summary>
    /// Routines started by these names can be stopped by the same names, which is how the trail
    /// fade cancels an earlier run before restarting.
    /// </summary>
    const string ROUTINE_UPDATE_ANIMATION = "RoutineUpdateAnimation";
    const string ROUTINE_TRAIL_WIDTH = "RoutineTrailWidth";
    const string ROUTINE_FADE_WARPRINGS = "RoutineFadeWarpRings";

    UIImage TextBackground { get; set; }
    /// <summary>
    /// Slot indices into the two-element FloatingText array. The land prompt also owns
    /// TextBackground.
    /// </summary>
    const int TEXT_ID_LAND = 0;
    const int TEXT_ID_NOTIFICATION = 1;
    UIText[] FloatingText { get; set; }
    const float ActivationTextOffsetY = -2f;

    /// <summary>
    /// Loop condition of RoutinePlayerDetection. Clearing it ends the loop on its next pass.
    /// </summary>
    public bool CanDetectPlayer { get; set; }

    public void Initiate(RunnerStage runnerStage, LandingPadToken landingPadToken)
    {
        FlameLight.Initiate();
        Initiate(runnerStage);


        // One slot per text id, so each kind of floating text has at most one live instance.
        FloatingText = new UIText[2];


        SwordRenderer.materials[1].SetColor("_EmissionColor", SwordEmissionColourOff); //Turn off sword illumination (probably already off)

        LandingPadToken = landingPadToken;
        LandingPadToken.IsActive = true;
        //Pos
        transform.position = landingPadToken.transform.position;
        transform.rotation = landingPadToken.transform.rotation;

        // The trail lifetime is zeroed so the trails stay invisible until CameIntoRange fades them
        // in towards the stored base value.
        ParticleSystem.TrailModule trails = InactivePTFXTrails.trails;
        TrailLifetimeBase = trails.lifetime.constant;
        trails.lifetime = 0f;  //init values for particle lifetime before movement activation during container entrance sequence

        WarpRingColourBase = WarpRingPTFXRenderer.material.GetColor("_TintColor");
        // The ring alpha starts at 0 for the same reason. The fade later reads the current alpha
        // as its starting point.
        Color col = WarpRingColourBase;
        col.a = 0f;
        WarpRingPTFXRenderer.material.SetColor("_TintColor", col);

        PlayerControl.PressedInsertEvent += InsertPressed;

        StartCoroutine(ROUTINE_UPDATE_ANIMATION);

        // The current checkpoint gets no detection loop and is marked as already seen, so it never
        // runs the came-into-view lighting.
        if (!LandingPadToken.IsCurrentCheckpoint)
        {
            StartCoroutine(RoutinePlayerDetection());
        }
        else
        {
            HasComeIntoRangeForTheFirstTime = true;

        }

        // When checkpoints cannot be destroyed, the pad becomes plain terrain at once instead of
        // after it leaves view.
        if (!Stage.CanDestroyCheckpoints)
        {
            Solidify();
        }

    }

    /// <summary>
    /// Cycles the emission map every 0.45 s while the pad is alive. With 3 textures the frame index
    /// goes 1, 2, 0, 1, so index 0 is first shown on the third tick.
    /// </summary>
    IEnumerator RoutineUpdateAnimation()
    {
        YieldInstruction yieldFrameInterval = new WaitForSeconds(.45f);
        int frame = 0;
        while (IsAlive)
        {
            yield return yieldFrameInterval;

            if (++frame == IlluminationTextureArray.Length) frame = 0;
            MeshRenderer.material.SetTexture("_EmissionMap", IlluminationTextureArray[frame]);
        }
    }

    /// <summary>
    /// Range box in the pad's frame, taken from GetDotToPlayer: |x| &lt; 1.5 and 0.1 &lt; y &lt; 7.
    /// For example, (1.0, 3.0) is in range, while (2.0, 3.0) and (0.5, 0.05) are not.
    /// </summary>
    IEnumerator RoutinePlayerDetection()
    {        
        CanDetectPlayer = true;
        float xRange = 1.5f;
        float yRangeMax = 7f;
        float yRangeMin = 0.1f;

        while (CanDetectPlayer)
        {
            if ( Stage.CanUpdate)
            {
                //In range of Player
                if (HasComeIntoRangeForTheFirstTime)
                {

                    // Player range is only tested once the pad has been seen and only while it is
                    // Inactive or Active. Used, StartedOn and Destroyed pads ignore the player
                    // here.
                    if (LPState == LandingPadState.Inactive || LPState == LandingPadState.Active)
                    {
                        Vector2 modPos = RunnerStage.GetDotToPlayer(transform.position, transform.right, transform.up);


                        if (Mathf.Abs(modPos.x) < xRange && modPos.y < yRangeMax && modPos.y > yRangeMin)
                        {
                            InRangeOfPlayer = true;
                        }
                        else
                        {
                            InRangeOfPlayer = false;
                        }
                    }
                }

                //Out of Sight
                Vector2 modPos_2 = RunnerStage.GetDotToCamera(transform.position);
                if (!LandingPadToken.IsOnYAxis)
                {

                    // Coming into view runs once, because CameIntoRange sets the flag this test
                    // checks. Going out of view ends the loop through WentOutOfRange clearing
                    // CanDetectPlayer.
                    if (!HasComeIntoRangeForTheFirstTime && modPos_2.x > OutOfRangeDistanceL_X) //came into view
                    {
                        CameIntoRange();
                    }
                    if (modPos_2.x > OutOfRangeDistanceR_X) //went out of view
                    {
                        WentOutOfRange();                      
                    }

                }
                else  //DISPLACED TO THE SIDE ALONG Y AXIS
                {
                    if (!HasComeIntoRangeForTheFirstTime && modPos_2.y > OutOfRangeDistanceUp_Y) //came into view
                    {
                        CameIntoRange();
                    }
                    if (modPos_2.y > OutOfRangeDistanceDown_Y) //went out of view
                    {
                        WentOutOfRange();
                    }
                }
            }
            // Runs every frame, including frames where Stage.CanUpdate is false and the checks are
            // skipped.
            UpdateNonFixed();
            yield return null;

        }

        //Reset inRange in case it's still on (ie it's been deleted while "InRange" is true).
        InRangeOfPlayer = false;
    }




    /// <summary>
    /// Marks the pad as seen, lights the flame over 0.15 s, and restarts the trail fade so it grows
    /// from 0 to full.
    /// </summary>
    void CameIntoRange()
    {
        HasComeIntoRangeForTheFirstTime = true;
        ActivateFlame(true, .15f);
        InactivePTFX.Play();
        StopCoroutine(ROUTINE_TRAIL_WIDTH);
        StartCoroutine(ROUTINE_TRAIL_WIDTH, true);
    }


    /// <summary>
    /// Over 0.35 s of updating time, appear raises the lifetime from 0 to TrailLifetimeBase and the
    /// reverse lowers it to 0. At 60 fps each step adds about 0.048 to timer, so it takes about 21
    /// frames. The timer freezes while Stage.CanUpdate is false.
    /// </summary>
    IEnumerator RoutineTrailWidth(bool appear)
    {
        const float duration = .35f;
        float timer = 0f;
        ParticleSystem.TrailModule trailRenderer = InactivePTFXTrails.trails;

        if (appear)
        {
            trailRenderer.lifetime = 0f;
        }
        else
        {
            trailRenderer.lifetime = TrailLifetimeBase;
        }

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float modTimer = timer;
                if (!appear) modTimer = 1 - timer;
                trailRenderer.lifetime = Mathf.Lerp(0f, TrailLifetimeBase, modTimer);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Ends detection and fades out the rings, trails and flame. RoutineCheckForOutOfView then
    /// turns the pad into terrain once it is past the right threshold.
    /// </summary>
    void WentOutOfRange()
    {
        StartCoroutine(ROUTINE_FADE_WARPRINGS, false);
        CanDetectPlayer = false;
        StopInactivePTFX();
        ActivateFlame(false, .50f);
        StartCoroutine(RoutineCheckForOutOfView());
    }



    void StopInactivePTFX()
    {
        InactivePTFX.Stop();
        StopCoroutine(ROUTINE_TRAIL_WIDTH);
        StartCoroutine(ROUTINE_TRAIL_WIDTH, false);
    }

    /// <summary>
    /// Polls each frame until the pad is past OutOfRangeDistanceR_X or dies, then calls Solidify
    /// once.
    /// </summary>
    IEnumerator RoutineCheckForOutOfView()
    {
        bool inView = true;

        while (inView && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                Vector2 modPos = RunnerStage.GetDotToCamera(transform.position);
                if (modPos.x > OutOfRangeDistanceR_X)
                {
                    Solidify();
                    inView = false;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Waits half a second after landing before the warp rings fade out.
    /// </summary>
    IEnumerator RoutineLandedOnDelay()
    {
        yield return new WaitForSeconds(.5f);
        StartCoroutine(ROUTINE_FADE_WARPRINGS, false);
    }


    /// <summary>
    /// A true value either activates an Inactive pad or shows the land prompt on an Active one. A
    /// false value only removes the prompt.
    /// </summary>
    void PlayerBecameInRange(bool com)
    {        
        if (com)
        {
            switch (LPState)
            {
                case LandingPadState.Inactive:
                    LPState = LandingPadState.Active;
                    Player.TouchedLandingPad();
                    StopInactivePTFX();
                    ActivationPTFX.Play();
                    RunnerStage.SoundPlayer.PlaySound(ActivateSound);
                    RunnerStage.ShakeCamera(.1f, .2f);
                    RunnerStage.CamStage.CamFX.BloomExplosion(new BloomExplosionData(14f, 7f, .1f, .3f, .4f, BloomColourType.Green));
                    // Records this pad as the current checkpoint before the snapshot, so outside
                    // the tutorial the save below includes it.
                    CurrentGameData.CheckpointCurrent = LandingPadToken.Id;

                    if (!LandingPadToken.LandingBlocked) StartCoroutine(ROUTINE_FADE_WARPRINGS, true);

                    if (Stage.StageType != StageType.Tutorial)
                    {
                        CurrentGameData.GameData = GameSaver.GetGameDataSnapshot(false);
                        GameSaver.SavePreparedGameData(CurrentGameData.GameData);
                    }

                    UIText txt = CreateFloatingText(TEXT_ID_NOTIFICATION, RunnerStage.XMLReader.GetText("CP_Activated"), ActivationTextOffsetY);
                    txt.gameObject.name = "Checkpoint Activated Text";
                    txt.SetColour(TextColourType.Orange, true);
                    // Clears the flag without the setter. While the player is still inside the
                    // box, the next detection pass sets it true again, and with the state now
                    // Active that shows the land prompt.
                    _InRange = false;
          
                    break;

                case LandingPadState.Active:
                    if (!LandingPadToken.LandingBlocked)
                    {
                        TMPro.TMP_SpriteAsset spriteAsset = null;

                        bool isStick = false;
                        // isStick is true for keyboard or mouse and selects the separator used to
                        // join the input label to the prompt text.
                        Rewired.Controller activeC = RunnerStage.InputManager.GetActiveController(Rewired.ControllerType.Custom, false);
                        if (activeC != null)
                        {
                            if (activeC.type == Rewired.ControllerType.Keyboard || activeC.type == Rewired.ControllerType.Mouse) isStick = true;
                        }

                        string str = RunnerStage.InputManager.GetStrForInputOnActiveController(Constants.Input.ActionId.Checkpoint, out spriteAsset);
                        // With no label for the checkpoint action, no prompt is shown.
                        if (str != null)
                        {

                            string fullStr = null;
                            if (!isStick)
                            {
                                fullStr = str + "  " + RunnerStage.XMLReader.GetText("CP_Land");
                            }

                            else fullStr = str + ": " + RunnerStage.XMLReader.GetText("CP_Land");
                            CreateFloatingText(TEXT_ID_LAND, fullStr, 1.7f, spriteAsset);
                        }
                    }
                    break;


            }

        }
        else
        {
            RemoveFloatingText(TEXT_ID_LAND);
        }
    }

    void InsertPressed()
    {
        // Presses only count while the player is in range. Detection stops on any such press, even
        // when LandingBlocked leaves the switch below with nothing to do.
        if (InRangeOfPlayer)
        {
            CanDetectPlayer = false;

            //to land on the pad
            switch (LPState)
            {
                case LandingPadState.Active:
                    if (!LandingPadToken.LandingBlocked) //not blocked, then land on pad and commence action
                    {
                        // The landing path marks the pad Used and solid, so neither detection nor
                        // a later press can land again.
                        Player.PlayerControl.LandOnLandingPad(this);
                        StartCoroutine(RoutineLandedOnDelay());

                        RunnerStage.FocusOnLandingPad(LandingPadToken);
                        LPState = LandingPadState.Used;
                        Solidify();
                        StartLandingFunction?.Invoke();  
                    }

                    break;

                // Reached through RoutineLandingPadStart: the pad the stage starts on opens the
                // equipment menu instead of landing.
                case LandingPadState.StartedOn:
                    RunnerStage.CreateEquipmentMenuOnLandingPad();
                    RemoveFloatingText(TEXT_ID_LAND);
                    LPState = LandingPadState.Used;
                    Solidify();
                    break;

            }

        }
    }
    /// <summary>
    /// Moves the first hit collider's object to the Terrain layer, or with false to
    /// DestructibleTerrainEnemy. TutorialRestore_2 uses the false form.
    /// </summary>
    void Solidify(bool com = true)
    {
        if (com)
        {
            HitColliders[0].gameObject.layer = Constants.Layers.Terrain;
        }
        else
        {
            HitColliders[0].gameObject.layer = Constants.Layers.DestructibleTerrainEnemy;
        }
    }

    /// <summary>
    /// Fades the ring tint alpha from its current value to the base alpha, or to 0 when fading out,
    /// over 0.35 s. Starting from the current alpha lets an interrupted fade continue without a
    /// jump.
    /// </summary>
    IEnumerator RoutineFadeWarpRings(bool fadeIn)
    {
        if (fadeIn) WarpRingPTFX.Play();
        else WarpRingPTFX.Stop();

        const float duration = .35f;
        float timer = 0f;

        Color colour = WarpRingColourBase;
        float alphaStart = WarpRingPTFXRenderer.material.GetColor("_TintColor").a;
        float alphaEnd = WarpRingColourBase.a;
        colour.a = alphaStart;

        if (!fadeIn)
        {
            alphaEnd = 0f;
        }


        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                colour.a = Mathf.Lerp(alphaStart, alphaEnd, timer);
                WarpRingPTFXRenderer.material.SetColor("_TintColor", colour);
            }
            yield return null;
        }


    }
    #region FLOATING TEXT

    /// <summary>
    /// Replaces any text already in this id's slot. The land prompt gets a 250x60 background that
    /// follows the pad. Notifications shrink from a 4.5x3 scale to normal in 0.2 s and are removed
    /// after 2 s.
    /// </summary>
    UIText CreateFloatingText(int id, string str, float offsetY, TMPro.TMP_SpriteAsset spriteAsset = null)
    {
        RemoveFloatingText(id);


        float textFadeInDuration = .2f;

        Vector2 anchor = new Vector2(.5f, .5f);
        Vector3 floatingPos = Vector3.up * offsetY;

        if (id == TEXT_ID_LAND)
        {
            TextBackground = RunnerStage.UISystem.CreateTextBackground(RunnerStage.StageCanvas.transform, Vector2.zero,
                anchor, new Vector2(250f, 60f));
            TextBackground.FollowTarget(CentralPointTrans.gameObject, floatingPos);
        }

        UIText text = RunnerStage.UISystem.CreateText("", RunnerStage.StageCanvas.transform, Vector2.zero, anchor, TextColourType.Red);
        text.FollowTarget(CentralPointTrans.gameObject, floatingPos); ;
        text.TextMesh.spriteAsset = spriteAsset; 
        text.TextMesh.text = str;
        text.SetFontSize(FontSizeType.Large);
        text.FadeIn(textFadeInDuration);
        

        if (id == TEXT_ID_NOTIFICATION)
        {

            text.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;

            text.Grow(new Vector2(4.5f, 3f), new Vector2(1f, 1f), textFadeInDuration, EaseType.Linear);

            FontSizeType fontSize = FontSizeType.Large;
            LanguageType currentLanguage = RunnerStage.CurrentGameData.LanguageCurrent;
            // Russian and German use a slightly smaller font size.
            if (currentLanguage == LanguageType.Russian || currentLanguage == LanguageType.German)
            {
                fontSize = FontSizeType.BetweenNormalAndLarge;
            }
            text.SetFontSize(fontSize);

            

            StartCoroutine(RoutineRemoveFloatingText(id, text, 2));
        }
        else //TEXT ID LAND
        {
            FontSizeType fontSize = FontSizeType.Large;
            LanguageType currentLanguage = RunnerStage.CurrentGameData.LanguageCurrent;
            if (currentLanguage == LanguageType.Russian || currentLanguage == LanguageType.German)
            {
                fontSize = FontSizeType.BetweenNormalAndLarge;
            }
            text.SetFontSize(fontSize);
        }

        FloatingText[id] = text;
        return text;
    }

    /// <summary>
    /// Waits holdDuration seconds and then clears the slot for id.
    /// </summary>
    IEnumerator RoutineRemoveFloatingText(int id, UIText text, float holdDuration)
    {
        yield return new WaitForSeconds(holdDuration);
        if (text != null) RemoveFloatingText(id);
    }

    /// <summary>
    /// Fades the text out over 0.2 s and empties its slot, and for the land prompt also its
    /// background. An empty slot is a no-op.
    /// </summary>
    void RemoveFloatingText(int id)
    {
        if (FloatingText[id] != null)
        {
            FloatingText[id].Fade(0f, .2f,true, true);
            FloatingText[id] = null;

            if (id == TEXT_ID_LAND && TextBackground != null)
            {
                TextBackground.Fade(0f, .2f, true, true);
                TextBackground = null;
            }
        }
    }
    #endregion

    /// <summary>
    /// Used for the pad the run starts on: it lights the flame with no fade and shortly sends the
    /// player into the menu or off the pad.
    /// </summary>
    public void LandingPadStart()
    {
        LPState = LandingPadState.StartedOn;
        ActivateFlame(true, 0f);
        StartCoroutine(RoutineLandingPadStart());
    }

    IEnumerator RoutineLandingPadStart()
    {
        yield return new WaitForSeconds(.35f);

        if (!LandingPadToken.LandingBlocked)
        {
            // With the state StartedOn, the setter's PlayerBecameInRange call matches no case, and
            // InsertPressed then takes the StartedOn branch to open the equipment menu.
            InRangeOfPlayer = true;
            InsertPressed();
        }
        else
        {
            // A blocked pad gives no menu: it is marked Used and solid and the player takes off.
            LPState = LandingPadState.Used;
            Solidify();
            ActivateFlame(false, .5f);
            RunnerStage.Player.PlayerControl.TakeOffFromLandingPad();
        }
    }

    /// <summary>
    /// Sets the pad up as used and solid with no detection and no trails.
    /// </summary>
    public void SetupForTutorial()
    {
        LPState = LandingPadState.Used;
        CanDetectPlayer = false;
        Solidify();
        StopInactivePTFX();
    }
    /// <summary>
    /// Returns the pad to Inactive with detection and idle particles running again.
    /// </summary>
    public void TutorialRestore_1()
    {
        LPState = LandingPadState.Inactive;
        StartCoroutine(RoutinePlayerDetection());
        InactivePTFX.Play();
    }
    public void TutorialRestore_2()
    {
        Solidify(false);
    }

    public void TakeOffFromLandingPad()
    {
        ActivateFlame(false, .4f);
    }

    /// <summary>
    /// A zero duration sets the sword emission at once. Otherwise RoutineChangeSwordColour lerps it
    /// over the same duration as the light fade.
    /// </summary>
    void ActivateFlame(bool com, float duration)
    {
        if (FlameLightOn != com)
        {
            FlameLightOn = com;
            if (com) FlameLight.FadeInLight(duration);
            else FlameLight.FadeOutLight(duration);

            if (duration > 0f)
            {
                StartCoroutine(RoutineChangeSwordColour(com, duration));
            }
            else
            {
                if (com)
                    SwordRenderer.materials[1].SetColor("_EmissionColor", SwordEmissionColourOn);
                else
                    SwordRenderer.materials[1].SetColor("_EmissionColor", SwordEmissionColourOff);
            }

        }
    }

    /// <summary>
    /// Lerps the sword's second material emission between the off and on colours, in the direction
    /// given by com.
    /// </summary>
    IEnumerator RoutineChangeSwordColour(bool com, float duration)
    {
        float timer = 0f;

        Color startColour = SwordEmissionColourOff;
        Color endColour = SwordEmissionColourOn;
        if (!com)
        {
            startColour = SwordEmissionColourOn;
            endColour = SwordEmissionColourOff;
        }

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                Color newCol = Color.Lerp(startColour, endColour, timer);
                SwordRenderer.materials[1].SetColor("_EmissionColor", newCol);
            }
            yield return null;
        }


    }
    #region DAMAGE AND DEATH

    /// <summary>
    /// Any positive damage becomes 1 for melee and 0 for anything else. Zero or negative damage
    /// passes through unchanged, so a melee hit of 25 still removes only 1.
    /// </summary>
    public override HitResultType Hit(DamageData damageData)
    {
        if (damageData.FinalDamage > 0)
        {
            //anything except melee does no damage        
            if (damageData.AttackType == AttackType.Melee)
                damageData.FinalDamage = 1;
            else
                damageData.FinalDamage = 0;
        }
       
        return base.Hit(damageData);
    }

    protected override DamageData DamageTaken(DamageData damageData)
    {
        DamagedPTFX.transform.position = damageData.HitPoint;
        // Points the damage particles back against the hit direction at the hit point.
        DamagedPTFX.transform.rotation = Quaternion.LookRotation(-damageData.HitDir3D);
        DamagedPTFX.Go(RunnerStage, true);

        return base.DamageTaken(damageData);
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        // Counts the kill, swaps in the wrecked look, awards 1 blood metal, saves outside the
        // tutorial, and shuts down detection and effects.
        base.RunDeathAction(damageData);

        CurrentGameData.CheckpointsDestroyed++;

        SkeletonBitsHolder.gameObject.SetActive(false);

        UIText txt = CreateFloatingText(TEXT_ID_NOTIFICATION, RunnerStage.XMLReader.GetText("CP_Destroyed"), ActivationTextOffsetY);
        txt.gameObject.name = "Checkpoint Destroyed Text";
        txt.SetColour(TextColourType.Red, true);
        txt.Shake(new ShakeInstruction(15f, .35f, false, true));

        LPState = LandingPadState.Destroyed;

        RunnerStage.CurrentGameData.GainBloodMetalWithoutThreatIncrease(1);
        if (Stage.StageType != StageType.Tutorial)
            GameSaver.SavePreparedGameData(CurrentGameData.GameData);

        //Vigor orb
        EnergyOrb orb = Instantiate(VigorOrbObj, VigorOrbSpawnPointTrans.transform.position, Quaternion.identity).GetComponent<EnergyOrb>();
        orb.Initiate(null, RunnerStage);
        orb.Go(transform.position, Quaternion.identity, Vector3.up * 2.5f, null, false, FindScreenType.Off, false, ItemMovementType.Static, 0);

        ExplodingPartsHolder.gameObject.SetActive(true);

        ExplodingPartManager.Explode(RunnerStage, transform.position, damageData, false);
        
        MeshFilter.mesh = DestroyedMesh;

        // Clearing range first removes any land prompt through the setter.
        InRangeOfPlayer = false;
        CanDetectPlayer = false;
        StartCoroutine(ROUTINE_FADE_WARPRINGS, false);
        StopInactivePTFX();
        DestroyedPTFX.Go(RunnerStage, true);

        ActivateFlame(false, .4f);

        StartCoroutine(ROUTINE_UPDATE_ANIMATION);
        // Leaves the emission on the last texture of the array.
        MeshRenderer.material.SetTexture("_EmissionMap", IlluminationTextureArray[IlluminationTextureArray.Length - 1]);


    }
    #endregion
}
