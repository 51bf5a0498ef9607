/*
 * An arrow image that faces left or right by the sign of its horizontal scale and briefly enlarges
 * when pressed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OptionArrow : UIImage
{
	private const string ROUTINE_PRESS = "RoutinePress";
	private int Dir
	{
		get{return _Dir;}
		set{_Dir = value;}
	}
	private int _Dir;

	private const float PressedScaleMultiplier = 1.35f;

	public override void Initiate(UISystem uiSystem)
	{
		base.Initiate (uiSystem);
	}

	public void SetArrowDir(int dir)
	{
		Dir = dir;
		transform.localScale = new Vector3(dir, 1f, 1f);
	}

	public void Press()
	{
		// Stopping by name cancels any pending restore, so rapid presses keep the arrow enlarged
		// until 0.1 seconds after the last one.
		StopCoroutine(ROUTINE_PRESS);
		transform.localScale = new Vector3(Dir * PressedScaleMultiplier, 1f, 1f);
		StartCoroutine (ROUTINE_PRESS);
	}

	private IEnumerator RoutinePress()
	{
		yield return new WaitForSecondsRealtime (0.1f);
		transform.localScale = new Vector3 (Dir, 1f, 1f);
	}
}
