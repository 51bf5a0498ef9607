using System.Collections;
using UnityEngine;

/// <summary>
/// The mining base's explosion that chases the player once the Jelly Queen is destroyed. It starts
/// 20 units behind the route point and closes to 4 units over 14 seconds, keeping that distance
/// along the route wherever the camera moves.
/// </summary>
public class JellyQueenChaser : MonoBehaviour
{
    [SerializeField] private JellyQueen Parent;
    [SerializeField] private Rigidbody ExplosionRB;
    [SerializeField] private ParticleSystem ExplosionPTFX;
    [SerializeField] private SoundData ExplodeSound;

    private const float StartDistance = -20f;
    private const float EndDistance = -4f;
    private const float ChaseDuration = 14f;

    private RunnerStage RunnerStage { get { return Parent.RunnerStage; } }

    public void StartMiningBaseExplosion()
    {
        RunnerStage.SoundPlayer.PlaySound(ExplodeSound);
        RunnerStage.CreateFlashFade(FaderColour.White, 0.35f, 0.7f);
        RunnerStage.ShakeCamera(0.45f, 1.5f);
        ExplosionPTFX.Play();
        StartCoroutine(RoutineChase());
    }

    /// <summary>
    /// Runs for as long as the stage keeps the chaser; the explosion holds at 4 units behind once
    /// the chase duration is over.
    /// </summary>
    IEnumerator RoutineChase()
    {
        float timer = 0f;
        // The axis is captured once so the chase direction stays fixed.
        Vector3 right = RunnerStage.MainRouteData.RightDir;
        Vector3 explosionPos = RunnerStage.RoutePosition + right * StartDistance;
        ExplosionRB.transform.position = explosionPos;

        while (true)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / ChaseDuration);
                float xDist = Mathf.Lerp(StartDistance, EndDistance, timer);
                // Moves the explosion along the axis so it sits xDist units from the route point.
                explosionPos += right * (Vector3.Dot(right, RunnerStage.RoutePosition - explosionPos) + xDist);
                ExplosionRB.MovePosition(explosionPos);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
}
