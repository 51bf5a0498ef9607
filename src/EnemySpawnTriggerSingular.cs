/*
 * Spawns one enemy whose entry, target and exit positions, facings and depths are set in the
 * inspector. Trigger checks CanSpawn, stores the stage and waits TimeDelay in RoutineSpawn.
 * SpawnEnemy then asks the stage to spawn EnemyObj with SingularEnemyToken and hands the packed
 * SpawnTriggerSingularData to the spawned object's TiamatShip component.
 */
using System.Collections;
using UnityEngine;


/// <summary>
/// Value bundle of the three waypoints of a single enemy's route, each with a screen position,
/// facing and depth, plus a barricade and the entry speed type.
/// </summary>
public struct SpawnTriggerSingularData
{
    public Vector2 ScreenEntry;
    public int EntryFacingDir;
    public int EntryDepth;
    public Vector2 ScreenTarget;
    public int TargetFacingDir;
    public int TargetDepth;
    public Vector2 ScreenExit;
    public int ExitFacingDir;
    public int ExitDepth;
    public MovementBarricade Barricade;
    public FlyingEnemySpeedType EntrySpeedType;

    /// <summary>
    /// The entry speed type comes fourth in the parameter list, right after the entry depth, unlike
    /// its place among the fields.
    /// </summary>
    public SpawnTriggerSingularData(
        Vector2 screenEntry,
        int entryFacingDir,
        int entryDepth,
        FlyingEnemySpeedType entrySpeedType,
        Vector2 screenTarget,
        int targetFacingDir,
        int targetDepth,
        Vector2 screenExit,
        int exitFacingDir,
        int exitDepth,
        MovementBarricade barricade)
    {
        ScreenEntry = screenEntry;
        EntryFacingDir = entryFacingDir;
        EntryDepth = entryDepth;
        ScreenTarget = screenTarget;
        TargetFacingDir = targetFacingDir;
        TargetDepth = targetDepth;
        ScreenExit = screenExit;
        ExitFacingDir = exitFacingDir;
        ExitDepth = exitDepth;
        Barricade = barricade;
        EntrySpeedType = entrySpeedType;
    }
}

public class EnemySpawnTriggerSingular : EnemySpawnTriggerBase
{
    public EnemyToken SingularEnemyToken;

    public EnemyControl EnemyControl { get; set; }
    public FlyingEnemySpeedType EntrySpeedType;

    /// <summary>
    /// Screen positions run from -1 to 1 on each axis, and depths from -3 to 3.
    /// </summary>
    [Range(-1, 1)]
    public float ScreenEntryX;
    [Range(-1, 1)]
    public float ScreenEntryY;
    [Range(-1, 1)]
    public float ScreenTargetX;
    [Range(-1, 1)]
    public float ScreenTargetY;
    [Range(-1, 1)]
    public float ScreenExitX;
    [Range(-1, 1)]
    public float ScreenExitY;
    [Range(-3, 3)]
    public int EntryDepthZ;
    [Range(-3, 3)]
    public int TargetDepthZ;
    [Range(-3, 3)]
    public int ExitDepthZ;

    public int EntryFacingDir = 1;
    public int TargetFacingDir = 1;
    public int ExitFacingDir = 1;

    public MovementBarricade Barricade;

    #region TRIGGER

    public override void Trigger(RunnerStage runnerStage)
    {
        if (CanSpawn(runnerStage))
        {
            RunnerStage = runnerStage;
            StartCoroutine(RoutineSpawn());
        }
    }

    IEnumerator RoutineSpawn()
    {
        if (TimeDelay > 0)
        {
            yield return new WaitForSeconds(TimeDelay);
        }

        SpawnEnemy();
    }

    void SpawnEnemy()
    {
        EnemyControl = RunnerStage.SpawnEnemy(EnemyObj, SingularEnemyToken);

        var data = GetData;
        // GetComponent returns null when the spawned object has no TiamatShip, so EnemyObj needs
        // one for this call to work.
        EnemyControl.GetComponent<TiamatShip>().TiamatShipSetup(data);
    }

    /// <summary>
    /// Builds a new struct from the current field values on every read.
    /// </summary>
    public SpawnTriggerSingularData GetData
    {
        get
        {
            return new SpawnTriggerSingularData(new Vector2(ScreenEntryX, ScreenEntryY), EntryFacingDir, EntryDepthZ, EntrySpeedType, new Vector2(ScreenTargetX, ScreenTargetY), TargetFacingDir, TargetDepthZ, new Vector2(ScreenExitX, ScreenExitY), ExitFacingDir, ExitDepthZ, Barricade);
        }
    }
    #endregion
}
