/*
 * Static helpers that load assets by path from Resources folders. CreatePrefab instantiates a
 * clone, while the others return the asset cast to its type, or null when the type differs.
 */
using UnityEngine;

public class GameObjectFactory : MonoBehaviour
{

    public static GameObject CreatePrefab(string path, string theName = null)
    {
        GameObject prefab;

        prefab = Instantiate(Resources.Load(path)) as GameObject;

        return prefab;
    }

    public static GameObject GetPrefab(string path)
    {
        // Passing the type limits the load to GameObject assets.
        return Resources.Load(path, typeof(GameObject)) as GameObject;
    }

    public static Texture2D GetTexture(string path)
    {
        return Resources.Load(path) as Texture2D;
    }

    public static Material GetMaterial(string path)
    {
        return Resources.Load(path) as Material;
    }

    public static PhysicsMaterial2D GetPhysicsMaterial2D(string path)
    {
        return Resources.Load(path) as PhysicsMaterial2D;
    }
}
