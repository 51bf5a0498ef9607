/*
 * Runs a sword lock between two lockers: a contest over one force value, raised by attack presses,
 * that drives both lockers, the camera and the mood until one side wins. LockSwords saves the
 * mood, forces the cinematic camera onto the lockers' midpoint and starts two coroutines that
 * share IsLocked and PlayerForce. RoutineInput updates the force and picks the winner.
 * RoutineSwordLock reads it every fixed step, and UpdateSurfaceCollision nudges the centre away
 * from surfaces and screen edges. Initiate must run before any lock.
 */
using UnityEngine;

using System.Collections;

public class SwordLockManager : MonoBehaviour
{
    [SerializeField] private GameObject SwordLockSparkObj;

    [SerializeField] private SoundData LockEngageSound;
    [SerializeField] private SoundData SwordScrapeSound;

    [SerializeField] private GameObject LockReleaseObj;
    [SerializeField] private SoundData LockReleaseSound;

    [SerializeField] private Mood SwordLockMood;

    [SerializeField] private PooledPTFX SwordLockAreaFX;
    
    /// <summary>
    /// Mood active when the lock began; restored at release.
    /// </summary>
    private Mood PreviousMood { get; set; }

    private RunnerStage RunnerStage { get; set; }
    private CamMotionModule CM { get { return RunnerStage.CamStage.CinematicModule; } }

    /// <summary>
    /// Camera focus point: LockCentreBase shifted along RightDir by the smoothed force each step;
    /// the release object also spawns here.
    /// </summary>
    public Vector3 LockCentre { get; set; }
    /// <summary>
    /// Midpoint captured at start and moved only by UpdateSurfaceCollision, so LockCentre can be
    /// rebuilt from it every step without drift.
    /// </summary>
    private Vector3 LockCentreBase { get; set; }
    /// <summary>
    /// swordLocker1's share, kept within 0..1 by MoveTowards; the two values handed to the lockers
    /// always sum to 1.
    /// </summary>
    private float PlayerForce { get; set; }

    /// <summary>
    /// Set in LockSwords and cleared only by RoutineInput; clearing it ends the RoutineSwordLock
    /// loop.
    /// </summary>
    private bool IsLocked { get; set; }
    
    private Vector3 RightDir
    {
        get
        {
            return RunnerStage.MainRouteData.RightDir;
        }
    }

    private Vector3 UpDir
    {
        get
        {
            return RunnerStage.MainRouteData.UpDir;
        }
    }

    private Vector3 ForwardDir
    {
        get
        {
            return RunnerStage.MainRouteData.ForwardDir;
        }
    }

    private float ScreenSizeHalfX { get; set; }
    
