/*
 * Inspector-set assets for one module type: item object, small icon, objects and particle pools.
 */
using UnityEngine;

public class ModuleBaseData : MonoBehaviour
{

    public ModuleType ModuleType;

    public GameObject ModuleItemObj;


    public Sprite SmallIconSprite;

    public GameObject[] ObjArray;

    public PTFXPool[] PTFXPoolArray;
}
