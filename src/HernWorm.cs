using UnityEngine;

/// <summary>
/// Head of a segmented worm; the segments follow a recorded path and the head's axis position is
/// computed here rather than by the base class.
/// </summary>
public class HernWorm: Character
{
	[SerializeField] private HernWormSegments WormSegments = default; //Linearly linked worms controlled by the FreeWorm script
	protected override bool AutomaticallyUpdateAxisPosition => false;


    public void Go(Vector3 firePos, Vector3 fireDir, Vector3 finalDir, Vector3 forwardDir, float giveUpTime)
    {
        WormSegments.Initiate(RunnerStage);
		WormSegments.Go(firePos, fireDir, finalDir, -forwardDir, true, giveUpTime);	//Call 'Go' to start the worm motion

        EnemyControl.Activate(true, SpawnType.Instant);	//Start the hortzontal motion
	}


    public override void UpdateNonFixed()
    {
		// Must run before the base update so the base logic sees this frame's axis position.
		AxisPosition = RunnerStage.GetAxisPos(CentralPoint, Vector3.up, PersonalRight);	//Character will override axis'position if 'AutomaticallyUpdateAxisPosition' is true
		base.UpdateNonFixed();
    }


    protected override void RunDeathAction(DamageData damageData)
    {
		base.RunDeathAction(damageData);

		Explode();
		// The head renderer is hidden after the parts explode so only the segment chain remains
		// visible.
		ExplodingPartManager.Explode(RunnerStage, CentralPoint, damageData, false);
        MeshFX.MeshList[0].Renderer.enabled = false;
        WormSegments.Explode(damageData);
    }
}
