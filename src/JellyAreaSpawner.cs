/*
 * Spawns a block of stationary enemies in layers along the spawner's forward axis once Go starts
 * the coroutine. Each layer goes at a pseudo-random point inside a fixed rectangle and sits
 * SpawnLayerDistanceSpacing further forward than the last. A layer is released only when the main
 * route has come within SpawnDistance of it and SpawnTimeInterval has passed since the previous
 * spawn, so at most one enemy appears per frame. The run ends once Length is covered; with the
 * defaults, 30 / 1 gives 30 enemies.
 */
using System.Collections;
using UnityEngine;

public class JellyAreaSpawner : MonoBehaviour
{
    [SerializeField] private RunnerStage RunnerStage = null;
    [SerializeField] private float Length = 30f;
    [SerializeField] private float SpawnLayerDistanceSpacing = 1f;
    [SerializeField] private float SpawnTimeInterval = 0.1f;
    [SerializeField] private float SpawnDistance = 15f;
    [SerializeField] private GameObject SpawnObj = null;


    public void Go()
    {
        StartCoroutine(RoutineSpawn());
    }


    private IEnumerator RoutineSpawn()
    {
        // spawn rectangle detection
        Vector2 spawnWindow = new Vector3(19f, 16.03125f * 2f / 3f);
        Vector2 spawnWindowHalf = spawnWindow * 0.5f;

        // Fractions in 0..1 of the rectangle. Scaled by spawnWindow and shifted by half of it,
        // they give an offset centred on the spawner in world X and Y, not rotated by the
        // transform.
        Vector2 spawnPosDecimal = new Vector3(Random.value, Random.value);

        float randomRangeMin = 0.4f;
        float randomRangeMax = 0.7f;

        // Starting at the interval lets the first layer spawn without waiting.
        float spawnTime = SpawnTimeInterval;

        // layer spawn detection
        float followDistance = 0f;

        while (followDistance < Length)
        {
            if (Stage.CanUpdate)
            {
                Vector3 newPos;

                spawnTime += Time.deltaTime;

                // spawn rectangle detection
                if (spawnTime >= SpawnTimeInterval && Vector3.Dot(transform.forward, RunnerStage.MainRouteData.Position - transform.position) > followDistance - SpawnDistance)
                {
                    // spawn rectangle detection
                    newPos = spawnPosDecimal * spawnWindow - spawnWindowHalf;

                    // apply z axis
                    newPos += transform.forward * followDistance;

                    SpawnEnemy(newPos);

                    // layer spawn detection
                    followDistance += SpawnLayerDistanceSpacing;

                    // random offset
                    spawnTime = 0f;
                    // Each axis steps by 0.4 to 0.7 and wraps back into 0..1, so consecutive
                    // enemies land apart; for example, x at 0.8 plus 0.5 gives 1.3, which becomes
                    // 0.3.
                    spawnPosDecimal += new Vector2(Random.Range(randomRangeMin, randomRangeMax), Random.Range(randomRangeMin, randomRangeMax));
                    if (spawnPosDecimal.x >= 1f)
                    {
                        spawnPosDecimal.x -= 1f;
                    }
                    if (spawnPosDecimal.y >= 1f)
                    {
                        spawnPosDecimal.y -= 1f;
                    }
                }
            }
            yield return null;
        }
    }


    private void SpawnEnemy(Vector3 spawnPos)
    {
        Character character = RunnerStage.SpawnEnemy(SpawnObj).Character;
        character.SetAsStationaryEnemy(transform.forward);
        character.SetPosition3D(transform.position + spawnPos);
    }
}
