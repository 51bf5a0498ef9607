using UnityEngine;

//Will force the threat level to either be off, to be at max or to be continuously reset (without being static)
public enum ThreatLevelTestType
{
    Off,
    ThreatAtMax,
    ThreatConstantlyAtMax
}