    public void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
        SwordLockAreaFX.gameObject.SetActive(false);
        SwordLockMood.Initiate(RunnerStage.MoodManager, RunnerStage);
    }
    
    public void LockSwords(SwordLocker swordLocker1, SwordLocker swordLocker2, SwordLockerChallenge challengeRating)
    {
        // swordLocker1, whose share grows with presses, starts at 0.225 against 0.775.
        PlayerForce = 0.225f;   //Player asset 1

        RunnerStage.SoundPlayer.PlaySound(LockEngageSound);
        
        ScreenSizeHalfX = RunnerStage.ScreenController.ScreenRect.width * 0.5f;
        IsLocked = true;

        // Midpoint of the two lockers, e.g. positions 2 and 6 on one axis give 4.
        LockCentre = swordLocker1.Parent.Position3D + (swordLocker2.Parent.Position3D - swordLocker1.Parent.Position3D) * 0.5f;

        PreviousMood = RunnerStage.MoodManager.MoodCurrent;
        // Copying the light rotation keeps the light direction unchanged while the mood blends.
        SwordLockMood.MainLightRotation = PreviousMood.MainLightRotation;

        RunnerStage.ShakeCamera(0.7f, 0.2f);

        // The camera is snapped to depth 5.5, the route rotation and the midpoint focus before its
        // weight shifts over 0.7 s, the same time as the mood blend.
        CM.ForceDepth(5.5f);
        CM.ForceRotation(RunnerStage.MainRouteData.Rotation);
        CM.ForcePosition(CM.GetPositionFromFocusPoint(LockCentre));
        RunnerStage.CamStage.ShiftWeightToCinematicCam(true, 0.7f);
        RunnerStage.MoodManager.ChangeMoodTimed(PreviousMood, SwordLockMood, 0.7f);

        swordLocker1.StartSwordLock(this, PlayerForce);     //Player asset 2
        swordLocker2.StartSwordLock(this, 1f - PlayerForce);

        // RoutineInput decides the outcome; RoutineSwordLock follows PlayerForce until IsLocked
        // drops.
        StartCoroutine(RoutineSwordLock(swordLocker1, swordLocker2));
        StartCoroutine(RoutineInput(swordLocker1, swordLocker2, challengeRating));
    }

    private IEnumerator RoutineSwordLock(SwordLocker swordLocker1, SwordLocker swordLocker2)
    {
        const float swordLockBoxLengthBottom = 1f;

        const float swordLockBoxLengthOffsetRight = 0.5f;
        const float swordLockBoxLengthRight = 2.0f;

        float swordLockBoxPaddingRight = swordLockBoxLengthBottom * 0.5f;

        float swordLockBoxHeight = 1f;

        float swordLockBoxDepthLeft = 1f;                   //Player asset 3b

        float swordLockBoxDepthRight = 1f;

        int posDirLeft = swordLocker1.Parent.FacingDir;
        
        // One box per locker, mirrored along RightDir by posDirLeft. With padding and offset both
        // 0.5, the fourth argument reduces to twice CollisionRadius, e.g. radius 0.4 gives 0.8.
        // The last argument is half of (radius, height, depth).
        BoxCollisionDetectionData[] collisionDataArray = new BoxCollisionDetectionData[]
        {
            new BoxCollisionDetectionData(
                    RightDir * posDirLeft * swordLockBoxLengthOffsetRight, 
                    RightDir * -posDirLeft, 
                    Vector3.right * -posDirLeft, 
                    swordLocker1.Parent.CollisionRadius * swordLockBoxLengthRight - swordLockBoxPaddingRight + swordLockBoxLengthOffsetRight, 
                    new Vector3(swordLocker1.Parent.CollisionRadius, swordLockBoxHeight, swordLockBoxDepthLeft) * 0.5f),
            
            new BoxCollisionDetectionData(
                    RightDir * posDirLeft * -swordLockBoxLengthOffsetRight, 
                    RightDir * posDirLeft, 
                    Vector3.right * posDirLeft, 
                    swordLocker2.Parent.CollisionRadius * swordLockBoxLengthRight - swordLockBoxPaddingRight + swordLockBoxLengthOffsetRight, 
                    new Vector3(swordLocker2.Parent.CollisionRadius, swordLockBoxHeight, swordLockBoxDepthRight) * 0.5f)
        };
        
        //SCREENSHAKE
        float vibrationTime = 0;
        float vibrationDuration = 0.03f;
        float vibrationTarget = 1;
        float vibrationVolume = 0.021f;
        string shakeID = "SWORD_LOCK";
        
        // The ID lets this shake be stopped when the lock ends.
        RunnerStage.ShakeCamera(0.035f, 0, shakeID);

        SoundLooper swordScrapeLoop = RunnerStage.CreateSoundLooper(SwordScrapeSound, transform, useDistanceVolume: true);
        swordScrapeLoop.FadeIn(0.1f);
        
        PooledPTFX swordLockSpark = Instantiate(SwordLockSparkObj).GetComponent<PooledPTFX>();
        swordLockSpark.Initiate(null, RunnerStage);
        
        //CAMERA MOVE
        float newPlayerForce = 0;

        float camYawAngleLimit = 35;
        float camSideOffsetLimit = 0.5f;
        
        float playerForceFollow = PlayerForce;
        float playerForceFollowVelocity = 0f;

        LockCentreBase = LockCentre;
        float lockOffsetLimit = 1f;

        float fovMin = 35f;
        float fovMax = 55f;

        float depthMin = 5.5f;
        float depthMax = 2;

        int facingDir = swordLocker1.Parent.FacingDir;

        //EFFECTS
        SwordLockAreaFX.transform.position = LockCentre;
        SwordLockAreaFX.transform.rotation = RunnerStage.MainRouteData.Rotation;
        SwordLockAreaFX.gameObject.SetActive(true);

        bool swordLockStartedPlaying = false;
        
        while (IsLocked)
        {
            if (Stage.CanUpdate)
            {
                swordLockSpark.transform.position = Vector3.Lerp(swordLocker1.MeleeWeapon.CentralPointTrans.position, swordLocker2.MeleeWeapon.CentralPointTrans.position, 0.5f);

                // The spark starts on the first updating step, after it has been moved to the
                // weapons' midpoint.
                if (swordLockStartedPlaying == false)
                {
                    swordLockSpark.Go(RunnerStage, playSound: true);
                    swordLockStartedPlaying = true;
                }
                
                //SCREENSHAKE
                vibrationTime = Mathf.MoveTowards(vibrationTime, vibrationTarget, Time.deltaTime / vibrationDuration);

                if (Mathf.Approximately(vibrationTime, vibrationTarget))
                {
                    vibrationTarget = -vibrationTarget;
                }
                
                float vibrationThisFrame = vibrationVolume * vibrationTime;
                
                swordLocker1.UpdateFixed(PlayerForce + vibrationThisFrame);    //Player asset 4
                swordLocker2.UpdateFixed(1f - PlayerForce - vibrationThisFrame);

                //CAMERA MOVE
                playerForceFollow = Mathf.SmoothDamp(playerForceFollow, PlayerForce, ref playerForceFollowVelocity, 0.5f);

                newPlayerForce = Mathf.Lerp(-1, 1, playerForceFollow);
        
                LockCentre = LockCentreBase + RightDir * lockOffsetLimit * newPlayerForce * facingDir;
                
                //Surface collision push
                UpdateSurfaceCollision(swordLocker1, swordLocker2, collisionDataArray);
                
                //cam yaw
                float yawAngleCurrent = newPlayerForce * camYawAngleLimit * facingDir;
                
                CM.ForceDepth(Mathf.Lerp(depthMin, depthMax, playerForceFollow));

                CM.ForceRotation(RunnerStage.MainRouteData.Rotation * Quaternion.AngleAxis(yawAngleCurrent, UpDir));
                CM.ForcePosition(CM.GetPositionFromFocusPoint(LockCentre + newPlayerForce * RightDir * camSideOffsetLimit * facingDir));
                CM.ForceFOV(Mathf.Lerp(fovMin, fovMax, playerForceFollow));

                //EFFECTS
                SwordLockAreaFX.transform.position = LockCentreBase;
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
        
        // Teardown runs once the loop sees IsLocked false; the delayed Destroy calls leave time
        // for the 0.1 s fade and the 0.2 s spark stop.
        RunnerStage.StopCameraShake(shakeID);

        swordLockSpark.Stop(0.2f);
        swordScrapeLoop.FadeOut(0.1f);
        
        Destroy(swordScrapeLoop.gameObject, 0.5f);
        Destroy(swordLockSpark.gameObject, 3);

        //EFFECTS
        SwordLockAreaFX.gameObject.SetActive(false);
    }

    private void UpdateSurfaceCollision(SwordLocker swordLocker1, SwordLocker swordLocker2, BoxCollisionDetectionData[] collisionDataArray)
    {
        RaycastHit hit;
        
        Quaternion currentQuat = RunnerStage.MainRouteData.Rotation;

        // i picks the locker for each box, 0 for swordLocker1 and 1 for swordLocker2, so the array
        // order must match.
        int i = 0;
        foreach (BoxCollisionDetectionData collisionData in collisionDataArray)
        {
            Vector3 lockerPos = Vector3.zero;
            
            switch (i)
            {
                case 0:
                    lockerPos = swordLocker1.Parent.Position3D;
                    break;
            
                case 1:
                    lockerPos = swordLocker2.Parent.Position3D;
                    break;
            }
            
            bool hitSurface = false;
            
            // Casts along the box's direction with the route rotation against terrain, player and
            // enemy layers, ignoring triggers.
            if (Physics.BoxCast(lockerPos + collisionData.OriginOffset, collisionData.BoxSize, collisionData.RayDir, out hit, currentQuat, collisionData.RayLength, RunnerStage.ReferenceHolder.LayerMaskTerrainPlayerAndEnemy, QueryTriggerInteraction.Ignore))
            {
                // The centre is pushed back by the unused cast length, e.g. length 0.8 hitting at
                // 0.3 moves it 0.5 opposite RayDir.
                LockCentreBase -= collisionData.RayDir * (collisionData.RayLength - hit.distance);
                
                hitSurface = true;
            }

            if (!hitSurface)
            {
                const float edge = 2;
                const float lockOffsetLimit = 1f;

                // Signed x distance tested against ±(ScreenSizeHalfX − 2). With ScreenSizeHalfX 8,
                // below −6 moves the base +RightDir and above 6 moves it −RightDir, at 1 unit per
                // second.
                float distFromAxis = -(RightDir * (RunnerStage.CamRouteData.CamExtensionData.ScreenPercentXCentre - RunnerStage.CamRouteData.CamExtensionData.ScreenXCentre) +
                                      (RunnerStage.AxisPosition - RunnerStage.GetAxisPos(lockerPos, UpDir, RightDir)))
                    .x;

                if (distFromAxis < -ScreenSizeHalfX + edge)
                {
                    LockCentreBase += RightDir * lockOffsetLimit * Time.deltaTime;
                }
                else if (distFromAxis > ScreenSizeHalfX - edge)
                {
                    LockCentreBase -= RightDir * lockOffsetLimit * Time.deltaTime;
                }
            }
            
            i++;
        }
    }
    
    //INPUT
    private IEnumerator RoutineInput(SwordLocker swordLocker1, SwordLocker swordLocker2, SwordLockerChallenge challengeRating)
    {
        PlayerInputManager inputManager = RunnerStage.InputManager;

        float forcePerPress = 0.053f;
        
        float forceLossMax = 0f;
        float forceLossMin = 0f;
        
        // The challenge sets a decay range per second, interpolated by PlayerForce so a bigger
        // lead decays faster. For example, Easy at 0.225 gives 0.06 + 0.16 × 0.225 ≈ 0.096.
        switch (challengeRating)
        {
            case SwordLockerChallenge.Easy:
                forceLossMax = 0.22f;
                forceLossMin = 0.06f;
                break;
            
            case SwordLockerChallenge.Medium:
                forceLossMax = 0.25f;
                forceLossMin = 0.075f;
                break;
        
            case SwordLockerChallenge.Hard:
                forceLossMax = 0.28f;
                forceLossMin = 0.09f;
                break;
        }
        
        // Starting at the 0.04 s threshold lets the first press count at once; later presses need
        // 0.04 s since the last accepted one.
        float counter = 0.04f;
        int winner = 0;
        
        while (IsLocked && winner == 0)
        {
            if (Stage.CanUpdate)
            {
                float forceLoss = Mathf.Lerp(forceLossMin, forceLossMax, PlayerForce);
                PlayerForce = Mathf.MoveTowards(PlayerForce, 0f, forceLoss * Time.deltaTime);
                
                counter += Time.deltaTime;

                if (counter >= 0.04f && inputManager.AttackWasPressed)
                {
                    PlayerForce = Mathf.MoveTowards(PlayerForce, 1f, forcePerPress);
                    counter = 0;
                }

                // Reaching 0.95 wins for swordLocker1; MoveTowards lands exactly on 0, so
                // Approximately catches a loss. From 0.225, ignoring decay, a win needs 14 presses
                // (0.725 / 0.053 ≈ 13.7).
                if (PlayerForce >= 0.95f)
                {
                    winner = 1;
                }
                else if (Mathf.Approximately(PlayerForce, 0))
                {
                    winner = 2;
                }
            }

            yield return null;
        }

        // RoutineSwordLock leaves its loop on its next step; the camera and mood blend back over
        // 1.25 s.
        IsLocked = false;
        
        Instantiate(LockReleaseObj, LockCentre, Quaternion.LookRotation(RightDir));
        RunnerStage.CreateFlashFade(FaderColour.White, 0.5f, 0.125f);

        RunnerStage.CamStage.ShiftWeightToCinematicCam(false, 1.25f);
        RunnerStage.MoodManager.ChangeMoodTimed(SwordLockMood, PreviousMood, 1.25f);
        
        RunnerStage.SoundPlayer.PlaySound(LockReleaseSound);
        RunnerStage.ShakeCamera(0.15f, 0.25f);

        // Winner 2 (force at 0) makes swordLocker2 win.
        if (winner == 1)
        {
            swordLocker1.Win();
            swordLocker2.Lose();
        }
        else
        {
            swordLocker1.Lose();
            swordLocker2.Win();
        }
    }
}
