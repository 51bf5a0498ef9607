/*
 * Pairs a module's base data with an owned flag and builds its name and description codes from the
 * module type, as MOD_<type> and MOD_<type>_DES.
 */
using UnityEngine;

public class ModuleData
{
    public ModuleBaseData BaseData;
    public bool Owned;

    public ModuleType ModuleType
    {
        get
        {
            return BaseData.ModuleType;
        }
    }
    public string NameCode;
    public string DescriptionCode;

    public ModuleData(ModuleBaseData baseData, bool owned)
    {
        BaseData = baseData;
        Owned = owned;

        NameCode = "MOD_" + baseData.ModuleType.ToString();
        DescriptionCode = NameCode + "_DES";
    }
}
