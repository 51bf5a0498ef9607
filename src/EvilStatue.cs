/*
 * Aims two laser turrets on a statue at the player once the run comes within range. The first
 * entry into view instantiates two beams and fixes the route's forward and right directions. Each
 * entry into view plays the eye glow and starts RoutineUpdate's state machine: a random start-up
 * delay, waiting for range, a 0.8 s charge-up, then firing while the aim point chases the player
 * and the beams trace a widening oval. The machine ends when the view is lost, CanFire is cleared
 * or the run passes 12 units beyond the statue, and then the beams stop. When the route becomes
 * inactive, the beams are removed 2 s later.
 */
using System.Collections;
using UnityEngine;

public class EvilStatue : RouteDependant
{
    [SerializeField]
    private bool CanFire = true;
    [SerializeField]
    private GameObject LaserBeamObj;
    [SerializeField]
    private UniversalTimer LaserAngleTimer;
    [SerializeField][Range(0.0f, 1.0f)]
    private float LaserAngleTimeOffset;
    [SerializeField]
    private Transform[] TurretArray;
    [SerializeField]
    private Transform AttackCentreTrans;
    [SerializeField]
    private ParticleSystem[] EyeGlowPTFXArray;
    [SerializeField]
    private ParticleSystem[] EyeChargeUpPTFXArray;
    [SerializeField]
    private float BeamSpacingRadius = 1.25f;
    [SerializeField]
    private Vector2 LaserOvalElipse;
    [SerializeField]
    private float LaserOvalRadius;

    private bool HasComeIntoViewForTheFirstTime { get; set; }
    private LaserBeam[] LaserBeamArray { get; set; }
    private Vector3 PersonalForward { get; set; }
    private Vector3 PersonalRight { get; set; }
    private int[] DirInverter { get; set; }
    private float[] AngleOffsetArray { get; set; }

