/*
 * Gives each launched piece a random uniform scale between 0.8 and 1.15 and a random mesh from
 * MeshArray before the falling launch runs.
 */
using UnityEngine;

/// <summary>
/// ProjectileViscera.
/// </summary>
public class ProjectileViscera : ProjectileFalling
{
    [SerializeField]
    private MeshFilter MeshFilter;

    [SerializeField]
    private Mesh [] MeshArray;

    private const float ScaleMin = 0.8f;
    private const float ScaleMax = 1.15f;

    protected override void RunLaunchEvents(float speed)
    {
        float scale = Random.Range(ScaleMin, ScaleMax);
        transform.localScale = new Vector3(scale, scale, scale);

        // Integer Random.Range excludes its upper bound, so every drawn index is valid; MeshArray
        // needs at least one entry.
        int index = Random.Range(0, MeshArray.Length);
        MeshFilter.mesh = MeshArray[index];

        base.RunLaunchEvents(speed);
    }
}
