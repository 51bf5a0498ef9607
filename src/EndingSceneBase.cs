/*
 * Base for ending cutscenes: RoutineChangeCamera blends position, rotation and field of view
 * between two reference cameras with easing. It stores the pose in CamPos and CamRot for a derived
 * scene to apply.
 */
using System.Collections;
using UnityEngine;

public class EndingSceneBase : Stage
{
    [SerializeField]
    protected Camera[] CamArray = null;

    public override SceneType SceneType => SceneType.Other;

    protected Vector3 CamPos { get; set; }
    protected Quaternion CamRot { get; set; }

    protected IEnumerator RoutineChangeCamera(Camera camFrom, Camera camTo, float duration, EaseType easeType)
    {
        var timer = 0f;

        // The timer pauses while CanUpdate is false. It advances by deltaTime / duration, so a
        // duration of 7 reaches 1 after 7 s of updates; field of view goes straight to
        // CamBase.Cam.
        while (timer < 1f)
        {
            if (CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                var alpha = Calculations.GetEaseValue(timer, easeType);

                CamPos = Vector3.Lerp(camFrom.transform.position, camTo.transform.position, alpha);
                CamRot = Quaternion.Slerp(camFrom.transform.rotation, camTo.transform.rotation, alpha);
                CamBase.Cam.fieldOfView = Mathf.Lerp(camFrom.fieldOfView, camTo.fieldOfView, alpha);
            }

            yield return null;
        }
    }
}
