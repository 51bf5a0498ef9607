/*
 * A pooled projectile shell. Initiate links it to its pool and hides it. Launch turns on rendering
 * and physics and throws it at a random speed. A coroutine then hands it back to the pool once it
 * has lived a random lifetime or travelled far enough. Between uses, Hide parks it as an invisible
 * kinematic body on the default layer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileShell : MonoBehaviour
{
    [SerializeField]
    private float ForceMin = 10f;
    [SerializeField]
    private float ForceMax = 15f;
    [SerializeField]
    private Rigidbody RB;
    [SerializeField]
    private MeshRenderer Renderer;

    private ProjectileShellPool ShellPool { get; set; }
    private bool IsActive { get; set; }
    private int BounceCount { get; set; }

    // ------------------------------------------

    public void Initiate(ProjectileShellPool shellPool)
    {
        ShellPool = shellPool;
        Hide();
    }

    public void Launch(Vector3 pos, Vector3 dir, Quaternion rot)
    {
        IsActive = true;
        BounceCount = 0;
        gameObject.layer = Constants.Layers.CollidesWithTerrain;

        Renderer.enabled = true;

        RB.isKinematic = false;
        RB.collisionDetectionMode = CollisionDetectionMode.Continuous;

        transform.position = pos;
        transform.rotation = rot;

        float randomForce = Random.Range(ForceMin, ForceMax);
        // The spin is about the launch rotation's forward axis and uses its own random draw,
        // scaled four times larger than a speed draw.
        RB.angularVelocity = (rot * Vector3.forward) * (randomForce * 4f);
        RB.velocity = dir * Random.Range(ForceMin, ForceMax);

        StartCoroutine(RoutineUpdateDistance(pos));
    }

    IEnumerator RoutineUpdateDistance(Vector3 pos)
    {
        float maxDistance = 15f;
        float lifeCounter = 0f;
        float maxLife = Random.Range(2f, 2.5f);

        while (IsActive)
        {
            // Frames where Stage.CanUpdate is false add no life and never trigger a return.
            if (Stage.CanUpdate)
            {
                lifeCounter += Time.deltaTime;

                float distance = Vector3.Distance(transform.position, pos);

                if (lifeCounter >= maxLife || distance >= maxDistance)
                    ReturnToPool();
            }
            yield return null;
        }
    }

    private void ReturnToPool()
    {
        // The guard keeps a shell from being handed to the pool twice. Clearing IsActive also ends
        // the distance coroutine on its next loop.
        if (IsActive)
        {
            IsActive = false;
            ShellPool.ReturnShell(this);
            Hide();
        }
    }

    private void Hide()
    {
        gameObject.layer = Constants.Layers.Default;
        Renderer.enabled = false;
        RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        RB.isKinematic = true;
    }
}
