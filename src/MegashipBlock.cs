/*
 * One destructible section of the ship. While it is in active view and allowed to act, its turrets
 * and cannons fire on two timers that cycle on their own; it can also lay mines or drop missiles
 * through a pair of hatches, and it swaps to a destroyed mesh on death. Megaship drives it through
 * Initiate, SetupForDockedMegaship, StopActions, LaunchMissiles and MegashipStartedFalling. CanAct
 * is the shared flag: clearing it ends the shooting loop and blocks mine laying. Shooting and mine
 * coroutines start each time the block enters active view, and they loop once per frame rather
 * than per fixed update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MegashipBlock : Character
{
    
    [SerializeField]
    List<SingleAxisTurretBodyPart> TurretList;
    [SerializeField]
    List<MegashipCannon> CannonList;
    /// <summary>
    /// Initiate and RoutineOpenHatch use entries 0 and 1 only, rotating them in opposite
    /// directions.
    /// </summary>
    [SerializeField]
    Transform[] HatchTransArray;
    /// <summary>
    /// The rotations at Initiate are taken as the closed pose.
    /// </summary>
    Quaternion[] HatchClosedRotArray { get; set; }
    Quaternion[] HatchOpenRotArray { get; set; }
    [SerializeField]
    Transform MineSpawnPointTrans;
    [SerializeField]
    SoundData HatchOpenSound;

    /// <summary>
    /// Changes the mine count, interval and targets, and raises the exploding parts' upward force.
    /// </summary>
    bool IsDockedMegaship { get; set; }
    [SerializeField]
    bool LaysMines;
    [SerializeField]
    GameObject MineObj;

    [SerializeField]
    GameObject MissileObj;

    [SerializeField]
    Renderer[] DestroyedRenderHideArray;
    [SerializeField]
    Transform DestroyedMesh;
    //Damage FX
    [SerializeField]
    ParticleSystem HeavyDamagePTFX;
    [SerializeField]
    PooledPTFX DestroyedPTFX;

    bool CanAct { get; set; }
    
    /// <summary>
    /// A docked block drops one mine toward each point in this array.
    /// </summary>
    [SerializeField]
    Transform[] MinePointArray;
   
    //FUNCTIONS
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        CanAct = true;

        AddPhases(new float[] { 0.35f });

        //FOR DROPPED MISSILES - set up a global current speed
        foreach (BodyPart part in BodyPartList)
        {
            // Parts get the ship's chase speed as their sideways speed.
            part.AdditionalSidewaysSpeed = Megaship.MoveSpeed;
        }

        if (HatchTransArray != null && HatchTransArray.Length != 0)
        {
            HatchClosedRotArray = new Quaternion[]
            {
                HatchTransArray[0].transform.localRotation,
                HatchTransArray[1].transform.localRotation
            };

            // Hatch 0 turns -90 degrees about its local x and hatch 1 turns +90, so the pair swing
            // apart.
            const float HATCH_OPEN_DEGREES = 90f;
            HatchOpenRotArray = new Quaternion[]
            {
                HatchTransArray[0].transform.localRotation * Quaternion.AngleAxis(-HATCH_OPEN_DEGREES, Vector3.right),
                HatchTransArray[1].transform.localRotation * Quaternion.AngleAxis(HATCH_OPEN_DEGREES, Vector3.right)
            };
        }
    }

    public void SetupForDockedMegaship()
    {
        IsDockedMegaship = true;

        if (ExplodingPartManager != null)
        {
            foreach (ExplodingPart part in ExplodingPartManager.ExplodingPartList)
            {
                // Docked blocks throw their exploding parts upward with a force between 6 and 7.
                part.UpwardForceMin = 6f;
                part.UpwardForceMax = 7f;
            }
        }
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);
        if (inView)
        {
            // Each time the block comes into view it starts a fresh shooting loop, plus a mine
            // delay if LaysMines is set.
            StartCoroutine(RoutineUpdateShooting());

            if (LaysMines)
            {
                StartCoroutine(RoutineLayMinesDelay());
            }
        }
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();
    }

    public void StopActions()
    {
        CanAct = false;

        foreach (BodyPart part in BodyPartList)
        {
            if (part != null)
            {
                part.CanAct = false;
            }
        }
    }

    IEnumerator RoutineUpdateShooting()
    {
        // Both timers run from 0 to 1 over their duration, then wrap. MoveTowards caps the value
        // at 1, so a wrap lands exactly on 0. For example, 1.1 s into a turret cycle the timer is
        // 0.5. Every living turret and cannon gets the same timer value.
        const float TURRET_DURATION_MAIN = 2.2f;
        float turretTimer = 0;

        const float CANNON_DURATION_MAIN = 3.6f;
        float cannonTimer = 0;
        
        while (IsAlive && InActiveView && CanAct)
        {
            if (Stage.CanUpdate)
            {
                turretTimer = Mathf.MoveTowards(turretTimer, 1, Time.deltaTime / TURRET_DURATION_MAIN);
                if (turretTimer >= 1)
                {
                    --turretTimer;
                }

                foreach (SingleAxisTurretBodyPart turret in TurretList)
                {
                    if (turret.IsAlive)
                    {
                        turret.UpdateShotCounter(turretTimer);
                    }
                }

                cannonTimer = Mathf.MoveTowards(cannonTimer, 1, Time.deltaTime / CANNON_DURATION_MAIN);
                if (cannonTimer >= 1)
                {
                    --cannonTimer;
                }

                foreach (MegashipCannon cannon in CannonList)
                {
                    if (cannon.IsAlive)
                    {
                        cannon.UpdateShotCounter(cannonTimer);
                    }
                }
            }

            yield return null;
        }
    }

    void OpenHatch(bool com, bool playOpenHatchSound = true)
    {
        if (playOpenHatchSound)
        {
            this.SoundPlayer.PlaySound(HatchOpenSound);
        }
        StartCoroutine(RoutineOpenHatch(com));
    }

    /// <summary>
    /// Slerps both hatches over 1 s with an in-out sine ease. If the block dies midway the loop
    /// stops and the hatches stay part-open.
    /// </summary>
    IEnumerator RoutineOpenHatch(bool open)
    {
        float openTimer = 0;
        const float openDuration = 1f;

        Quaternion[] startRotation = HatchClosedRotArray;
        Quaternion[] endRotation = HatchOpenRotArray;
        if (!open)
        {
            startRotation = HatchOpenRotArray;
            endRotation = HatchClosedRotArray;
        }

        while (openTimer < 1 && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                openTimer = Mathf.MoveTowards(openTimer, 1, Time.deltaTime / openDuration);

                float ease = Calculations.GetEaseValue(openTimer, EaseType.EaseInOutSine);
                //Perform rotation open
                for (int i = 0; i < 2; ++i)
                {
                    HatchTransArray[i].transform.localRotation = Quaternion.Slerp(startRotation[i], endRotation[i], ease);
                }
            }

            yield return null;
        }
    }

    IEnumerator RoutineLayMinesDelay()
    {
        bool hasStartedLayingMines = false;

        while (IsAlive && InActiveView && !hasStartedLayingMines && CanAct)
        {
            // Starts laying once, when the block's axis x is less than 14 ahead of the stage's
            // axis x.
            if (Stage.CanUpdate && AxisPosition.x - RunnerStage.AxisPosition.x < 14)
            {
                hasStartedLayingMines = true;
                StartCoroutine(RoutineLayMines());
            }

            yield return null;
        }
    }

    /// <summary>
    /// Opens the hatch and waits 1 s. CanAct is checked once, after that wait. An undocked block
    /// drops 3 mines 1.8 s apart, pushed along a direction of up×5.25 rotated 180 degrees about the
    /// route's forward. A docked block drops one mine per MinePointArray entry, 0.35 s apart.
    /// </summary>
    IEnumerator RoutineLayMines()
    {
        OpenHatch(true);
        yield return new WaitForSeconds(1f);

        float driftSpeed = 0;

        int mineTotal = 0;
        YieldInstruction mineInterval;
        if (!IsDockedMegaship)
        {
            mineTotal = 3;
            mineInterval = new WaitForSeconds(1.8f);
            driftSpeed = 1.5f;
        }
        else
        {
            mineTotal = MinePointArray.Length;
            mineInterval = new WaitForSeconds(0.35f);
            driftSpeed = -3f;
        }

        if (CanAct)
        {
            const float mineDegrees = 180f;

            for (int i = 0; i < mineTotal; ++i)
            {
                if (IsAlive)
                {
                    const float AxialDistance = 5.25f;

                    Vector3 dir = Quaternion.AngleAxis(mineDegrees, MainRouteForward) * (MainRouteUp * AxialDistance);

                    Mine mine = RunnerStage.SpawnEnemy(MineObj).GetComponent<Mine>();

                    if (!IsDockedMegaship)
                    {
                        mine.DropFromMegaship(MineSpawnPointTrans.transform.position, dir, driftSpeed);
                    }
                    else
                    {
                        mine.DropFromMegaship(MineSpawnPointTrans.transform.position, MinePointArray[i].transform.position);
                    }
                }
                // The interval still runs after the block dies, so timing carries on but no more
                // mines spawn.
                yield return mineInterval;
            }

            //Close hatch
            if (IsAlive)
            {
                yield return new WaitForSeconds(1.5f);
                // The hatch closes 1.5 s after the last mine interval, only if the block is still
                // alive.
                OpenHatch(false);
            }
        }
    }

    public void LaunchMissiles()
    {
        StartCoroutine(RoutineLaunchMissiles());
    }

    IEnumerator RoutineLaunchMissiles()
    {
        // No hatch sound is played for missiles, unlike mine laying.
        OpenHatch(true, false); 
        yield return new WaitForSeconds(1f);

        const int MissileTotal = 3;
        
        for(int i = 0; i < MissileTotal; ++i)
        {
            if (IsAlive)
            {
                EnemyControl obj = RunnerStage.SpawnEnemy(MissileObj);
                DroppedMissileEnemy missile = obj.GetComponent<DroppedMissileEnemy>();
                // Three missiles 1.8 s apart. The vector's second component steps -11, -9, -7
                // across them.
                missile.LaunchMissileChase(MineSpawnPointTrans, 0f, new Vector2(17f, -11f + i * 2), Vector2.zero, 5f, 120f, false);
            }

            yield return new WaitForSeconds(1.8f);
        }
    }
    
    //FOR CRASH
    public void MegashipStartedFalling()
    {
        // A living block stops its damage smoke and turns off its colliders. A destroyed block
        // stops its wreck effect.
        if (IsAlive)
        {
            HeavyDamagePTFX.Stop();
            EnableAllColliders(false);
        }
        else
        {
            DestroyedPTFX.StopPTFX();
        }
    }

    protected override void SetPhase(int phase)
    {
        base.SetPhase(phase);

        // HeavyDamagePTFX starts on phase 1; other phases add nothing here.
        switch (phase)
        {
            case 1:
                HeavyDamagePTFX.Play();
                break;
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        // Flashes white, swaps the damage smoke for the destroyed effect, explodes the parts,
        // hides the intact renderers, shows the destroyed mesh and counts toward the achievement.
        RunnerStage.CreateFlashFade(FaderColour.White, 0.5f, 0.25f);
        HeavyDamagePTFX.Stop();
        DestroyedPTFX.Go(RunnerStage, true);

        const bool ResetExplosion = false;
        ExplodeParts(damageData, ResetExplosion);

        foreach (Renderer renderer in DestroyedRenderHideArray)
        {
            ((MeshRenderer)renderer).enabled = false;
        }

        RunnerStage.AddToAchievementCounter();
        DestroyedMesh.gameObject.SetActive(true);

        BodyPartsParentDestroyed();
    }
}
