/*
 * Runs a drone that moves in circles around a fixed flight position, sweeps laser sights from its
 * turrets and fires a rail beam down whichever sight first finds a target. A drone with an
 * EnemyToken is placed from the token. If it does not patrol, it keeps only the turrets whose
 * first raycast is clear; if it patrols, it keeps every turret and spins about its forward axis. A
 * drone without a token becomes a Lightning drone, moved from outside through
 * LightningDroneUdpate. Detection, attack and renewed detection cycle through
 * RoutineStartDetecting, LaserSightFoundTarget and RoutineAttack, with IsAttacking blocking any
 * overlap. At death the drone either explodes or, if frozen, hands over to FrozenFallModule.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TetraDrone : Character
{
    /// <summary>
    /// DroneType starts as Basic; only Basic drones run the circular motion and spin in
    /// UpdateFixed.
    /// </summary>
    private enum TetraDroneType { Basic, Lightning }

    [SerializeField] private List<Transform> TurretList;
    [SerializeField] private CircularMotionModule CircularMotionModule;

    [SerializeField] private List<Collider> LaserIgnoreColliderList;
    [SerializeField] private ChargeUpFX ChargeUp;

    [SerializeField] private FrozenFallModule FrozenFallModule;

    /// <summary>
    /// Each turret casts a ray of up to 8 units, and a hit closer than 3.5 rules out that turret.
    /// </summary>
    private const float InitialCheckRayLengthMax = 8f;
    private const float InitialCheckRayLengthMin = 3.5f;

    protected override bool DropItemOnExplode
    {
        get
        {
            return false;
        }
    }

    private TetraDroneType DroneType { get; set; }

    private float ChargeUpTime { get; set; }

    private List<TetraLaserSight> TetraLaserSightList { get; set; }
    private bool IsAttacking { get; set; }

    private Vector3 FlightPosition { get; set; }

    private float DefaultCircularSpeed { get; set; }

    private bool Spins { get; set; }
    private int SpinDir { get; set; }
    private float SpinAngle { get; set; }
    private float SpinSpeedCurrent { get; set; }
    private const float SpinSpeedBase = 50;
    private float SpinSpeedMax { get; set; }
    private float SpinSpeedTarget { get; set; }
    private const float SpinAcc = 100;
    private const float SpinDec = 300;

    private float RotatorSpeed { get; set; }
    private float RotatorSpeedTarget { get; set; }

    private bool IsFirstUpdate { get; set; }

    /// <summary>
    /// Pairs a turret with its pooled laser sight. The sight stays null until detection pulls one
    /// and may remain null if the pull returns nothing.
    /// </summary>
    private class TetraLaserSight
    {
        public LaserBeam LaserSight;
        public Transform Turret;

        public TetraLaserSight(LaserBeam laserSight, Transform turret)
        {
            LaserSight = laserSight;
            Turret = turret;
        }
    }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        RotatorSpeed = 1;
        RotatorSpeedTarget = 1;

        // Interpolation stays off until the drone is placed, at the token below or on the first
        // lightning update, so the jump into position is not smoothed.
        RB.interpolation = RigidbodyInterpolation.None;

        // ChargeUpTime stays 0 for any difficulty not listed here.
        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                ChargeUpTime = 1.2f;
                break;
            case DifficultyType.Normal:
                ChargeUpTime = 0.9f;
                break;
            case DifficultyType.Hard:
                ChargeUpTime = 0.7f;
                break;
        }

        if (EnemyToken != null)
        {
            DefaultCircularSpeed = CircularMotionModule.GetSpeed;
            transform.position = EnemyToken.transform.position;
            transform.rotation = EnemyToken.transform.rotation;

            //Not required to setup in Update, as they never move anyway, nor does the animator have any affect on the parent's movement
            Position3D = EnemyToken.transform.position;
            FlightPosition = EnemyToken.transform.position;
            PersonalUp = EnemyToken.transform.up;
            PersonalRight = EnemyToken.transform.right;
            PersonalForward = EnemyToken.transform.forward;

            RB.interpolation = RigidbodyInterpolation.Interpolate;

            CircularMotionModule.EnableCircularMotion(1, 0.5f);

            ChargeUp.BaseInitiate(RunnerStage);
            // Token offset sets the starting phase as a fraction of a turn; for example, 0.25
            // gives 90 degrees.
            CircularMotionModule.SetAngle(EnemyToken.UniversalTimerOffset * 360);


            TetraLaserSightList = new List<TetraLaserSight>();

            if (EnemyToken.Patrols == false)
            {
                foreach (Transform turret in TurretList)
                {
                    bool makeAdd = true;

                    RaycastHit hit;
                    if (Physics.Raycast(
                        FlightPosition,
                        turret.transform.forward,
                        out hit,
                        InitialCheckRayLengthMax,
                        RunnerStage.ReferenceHolder.LayerMaskTerrainEnemy))
                    {
                        // A turret is dropped if its ray hits the EnemyOnlyCollision layer
                        // anywhere within 8 units, or any other layer closer than 3.5. Example: a
                        // wall at 5 keeps the turret, but a wall at 2 drops it.
                        if (
                        //layer 21: super shield detector
                        (hit.collider.gameObject.layer != Constants.Layers.EnemyOnlyCollision &&
                        hit.distance < InitialCheckRayLengthMin)
                        ||
                        hit.collider.gameObject.layer == Constants.Layers.EnemyOnlyCollision
                        )
                        {
                            makeAdd = false;
                        }
                    }

                    if (makeAdd)
                    {
                        TetraLaserSightList.Add(new TetraLaserSight(null, turret));
                    }
                }
            }
            else
            {
                Spins = true;

                // Sign of the token's z scale sets the spin direction.
                if (EnemyToken.transform.localScale.z > 0)
                {
                    SpinDir = 1;
                }
                else
                {
                    SpinDir = -1;
                }

                // Signed top speed. Example: a multiplier of 1.2 with SpinDir -1 gives -60 degrees
                // per second.
                SpinSpeedMax = SpinSpeedBase * EnemyToken.SpeedMultiplier * SpinDir;
                SpinSpeedTarget = SpinSpeedMax;


                // Spin begins at full speed with no ramp-up.
                SpinSpeedCurrent = SpinSpeedTarget;
                foreach (Transform turret in TurretList)
                {
                    TetraLaserSightList.Add(new TetraLaserSight(null, turret));
                }


                SpinAngle = EnemyToken.UniversalTimerOffset * 360;
            }

            StartDetecting();
        }
        else
        {
            DroneType = TetraDroneType.Lightning;
            IsFirstUpdate = true;
            // The drone is parked far off until the first LightningDroneUdpate moves it.
            transform.position = new Vector3(0, 10000, 0);

        }

        
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        if (RotatorSpeed != RotatorSpeedTarget)
        {
            // IdleSpeed eases at 3 per second. Example: going from 1 to 3 takes about two thirds
            // of a second.
            RotatorSpeed = Mathf.MoveTowards(RotatorSpeed, RotatorSpeedTarget, Time.deltaTime * 3);
            Animator.SetFloat("IdleSpeed", RotatorSpeed);
        }
    }

    public override void UpdateFixed()
    {
        if (DroneType == TetraDroneType.Basic)
        {
            // The circular offset is added to the fixed flight position each physics step, so the
            // drone never drifts from that centre.
            Position3D = FlightPosition + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);
            RB.MovePosition(Position3D);


            if (Spins)
            {

                // A target above 1 uses the acceleration rate of 100 per second; anything else,
                // including 0 and any negative target from SpinDir -1, uses 300 per second.
                if (SpinSpeedTarget > 1)
                {
                    SpinSpeedCurrent = Mathf.MoveTowards(SpinSpeedCurrent, SpinSpeedTarget, Time.deltaTime * SpinAcc);
                }
                else
                {
                    SpinSpeedCurrent = Mathf.MoveTowards(SpinSpeedCurrent, SpinSpeedTarget, Time.deltaTime * SpinDec);
                }

                SpinAngle += SpinSpeedCurrent * Time.deltaTime;

                // Wraps the angle back into 0 to 360 in the direction of spin, correcting by at
                // most one turn per step.
                if (SpinSpeedCurrent > 0)
                {
                    if (SpinAngle >= 360)
                    {
                        SpinAngle -= 360;
                    }
                }
                else
                {
                    if (SpinAngle < 0)
                    {
                        SpinAngle += 360;
                    }
                }

                Rotation = Quaternion.AngleAxis(SpinAngle, PersonalForward);

                RB.MoveRotation(Rotation);
            }
        }
    }

    private void StartDetecting()
    {
        StartCoroutine(RoutineStartDetecting());
    }

    private IEnumerator RoutineStartDetecting()
    {
        // Pulls one sight per kept turret and fires it. The found-target callback is only hooked
        // up after 0.35 seconds of updatable time, and never if the drone dies first.
        foreach (TetraLaserSight tetraLaser in TetraLaserSightList)
        {
            tetraLaser.LaserSight = RunnerStage.ProjectilePoolDictionary[PooledProjectileType.LaserSight].PullLaser();
            if (tetraLaser.LaserSight != null)
            {
                tetraLaser.LaserSight.Fire(tetraLaser.Turret, 0, false, false, 0, LaserIgnoreColliderList);
            }
        }

        float counter = 0;

        while (IsAlive && counter < 0.35f)
        {
            if (Stage.CanUpdate)
            {
                counter += Time.deltaTime;
            }
            yield return null;
        }

        if (IsAlive)
        {
            foreach (TetraLaserSight tetraLaser in TetraLaserSightList)
            {
                if (tetraLaser.LaserSight != null)
                {
                    tetraLaser.LaserSight.LaserSightFoundTargetFunction = LaserSightFoundTarget;
                }
            }
        }
    }

    /// <summary>
    /// Falls back to the first entry when no match is found, so the list must not be empty.
    /// </summary>
    private TetraLaserSight GetTetraLaser(LaserBeam laserSight)
    {
        foreach (TetraLaserSight tetraLaser in TetraLaserSightList)
        {
            if (tetraLaser.LaserSight == laserSight)
            {
                return tetraLaser;
            }
        }

        return TetraLaserSightList[0];
    }

    private void LaserSightFoundTarget(LaserBeam laserSight)
    {
        // Runs once per attack: IsAttacking blocks re-entry, and the sight's own callback is
        // cleared. The other sights are stopped, the spin target drops to 0, circular motion slows
        // to 0 over 1.25, and the rotator speeds up to 3.
        if (IsAttacking == false && IsAlive)
        {
            laserSight.LaserSightFoundTargetFunction = null;

            TetraLaserSight laserTetra = GetTetraLaser(laserSight);
            foreach (TetraLaserSight tetraLaser in TetraLaserSightList)
            {
                //stop all other laser sights
                if (laserSight != tetraLaser.LaserSight && tetraLaser.LaserSight != null)
                {
                    tetraLaser.LaserSight.Stop();
                }
            }

            SpinSpeedTarget = 0;
            CircularMotionModule.ChangeSpeed(0, 1.25f);
            RotatorSpeedTarget = 3;

            IsAttacking = true;
            StartCoroutine(RoutineAttack(laserTetra));
        }
    }

    /// <summary>
    /// States: 0 charges for ChargeUpTime and then fires the rail beam, 1 restores circular speed
    /// after 0.15, and 2 restores spin after 0.4 and starts detecting again. Counter resets between
    /// states. Example, Normal: beam at 0.9 seconds, motion resumes at 1.05, detection restarts at
    /// 1.45.
    /// </summary>
    private IEnumerator RoutineAttack(TetraLaserSight tetraLaserSight)
    {
        int state = 0;
        float counter = 0;


        // The charge-up effect is moved onto the firing turret so it plays at that muzzle.
        ChargeUp.transform.SetParent(tetraLaserSight.Turret);
        ChargeUp.transform.localPosition = Vector3.zero;
        ChargeUp.transform.localEulerAngles = Vector3.zero;
        ChargeUp.Play();

        if (tetraLaserSight.LaserSight != null)
        {
            // The sight is widened while charging.
            tetraLaserSight.LaserSight.BeamRadiusMultiplier = 1.8f;
        }

        while (IsAlive && state < 3)
        {
            if (Stage.CanUpdate)
            {
                counter += Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (counter >= ChargeUpTime)
                        {
                            ChargeUp.Stop();

                            if (tetraLaserSight.LaserSight != null)
                            {
                                tetraLaserSight.LaserSight.Stop();
                            }
                            RunnerStage.FirePooledLaserBeam(PooledProjectileType.TetraDroneRailBeam, tetraLaserSight.Turret, 1, true, false, 0, LaserIgnoreColliderList);

                            RotatorSpeedTarget = 1;

                            counter = 0;
                            state++;
                        }
                        break;
                    case 1:
                        if (counter >= 0.15f)
                        {
                            CircularMotionModule.ChangeSpeed(DefaultCircularSpeed, 1); //After wait

                            counter = 0;
                            state++;
                        }
                        break;
                    case 2:
                        if (counter >= 0.4f)
                        {
                            SpinSpeedTarget = SpinSpeedMax;

                            // Clearing IsAttacking before StartDetecting lets the fresh sights
                            // trigger a new attack.
                            IsAttacking = false;
                            StartDetecting();
                            counter = 0;
                            state++;
                        }
                        break;


                }
            }
            yield return null;
        }

        // Stopped again after the loop to cover a death partway through the charge.
        ChargeUp.Stop();
    }

    #region Lightning drone method
    public void LightningDroneUdpate(Vector3 pos, Quaternion rot)
    {
        Position3D = pos;
        Rotation = rot;

        RB.MovePosition(pos);
        RB.MoveRotation(rot);

        // The first call snaps the transform and then turns on interpolation, so the drone does
        // not glide in from its parked spot.
        if (IsFirstUpdate)
        {
            transform.position = pos;
            transform.rotation = rot;
            IsFirstUpdate = false;
            RB.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }
    #endregion

    public override void Freeze(bool freeze)
    {
        base.Freeze(freeze);

        if (freeze)
        {
            // A frozen drone drops to zero HP.
            HP = 0;
        }
    }

    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();

        if (TetraLaserSightList != null)
        {
            foreach (TetraLaserSight tetraLaser in TetraLaserSightList)
            {
                if (tetraLaser.LaserSight != null)
                {
                    tetraLaser.LaserSight.Stop();
                }
            }
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        bool continuesOnWithFall = false;

        // The frozen state is checked and switched to FrozenFall before the base death action
        // runs.
        if (BurnHandler.BurnState == BurnStateType.Frozen)
        {
            BurnHandler.BurnState = BurnStateType.FrozenFall;
            continuesOnWithFall = true;
        }


        base.RunDeathAction(damageData);

        MeshFX.StopDamageFlash();
        Animator.enabled = false;

        DropItem(CentralPoint);


        // If not frozen, the drone explodes, throws parts and is destroyed. If frozen, its control
        // is switched off and FrozenFallModule takes over using the damage that froze it.
        if (continuesOnWithFall == false)
        {
            Explode();
            ExplodingPartManager.Explode(RunnerStage, CentralPoint, damageData, false);

            Destroy(gameObject);
        }
        else
        {
            EnemyControl.Activate(false);
            FrozenFallModule.Go(BurnHandler.BurnOrFreezeTriggerDamageData);
        }

    }

    public override void FrozenExplosion()
    {
        // When called, it clears the burn state, throws exploding parts from the centre and
        // destroys the drone.
        BurnHandler.BurnState = BurnStateType.Off;

        ExplodingPartManager.Explode(RunnerStage, CentralPoint);

        Destroy(gameObject);
    }
}
