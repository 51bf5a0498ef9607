/*
 * Spawn marker placed along a route. Once started, it waits frame by frame until a padded
 * rectangle around its projected position overlaps the screen. It then has the RunnerStage spawn a
 * given object, a pooled enemy type or a champion. Later route changes and token actions are
 * forwarded to the spawned enemy's Character while the token is active.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Animations;

public class EnemyToken : EntityToken
{
	public PooledEnemyReference PooledEnemy;
	public ChampionReference ChampionReference;
	public SpawnType SpawnType;

    public float SpawnDelay;

    public CreationMethodType CreationMethod;
    public float SpecialF;
    public float SpecialF2;

    public GameObject FlyInDestination;
    public GameObject RestingDestination;

    public MovementBarricade Barricade;

    public DroneArea DroneArea;
    public EnemyGroup EnemyGroup;

    public EventTrigger DefeatedTrigger;

    public bool PreSpawnDrones = false;

    public EnemySplinePath SplinePath;
    public EnemySplinePath[] SplinePathArray;

    public bool OverrideSpawnLimit = false;

    public bool UsesActiveViewSizeMultiplier;
    public bool Grounded;
    public bool IsOnYAxis;

    public bool CanSpawnChampion = true;
    public float SpeedMultiplier = 1f;
    public bool Patrols = true;
    public bool ActiveAtStart = true;
    public bool SpawningOn = true;
    public bool SpawnedEnemyCanBeChampion = true;
    public bool SpawnedEnemyGivesBloodMetal = true;
    public int SpawnLimitOverride = 1;
    public float ActiveViewSizeMultiplier = 1f;

    public Vector3 Up {get;set;}
    public Vector3 Right {get;set;}
    public Vector3 Forward {get;set;}

    public bool HasBeenDefeated{get;set;}

    public EnemyControl EnemyControl{get;set;}


    /// <summary>
    /// Forwards the removal to the spawned character, if any, and clears IsActive, which also ends
    /// a pending view-detection loop.
    /// </summary>
    public override void ChangedRouteRemoval()
    {
        if(this.IsActive)
        {
            if(this.EnemyControl != null)
            {
            	this.EnemyControl.Character.ChangedRouteRemoval();
            }

            this.IsActive = false;
        }
    }

	/// <summary>
	/// IsActive must be set before the coroutine starts, because the wait loop below exits as soon
	/// as it is false.
	/// </summary>
	public void StartViewDetection(RunnerStage runnerStage)
	{
        this.IsActive = true;
        
		this.StartCoroutine(RoutineUpdateActiveView (runnerStage));
	}

	IEnumerator RoutineUpdateActiveView(RunnerStage runnerStage)
	{   
        // Places the traveller at this token's distance so its route data supplies the local axes
        // read below.
        this.RouteTraveller.Initiate(this.RouteSpline);

        this.RouteTraveller.UpdateRoutePosition(this.DistanceAlongRoute);

        Vector2 viewSize = Vector2.zero;

        //The spawn object could be success to specific view size
        if(this.SpawnObj != null)
        {
            Character chara = this.SpawnObj.GetComponent<Character>();

            // Example: an ActiveViewSize of (4,3) becomes (6,5) after padding, and an OffsetZ of 2
            // grows it to (8,7), giving a half size of (4,3.5).
            viewSize = chara.ActiveViewSize;

            if(chara.ActiveViewSameAsHitView)
            {
                viewSize = chara.HitViewSize;
            }

            //Add in a bit of padding, because the activeview size is for if things are straight on,
            //not at angles of rotation
            viewSize += new Vector2(2, 2);
        }
        else
        {
            viewSize = new Vector2(6, 6);
        }

        //If specific token offset, increase the view size
        if(this.OffsetZ > 0)
        {
            float z = this.OffsetZ * 1f;

            viewSize += new Vector2(z, z);
        }

        Vector2 viewSizeHalf = viewSize * .5f;

        bool inActiveView = false;

        // Set before any UpdateAxisPosition call, which projects onto Right and Up.
        Up = this.RouteTraveller.RouteData.UpDir;
        Right = this.RouteTraveller.RouteData.RightDir;
        Forward = this.RouteTraveller.RouteData.ForwardDir;

        UpdateAxisPosition();
        
        while(!inActiveView && this.IsActive)
        {
    		//Pause
    		if(Stage.CanUpdate) 
            {
            	// The rect is centred on the token's offset from the stage axis position and
            	// tested against the screen rect.
            	Vector2 tokenActivePos = (Vector2)this.UpdateAxisPosition() - (Vector2)runnerStage.AxisPosition;
                Rect activeRect = new Rect(tokenActivePos - viewSizeHalf, viewSize);

                if(runnerStage.ScreenController.ScreenRect.Overlaps(activeRect))
                {
                    inActiveView = true;
                }
            }

            yield return null;

        }

        if(!this.IsActive)
        {
            yield break;
        }

        //Spawn specific game object
        if(this.SpawnObj != null)
        {
            runnerStage.SpawnEnemy(this.SpawnObj, this, this.CanSpawnChampion);
        }
        //Spawn specific enemy
        else if(this.PooledEnemy != null)
        {
            runnerStage.SpawnEnemy(this.PooledEnemy.EnemyType, this, this.CanSpawnChampion);
        }
		//Champion
		else if(runnerStage.ChampionSpawnIsReady && this.CanSpawnChampion)
		{
			runnerStage.SpawnChampion(ChampionReference.ChampionType, this, this.transform.position, 1, false);
		}
	}

    Vector3 UpdateAxisPosition()
    {
        // Dot products give the position's components along Right and Up; z stays zero.
        float x = Vector3.Dot(Right, this.transform.position);
        float y = Vector3.Dot(Up, this.transform.position);

        return new Vector3(x, y, 0); 
    }

    public void StartTokenAction(bool com)
    {
        // Ignored unless the token is active and its spawned character is still alive.
        if(this.IsActive && this.EnemyControl != null && this.EnemyControl.Character.IsAlive)
        {
            this.EnemyControl.Character.StartTokenAction(com);
        }
    }
}
