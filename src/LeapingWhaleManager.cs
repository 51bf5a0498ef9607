/*
 * Spawns one whale for each entry in LeapingWhaleList, one per second, once ET_Go runs. It passes
 * itself to every whale so they can read SeaLevel, the shared UniversalTimer and the Liquid used
 * for splashes. ET_Finish sends the whales away one per second, then removes them all 9 s after
 * the last one and clears the list. ET_Finish does nothing if ET_Go never ran.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class LeapingWhaleManager : MonoBehaviour
{
    [SerializeField] private RunnerStage RunnerStage;

    [SerializeField] private GameObject WhaleObj;

    [SerializeField] public Liquid Liquid;

    [SerializeField] private List<LeapingWhaleData> LeapingWhaleList;
    [SerializeField] public UniversalTimer UniversalTimer;
    [SerializeField] public Vector3 SeaLevel;

    private List<LeapingWhale> WhaleList { get; set; }

    public void ET_Go()
    {
        WhaleList = new List<LeapingWhale>();

        StartCoroutine( RoutineSpawn() );
    }

    private IEnumerator RoutineSpawn()
    {
        int spawnCurrent = 0;

        while ( spawnCurrent < LeapingWhaleList.Count )
        {
            LeapingWhaleData whaleData = LeapingWhaleList[ spawnCurrent ];
            LeapingWhale whale = Instantiate( WhaleObj ).GetComponent<LeapingWhale>();

            whale.Initiate( RunnerStage, this, whaleData );

            WhaleList.Add( whale );

            spawnCurrent++;

            // Spawns are one second apart, so with 3 entries the last whale appears 2 s after
            // ET_Go.
            yield return new WaitForSeconds( 1f );
        }
    }

    public void ET_Finish()
    {
        if ( WhaleList != null )
        {
            StartCoroutine( RoutineSwimAway() );
        }
    }

    private IEnumerator RoutineSwimAway()
    {
        foreach ( LeapingWhale whale in WhaleList )
        {
            whale.SwimAway();
            yield return new WaitForSeconds( 1f );
        }

        // The 9 s wait gives the last whale time to glide out toward its sideways target before
        // every whale is removed.
        yield return new WaitForSeconds( 9f );

        foreach ( LeapingWhale whale in WhaleList )
        {
            whale.Remove();
        }

        // Setting the list to null makes any later ET_Finish call a no-op.
        WhaleList = null;
    }

    /// <summary>
    /// Holds one whale's settings: PositionOffset (x forward, y right), Scale (uniform size, which
    /// also scales dive depth and leap strength) and LeapTimerOffset, which is passed to the shared
    /// timer.
    /// </summary>
    [System.Serializable]
    public struct LeapingWhaleData
    {
        public Vector2 PositionOffset;
        public float Scale;
        public float LeapTimerOffset;
    }
}
