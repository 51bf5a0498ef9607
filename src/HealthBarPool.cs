/*
 * Builds five progress bars on the stage canvas up front and lends them out. Each bar gets
 * BarFinishedFadingOut as its callback, so it rejoins the list when its fade-out ends rather than
 * through an explicit return call.
 */
using UnityEngine;
using System.Collections.Generic;

public class HealthBarPool {

	public ProgressBar Bar;
	public List<ProgressBar> AvailableList;

    public HealthBarPool(Stage stage, GameObject barObj) 
    {
		AvailableList = new List<ProgressBar>();
		
		for (int i = 0; i < 5; i++) {
			ProgressBar bar = GameObject.Instantiate(barObj, stage.StageCanvas.transform).GetComponent<ProgressBar>();
            bar.Initiate(stage.UISystem);
            bar.SetAsPooledBar(this, BarFinishedFadingOut);
            AvailableList.Add(bar);
		}
    }

	public ProgressBar PullProgressBar(Entity entity, float width, Vector3 targetOffset) 
	{
		if (AvailableList.Count > 0) {
			ProgressBar bar = AvailableList[0];
			AvailableList.RemoveAt(0);

			bar.Initiate(width, true);
			bar.FollowTarget(entity.CentralPointTrans.gameObject, targetOffset, Vector2.zero);
			return bar;
		}
		// Reached when all five bars are lent out.
		return null;
	}

	public void BarFinishedFadingOut(ProgressBar bar) 
	{
        AvailableList.Add(bar);
    }
}
