/*
 * Spins a ring of lightning cables about its forward axis once it comes into view. The first entry
 * spawns LightningTotal bolts at even angles, plays particles, fades in a spin sound, and starts a
 * flicker coroutine and a physics spin coroutine, both of which run while the view lasts. Leaving
 * view stops the particles, fades the sound out and deactivates the object after one second. The
 * view radius starts at Radius + 1 and grows by 3 when the bolts spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CableLightningSpinner : RouteDependant
{
    [SerializeField]
    private int LightningTotal = 1;
    [SerializeField]
    private float SpinSpeed = 100.0f;
    [SerializeField]
    private float Radius = 3.0f;
    [SerializeField]
    private Rigidbody RB;
    [SerializeField]
    private GameObject LightningObj;
    [SerializeField]
    private float Angle;
    [SerializeField]
    private ParticleSystem PTFX;
    [SerializeField]
    private SoundData SpinSound;

    private CableLightning[] BoltArray;
    private float PrivateViewRadius { get; set; }
    protected override float ViewRadius { get { return PrivateViewRadius; } }
    private bool HasSpawned { get; set; }
    private SoundLooper SpinSoundLoop { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // For example, Radius 3 gives a view radius of 4, which becomes 7 after spawning.
        PrivateViewRadius = Radius + 1;
    }
    protected override void SetInActiveView(bool inActiveView)
    {
        if (inActiveView)
        {
            //Spawn Cablelightning
            if (!HasSpawned)
            {
                PrivateViewRadius += 3;
                HasSpawned = true;
                PTFX.Play();

                float transOffset = 0.5f;
                // The bolts are spread evenly; LightningTotal 3 gives 120°, so bolts sit at 0°,
                // 120° and 240° about local z. Each one is pushed 0.5 units from the centre along
                // the direction computed from rot - 270.
                float iteration = 360.0f / LightningTotal;
                BoltArray = new CableLightning[LightningTotal];
                for (int a = 0; a < LightningTotal; a++)
                {
                    CableLightning bolt = Instantiate(LightningObj, transform).GetComponent<CableLightning>();
                    bolt.transform.localPosition = Vector3.zero;
                    float rot = a * iteration;
                    Vector2 dir = Calculations.ConvertAngleToDirection(rot - 270);
                    bolt.transform.localEulerAngles = new Vector3(0, 0, rot);
                    bolt.transform.localPosition = dir * transOffset;
                    bolt.InitiateFromSpinner(RunnerStage, Radius);
                    BoltArray[a] = bolt;
                }
                SpinSoundLoop = RunnerStage.CreateSoundLooper(SpinSound, transform,true);
                SpinSoundLoop.FadeIn(1.0f);
                StartCoroutine(RoutineLightningFlicker());
                StartCoroutine(RoutineSpin());
            }
            return;
        }
        PTFX.Stop();
        StartCoroutine(RoutineDeath());
    }

    private IEnumerator RoutineSpin()
    {
        float angle360 = 360;
        while (IsInActiveView)
        {
            if (Stage.CanUpdate)
            {
                // Angle is kept in [0, 360): 350 + 20 becomes 10, and a negative SpinSpeed taking
                // it below 0 has 360 added.
                Angle += SpinSpeed*Time.deltaTime;
                if (Angle >= angle360)
                {
                    Angle -= angle360;
                }
                else if (Angle < 0)
                {
                    Angle += angle360;
                }
                // The rotation is applied through the rigidbody once per fixed update, since the
                // loop yields YieldFixedUpdate.
                RB.MoveRotation(Quaternion.AngleAxis(Angle, transform.forward));
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
    private IEnumerator RoutineLightningFlicker()
    {
        // The flicker period is read once from the first bolt, so at least one bolt must exist.
        // Every bolt then triggers together on each tick.
        YieldInstruction yieldFlicker = new WaitForSeconds(BoltArray[0].GetInterval);
        while (IsInActiveView)
        {
            yield return yieldFlicker;
            foreach (CableLightning bolt in BoltArray)
            {
                if (bolt != null)
                {
                    bolt.TriggerBolt();
                }
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1.00f, 0.50f, 0.00f,0.50f);
        Gizmos.DrawSphere(transform.position, 1);
    }
    private IEnumerator RoutineDeath()
    {
        SpinSoundLoop.FadeOut(1.0f);
        yield return new WaitForSeconds(1.0f);
        gameObject.SetActive(false);
    }
}
