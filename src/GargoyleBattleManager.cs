using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// this is the script attached to the battle area objecvt.
/// Here the Battle Manager is created for this stage.
/// it will also act as the interface between the gargoyles and the runner's stage
/// </summary>
public class GargoyleBattleManager : MonoBehaviour
{
    [SerializeField] private RunnerStage RunnerStage;

    [SerializeField] private MusicData GargoyleBattleMusic;

    [SerializeField] private EnemyToken[] GargoyleTokenArray;

    [SerializeField] private Transform BatSpawnCentreTrans;

    private List<Gargoyle> GargoyleList { get; set; }
    private List<Gargoyle> ActiveGargoyleList { get; set; }

    private int GargoyleCurrent { get; set; }

    private int[] TriggerNextGargoyleHP { get; set; }

    private float BatSpawnInterval { get; set; }

    /// <summary>
    /// ET_ = ExecuteTarget.This is required with any ClassFunction we want to call be the Artwork's BoundScriptsController.ExecuteScripts
    /// </summary>
    public void ET_Setup()
    {
        // store the Gargoyle components
        this.GargoyleList = new List<Gargoyle>();
        this.ActiveGargoyleList = new List<Gargoyle>();

        foreach (EnemyToken gargToken in GargoyleTokenArray)
        {
            Gargoyle gargoyle = RunnerStage.SpawnEnemy(gargToken.SpawnObj, gargToken, false).GetComponent<Gargoyle>();
            gargoyle.transform.position = gargToken.transform.position;
            gargoyle.transform.rotation = gargToken.transform.rotation;

            // set the function to call when this enemy is destroyed
            gargoyle.EntityUnregisteredFunction = new EntityFunction(this.GargoyleDefeated);

            // activate the enemy control
            gargoyle.EnemyControl.Activate(true, SpawnType.Instant);

            GargoyleList.Add(gargoyle);
        }

        // pepare the object pool with projectiles and enemies to be generated throughout this battle
        RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.PurpleHomingPlasma, false);
        RunnerStage.ObjectPool.AddEnemyPool(PooledEnemyType.Bat, false);
    }

    /// <summary>
    /// ET_ = ExecuteTarget. This is required with any ClassFunction we want to call be the Artwork's BoundScriptsController.ExecuteScripts
    /// this is called from the Gargoyle Battle instruction group when the cinematics are complete and we want the battle to begin
    /// </summary>
    public void ET_GargoylesGo()
    {
        ActivateGargoyle();
        RunnerStage.ActivateXylasRage(true);

        // set and start therun music 
        RunnerStage.SoundPlayer.MusicController.PlayMusic(GargoyleBattleMusic);

        // start the update coroutine which deploys another gargoyle when the HP total has been depleted
        StartCoroutine(this.RoutineUpdate());

        // calculate when to trigger the next gargoyle
        int collectiveHP = this.GargoyleList[0].HPMax * this.GargoyleList.Count;
        int oneHP = this.GargoyleList[0].HPMax;
        int spacingHP = Mathf.RoundToInt(oneHP * 0.5f);

        TriggerNextGargoyleHP = new int[GargoyleList.Count];
        for (int i = 0; i < TriggerNextGargoyleHP.Length; i++)
        {
            // Thresholds are measured from the combined starting HP, and every gargoyle is assumed
            // to share the first one's HPMax. For example, 4 gargoyles with HPMax 100 give a
            // collective 400 and spacing 50, so the thresholds are 350, 250, 150 and 50. Index 0
            // is never checked, because gargoyle 0 is already active.
            TriggerNextGargoyleHP[i] = collectiveHP - spacingHP - (i * oneHP);
        }
    }

    /// <summary>
    /// Called from the update routine
    /// Activates the next gargoyle in the list
    /// </summary>
    private void ActivateNextGargoyle()
    {
        GargoyleCurrent++;

        // set the bat spawn interval according to difficulty and the gargoyle currently active
        DifficultyType dType = RunnerStage.CurrentGameData.DifficultyLevel;

        // On the default difficulty no interval is set, and RoutineBats is never started, so no
        // bats spawn.
        if (dType != default(DifficultyType))
        {
            switch (GargoyleCurrent)
            {
                case 1:
                    {
                        // start the bats
                        if (dType == DifficultyType.Normal)
                        {
                            this.BatSpawnInterval = 1.3f;
                        }
                        else
                        {
                            this.BatSpawnInterval = 1f;
                        }

                        StartCoroutine(this.RoutineBats());

                        break;
                    }
                case 2:
                    {
                        if (dType == DifficultyType.Normal)
                        {
                            this.BatSpawnInterval = 1.1f;
                        }
                        else
                        {
                            this.BatSpawnInterval = 0.8f;
                        }

                        break;
                    }
                case 3:
                    {
                        if (dType == DifficultyType.Normal)
                        {
                            this.BatSpawnInterval = 0.9f;
                        }
                        else
                        {
                            this.BatSpawnInterval = 0.6f;
                        }

                        break;
                    }
            }
        }

        ActivateGargoyle();
    }

    /// <summary>
    /// activates the current gargoyle.
    /// </summary>
    private void ActivateGargoyle()
    {
        // GargoyleCurrent must already point at an unlaunched gargoyle. ET_GargoylesGo launches
        // index 0, and ActivateNextGargoyle increments before calling here.
        Gargoyle gargoyle = GargoyleList[GargoyleCurrent];

        ActiveGargoyleList.Add(gargoyle);

        gargoyle.Go();
    }

    /// <summary>
    /// Called when a gargoyle is defeated
    /// </summary>
    /// <param name="gargEntity"></param>
    public void GargoyleDefeated(Entity gargEntity)
    {
        Gargoyle garg = gargEntity.GetComponent<Gargoyle>();
        // Remove does nothing if this gargoyle was never added to the active list.
        ActiveGargoyleList.Remove(garg);
    }

    /// <summary>
    /// Started when the gargoyles go, and runs until all gargoyles are defeated
    /// </summary>
    /// <returns></returns>
    private IEnumerator RoutineUpdate()
    {
        float timer = 0f;
        float checkInterval = 0.25f;        // how often to check if we've hit the HP threshold

        bool spawningGargoyles = true;
        while (spawningGargoyles == true)
        {
            // The timer only advances while the stage can update, so pauses do not count towards
            // the check interval.
            if (Stage.CanUpdate == true)
            {
                timer += Time.deltaTime;
                if (timer >= checkInterval)
                {
                    timer = 0;

                    int collectiveHP = 0;
                    foreach (Gargoyle garg in GargoyleList)
                    {
                        collectiveHP += garg.HP;
                    }

                    // if the cumulativeHP goes below the HP threshold for generating the next gargoyle, do so
                    if ((collectiveHP < TriggerNextGargoyleHP[GargoyleCurrent] && ActiveGargoyleList.Count < 3) || (ActiveGargoyleList.Count == 1 && GargoyleCurrent > 0))
                    {
                        // This fires in two cases. One is when the combined HP drops below the
                        // threshold for the current index while fewer than 3 gargoyles are active.
                        // The other is when, after the first launch, only one gargoyle is left
                        // active, so the player is never left with a lone gargoyle while others
                        // wait.
                        ActivateNextGargoyle();

                        // GargoyleCurrent stops at Count - 1, which keeps the
                        // TriggerNextGargoyleHP and GargoyleList indexes in range. With a single
                        // gargoyle it is never reached, and this loop keeps running.
                        if (GargoyleCurrent == GargoyleList.Count - 1)
                        {
                            // all gargoyles have been launched  - stop this loop
                            spawningGargoyles = false;
                            
                        }
                    }
                }
            }
            yield return null;
        }

        // this loop will only start when all gargoyles have been activated, and it stops the Battle Manager until all gargoyles are defeated
        while (ActiveGargoyleList.Count > 0)
        {
            yield return null;
        }

        RunnerStage.SoundPlayer.MusicController.FadeOutMusic(9f);

        // The route and the rage state are restored partway through the 9 second music fade.
        yield return new WaitForSeconds(2.25f);

        this.RunnerStage.ActivateXylasRage(false);

        this.RunnerStage.ContinueRouteMovement(1.5f);

        yield return new WaitForSeconds(4f);

        // The pools are only removed after all gargoyles are defeated and both delays have passed.
        this.RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.PurpleHomingPlasma);
        this.RunnerStage.ObjectPool.RemoveEnemyPool(PooledEnemyType.Bat);
    }

    private IEnumerator RoutineBats()
    {
        int heightSlot = 0;
        float[] heightArray = new float[]
        {
            0.2f, -0.4f, 1f, -0.8f, 0.65f, -1f, 0f, -0.6f, 0.5f
        };

        float counter = 0f;
        float screenHeightRadius = 5f;

        Vector3 launchDir = Vector3.left;

        Vector3 launchCentre = BatSpawnCentreTrans.transform.position;
        int sineWaveDir = 1;

        while (ActiveGargoyleList.Count > 0)
        {
            if (Stage.CanUpdate == true)
            {
                counter += Time.deltaTime;
                if (counter >= this.BatSpawnInterval)
                {
                    counter = 0;

                    EnemyControl bat = RunnerStage.SpawnEnemy(PooledEnemyType.Bat, null, false);

                    // When SpawnEnemy returns null, the height slot and wave direction stay the
                    // same, so the pattern continues with the next bat that does spawn.
                    if (bat != null)
                    {
                        // Offsets from -1 to 1 scaled by 5 place each bat between 5 units below
                        // and 5 units above the spawn centre.
                        Vector3 launchCen = launchCentre + (Vector3.up * (heightArray[heightSlot] * screenHeightRadius));

                        bat.GetComponent<Bat>().LaunchWaveMotion(launchCen, launchDir, launchDir, sineWaveDir, 0f);

                        heightSlot++;
                        // The nine heights repeat in the same order once the last one is used.
                        if (heightSlot == heightArray.Length)
                        {
                            heightSlot = 0;
                        }

                        // alternate the wave direction for the next bat
                        sineWaveDir = -sineWaveDir;
                    }
                }
                yield return null;
            }
            else
                yield return null;
        }
    }
}
