/*
 * One serializable leaping worm step: leap or wait, start and end objects, leap speed, arc,
 * underground speed, extra height, spline path, spin flag, trigger distance and sound.
 */
using UnityEngine;

[System.Serializable]
public struct LeapingWormEvent
{
    public LeapingWormEventInstruction Instruction;
    public GameObject LeapFrom;
    public GameObject LeapTo;
    public LeapingWormLeapSpeed LeapSpeed;
    public LeapingWormArcType Arc;
    public LeapingWormUndergroundSpeedType UndergroundSpeed;
    public float ExtraHeight;
    public EnemySplinePath SplinePath;
    public bool SpinDuringLeap;
    public float TriggerDistance;
    public LeapingWormSoundType SoundType;
}
