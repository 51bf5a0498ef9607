/*
 * Keeps at most one tentacle alive under this transform and creates a new one 4 seconds after the
 * current one is unregistered. Initiate must run before GenerateTentacle, which uses the stage and
 * timer that Initiate stores.
 */
using System.Collections;

using UnityEngine;

public class TentacleSpawner : MonoBehaviour
{
	[SerializeField] GameObject TentacleObj;
	[SerializeField] float UniversalTimerOffset;


	private EnemyTentacle ActiveTentacle { get; set; }
	private RunnerStage RunnerStage { get; set; }
	private UniversalTimer UniversalTimer { get; set; }


	public void Initiate(RunnerStage runnerStage, UniversalTimer universalTimer)
	{
		RunnerStage = runnerStage;
		UniversalTimer = universalTimer;
	}
	public void GenerateTentacle()
    {
        // Does nothing while a tentacle already exists.
        if (ActiveTentacle == null)
		{
			ActiveTentacle = Instantiate(this.TentacleObj, this.transform).GetComponent<EnemyTentacle>();
			ActiveTentacle.transform.localEulerAngles = Vector3.zero;
			ActiveTentacle.transform.localScale = RunnerStage.StandardScale;
			// Unregistering calls TentacleDestroyed, which clears the reference so the delayed
			// respawn can create a new tentacle.
			ActiveTentacle.EntityUnregisteredFunction = new EntityFunction(TentacleDestroyed);
            ActiveTentacle.SetUniversalTimer(UniversalTimer, UniversalTimerOffset);
            ActiveTentacle.EnemyControl.InitiateEnemyControl(RunnerStage, null);
		}
    }
    private void TentacleDestroyed(Entity tentacle)
    {
        ActiveTentacle = null;
        StartCoroutine(RoutineRespawn());
	}
    private IEnumerator RoutineRespawn()
    {
        yield return new WaitForSeconds(4f);
        GenerateTentacle();
    }
}
