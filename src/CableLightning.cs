/*
 * Draws a lightning bolt between two end transforms, with a capsule collider sized to the same
 * span. There are two setups. From a spinner, the bolt runs along local y from the origin to the
 * given length. From tetra drones, it spans minus to plus the radius along x, and UpdateFixed
 * moves the body each step and sets the loop's volume. Owners fire the bolt with TriggerBolt,
 * pacing it with GetInterval.
 */
using DigitalRuby.ThunderAndLightning;
using UnityEngine;

public class CableLightning : MonoBehaviour
{
    [SerializeField]
    private Rigidbody RB;
    [SerializeField]
    private CapsuleCollider CapsuleCollider;

    [SerializeField]
    private Transform BoltStartTrans;
    [SerializeField]
    private Transform BoltEndTrans;
    [SerializeField]
    private LightningBoltPrefabScript LightningBolt;
    [SerializeField]
    private SoundData LightningSound;

    private SoundLooper SoundLoop { get; set; }

    private bool IsFirstUpdate { get; set; }
    private bool CanPlaySound { get; set; }

    public void InitiateFromSpinner(RunnerStage runnerStage, float length)
    {
        LightningBolt.Camera = runnerStage.CamBase.Cam;
        BoltEndTrans.transform.localPosition = new Vector3(0,length,0);

        // The centre at half the length makes the capsule cover 0 to length; for example, length 3
        // gives centre 1.5 and height 3.
        CapsuleCollider.center = new Vector3(0, length * 0.5f, 0);
        CapsuleCollider.height = length;
    }
    public void InitiateFromTetraDrones(RunnerStage runnerStage, float radius, bool playSound)
    {
        // Interpolation stays off until the first UpdateFixed places the body directly at pos, so
        // that first placement jumps there instead of being smoothed from the spawn position.
        RB.interpolation = RigidbodyInterpolation.None;
        LightningBolt.Camera = runnerStage.CamBase.Cam;
        CanPlaySound = playSound;
        if (CanPlaySound)
        {
            SoundLoop = runnerStage.CreateSoundLooper(LightningSound, transform);
            SoundLoop.DistanceVolumeType = DistanceVolumeType.ManualDistanceVolumeValue;
            // The volume starts silent and is set from dotX on every UpdateFixed.
            SoundLoop.ManualDistanceVolume = 0.0f;
            SoundLoop.Play();
        }
        BoltStartTrans.transform.localPosition = new Vector3(-radius, 0, 0);
        BoltEndTrans.transform.localPosition = new Vector3(radius, 0, 0);

        CapsuleCollider.height = radius*2;
        IsFirstUpdate = true;
    }
    public void UpdateFixed(Vector3 pos, Quaternion rot, float dotX)
    {
        if (IsFirstUpdate)
        {
            IsFirstUpdate = false;
            transform.position = pos;
            transform.rotation = rot;
            RB.interpolation = RigidbodyInterpolation.Interpolate;
        }
        if (CanPlaySound)
        {
            // The volume fades by 0.04 per unit of positive dotX (10 gives 0.6, 25 or more gives
            // 0) and by 0.1 per unit of negative dotX (-5 gives 0.5, -10 or less gives 0).
            if (dotX > 0)
            {
                SoundLoop.ManualDistanceVolume = Mathf.Clamp(1f - dotX * 0.04f, 0f, 1f);
            }
            else
            {
                SoundLoop.ManualDistanceVolume = Mathf.Clamp(1f - dotX * -0.1f, 0f, 1f);
            }
        }
        RB.MovePosition(pos);
        RB.MoveRotation(rot);
    }

    /// <summary>
    /// Returns the minimum of the bolt's interval range.
    /// </summary>
    public float GetInterval
    {
        get
        {
            return LightningBolt.IntervalRange.Minimum;
        }
    }
    public void TriggerBolt()
    {
        LightningBolt.Trigger();
    }
}