    /// <summary>
    /// The view radius is fixed at 16 units.
    /// </summary>
    protected override float ViewRadius { get { return 16.0f; } }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
    }
    protected override void SetInActiveView(bool inActiveView)
    {
        if (inActiveView)
        {
            if (!HasComeIntoViewForTheFirstTime)
            {
                HasComeIntoViewForTheFirstTime = true;
                DirInverter = new int[] { 1, -1 };
                AngleOffsetArray = new float[] { 0.0f, 0.25f };
                // The route directions are captured once, so later aiming uses this frame of
                // reference.
                PersonalForward = RunnerStage.MainRouteData.ForwardDir;
                PersonalRight = RunnerStage.MainRouteData.RightDir;
                LaserBeamArray = new LaserBeam[2];
                for (int a = 0; a < LaserBeamArray.Length; a++)
                {
                    LaserBeamArray[a] = Instantiate(LaserBeamObj).GetComponent<LaserBeam>();
                    LaserBeamArray[a].Initiate(RunnerStage,AttackerType.Neutral);
                }
            }

            foreach (ParticleSystem PTFX in EyeGlowPTFXArray)
            {
                PTFX.Play();
            }
            StartCoroutine(RoutineUpdate());
            return;
        }
        foreach (ParticleSystem PTFX in EyeGlowPTFXArray)
        {
            PTFX.Stop();
        }
    }
    private IEnumerator RoutineUpdate()
    {
        float timer = 0.0f;
        int state = 0;
        // The attack centre is projected into route axis space, with x along the route's right
        // direction and y along world up; z is left at 0.
        Vector3 axisPos = new Vector3(Vector3.Dot(PersonalRight, AttackCentreTrans.transform.position), Vector3.Dot(Vector3.up, AttackCentreTrans.transform.position));
        float attackDistanceRadius = 9.0f;
        float finishDistanceRadius = -12.0f;
        Vector3 attackAxis = Vector3.zero;
        Vector3 vel = Vector3.zero;
        float expansion = 0;
        // A random delay of up to 0.4 s keeps neighbouring statues from starting in lockstep.
        float startUpDuration = Random.Range(0.0f,0.4f);
        // States run 0 for the start-up delay, 1 for waiting for range, 2 for charge-up and 3 for
        // firing. Reaching 4 ends the loop.
        while (IsInActiveView && CanFire && state < 4)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        timer += Time.deltaTime;
                        if (timer >= startUpDuration)
                        {
                            timer = 0.0f;
                            state++;
                        }
                        break;
                    case 1:
                        // distanceAway is the statue's x minus the run's x. An attack starts while
                        // it lies in [-12, 9); for example, 5 starts the charge-up, while -13
                        // skips straight to state 4.
                        float distanceAway = axisPos.x - RunnerStage.AxisPosition.x;
                        if (distanceAway < attackDistanceRadius && distanceAway >= finishDistanceRadius)
                        {
                            state++;
                            // The aim starts 2 units below the attack centre.
                            attackAxis = axisPos - Vector3.up * 2;
                            ActivateEyeChargeUpFX(true);
                        }
                        else if (distanceAway < finishDistanceRadius)
                        {
                            state = 4;
                        }
                        break;
                    case 2:
                        timer += Time.deltaTime;
                        if (timer >= 0.80f)
                        {
                            state++;
                            ActivateEyeChargeUpFX(false);
                            LookAtTarget(attackAxis, 0);
                            int directionIndex = 0;
                            bool playSound = true;
                            // Only the first beam plays its sound, so the pair makes one sound.
                            foreach (LaserBeam beam in LaserBeamArray)
                            {
                                if (directionIndex == 1)
                                {
                                    playSound = false;
                                }
                                beam.Fire(TurretArray[directionIndex], 1, playSound);
                                directionIndex += 1;
                            }
                        }
                        break;
                    case 3:
                        // expansion rises from 0 to 1 over 1.5 s and scales the oval radius, so
                        // the beams start together and spread out.
                        expansion = Mathf.MoveTowards(expansion, 1, Time.deltaTime / 1.5f);
                        // The steering velocity eases toward a speed of 3.3 aimed at the player,
                        // changing by at most 2.5 per second. The camera's axis velocity is also
                        // added so the aim keeps pace with the run.
                        Vector3 dir = Calculations.GetDirBetween2Vectors(attackAxis, RunnerStage.Player.AxisPosition) * 3.30f;
                        vel = Vector3.MoveTowards(vel, dir, Time.deltaTime * 2.50f);

                        attackAxis += (RunnerStage.CameraAxisVelocity + vel) * Time.deltaTime;
                        LookAtTarget(attackAxis, expansion);

                        if ((axisPos.x - RunnerStage.AxisPosition.x) < finishDistanceRadius)
                        {
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
        // This also runs when the loop ends through CanFire or loss of view, so any charge-up and
        // beams still active are stopped.
        ActivateEyeChargeUpFX(false);
        foreach (LaserBeam beam in LaserBeamArray)
        {
            beam.Stop();
        }
    }
    private void ActivateEyeChargeUpFX(bool com)
    {
        foreach (ParticleSystem PTFX in EyeChargeUpPTFXArray)
        {
            if (com)
            {
                PTFX.Play();
            }
            else
            {
                PTFX.Stop();
            }
        }
    }
    /// <summary>
    /// Each turret gets a point on the oval whose angle comes from LaserAngleTimer. The two
    /// per-turret offsets of 0 and 0.25 keep the beams a quarter turn (90°) apart. The axis point
    /// is turned back into world space using right, up and the run's current z along forward. It is
    /// then shifted sideways by BeamSpacingRadius, with one turret going each way through
    /// DirInverter. Only two turrets can be handled, since the offset and inverter arrays have two
    /// entries each.
    /// </summary>
    private void LookAtTarget(Vector3 attackAxis, float expansion)
    {
        int directionIndex = 0;
        foreach (Transform turret in TurretArray)
        {
            Vector3 s = Calculations.GetPointAroundOval(LaserOvalRadius*expansion, LaserAngleTimer.GetCounterFromOffset(AngleOffsetArray[directionIndex] + LaserAngleTimeOffset) * 360,LaserOvalElipse);
            Vector3 axisAttackPos = attackAxis + s;
            Vector3 attackPos = axisAttackPos.x * PersonalRight + axisAttackPos.y * Vector3.up + RunnerStage.AxisPosition.z * PersonalForward + PersonalRight * BeamSpacingRadius * DirInverter[directionIndex];
            Vector3 there = Calculations.GetDirBetween2Vectors(turret.transform.position, attackPos);
            turret.transform.rotation = Quaternion.LookRotation(there);
            directionIndex += 1;
        }
    }
    protected override void BecameInActiveRoute(bool inActiveRoute, bool isInstant)
    {
        base.BecameInActiveRoute(inActiveRoute, isInstant);
        if (!inActiveRoute)
        {
            StartCoroutine(RoutineRemoveBeams());
        }
    }
    /// <summary>
    /// After the 2 s wait, the beams are removed and the array is cleared, so a later call does
    /// nothing.
    /// </summary>
    private IEnumerator RoutineRemoveBeams()
    {
        yield return new WaitForSeconds(2.0f);
        if (LaserBeamArray != null)
        {
            for (int a = 0; a < LaserBeamArray.Length; a++)
            {
                LaserBeamArray[a].Remove();
            }
        }
        LaserBeamArray = null;
    }

    public void ET_Stop()
    {
        CanFire = false;
    }
    /// <summary>
    /// Firing restarts only if the statue is in view; otherwise the next entry into view starts
    /// RoutineUpdate.
    /// </summary>
    public void ET_Go()
    {
        CanFire = true;
        if (IsInActiveView)
        {
            StartCoroutine(RoutineUpdate());
        }
    }
}
