/*
 * Handles one blaster on a beam rail, and its other methods depend on state created in Initiate.
 * Initiate builds a turret child, a private LaserBeam instance and a charge-up particle effect
 * parented to the turret. StartChargeUp plays the particles and takes a pooled laser sight from
 * the stage. Fire, Stop and RemoveBeam each end the charge-up and the sight, then fire, stop or
 * remove the main beam.
 */
using UnityEngine;

public class BeamRailBlaster : MonoBehaviour
{
    private LaserBeam Beam { get; set; }
    private RunnerStage RunnerStage { get; set; }
    private GameObject Turret { get; set; }
    private ParticleSystem ChargeUpPTFX { get; set; }
    private LaserBeam LaserSight { get; set; }

    public void Initiate(RunnerStage runnerStage, BeamRailBase beamRail)
    {
        RunnerStage = runnerStage;
        
        Turret = new GameObject("Turret");
        Turret.transform.SetParent(transform);
        // The turret is turned 270° about x and lifted 1.1 local units, and both the main beam and
        // the laser sight are emitted from its transform.
        Turret.transform.localEulerAngles = new Vector3(270,0,0);
        Turret.transform.localPosition = new Vector3(0, 1.1f, 0);

        Beam = Instantiate(beamRail.BeamObj).GetComponent<LaserBeam>();
        Beam.Initiate(runnerStage, AttackerType.Neutral);
        // The beam's damage is doubled when NewGameCurrent is above zero. This acts on this
        // blaster's own instantiated beam, once per Initiate call.
        if (RunnerStage.CurrentGameData.NewGameCurrent > 0 && Beam.DamageCollider != null){
            Beam.DamageCollider.Damage *= 2;
        }
        ChargeUpPTFX = Instantiate(beamRail.ChargeUpObj, Turret.transform).GetComponent<ParticleSystem>();
        ChargeUpPTFX.transform.localPosition = new Vector3(0,0,0.2f);
        ChargeUpPTFX.transform.localEulerAngles = Vector3.zero;
    }
    public void StartChargeUp()
    {
        ChargeUpPTFX.Play();
        // The sight reference is kept so that Fire, Stop and RemoveBeam can end it, and each of
        // them checks it for null first.
        LaserSight = RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, Turret.transform);
    }
    public void Fire(bool playSound)
    {
        ChargeUpPTFX.Stop();
        if (LaserSight != null)
        {
            LaserSight.Stop();
        }
        Beam.Fire(Turret.transform, 1,playSound);
    }
    public void Stop()
    {
        ChargeUpPTFX.Stop();
        if (LaserSight != null)
        {
            LaserSight.Stop();
        }
        Beam.Stop();
    }
    public void RemoveBeam()
    {
        ChargeUpPTFX.Stop();
        if (LaserSight != null)
        {
            LaserSight.Stop();
        }
        Beam.Remove();
    }
}
