/*
 * Serializable progress kept across runs: two unlock counters and lists of the destroyers, melees,
 * auxiliaries and modules found.
 */
using System.Collections.Generic;

[System.Serializable]
public class OverallProgressData
{
    public int UnlockProgress;
    public int UnlockProgressExtra;
    public List<DestroyerType> DestroyersFound;
    public List<MeleeType> MeleesFound;
    public List<AuxiliaryType> AuxiliariesFound;
    public List<ModuleType> ModulesFound;
}
