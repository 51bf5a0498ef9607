/*
 * A menu option that is confirmed by holding rather than tapping. Repeated ButtonHeld calls fill a
 * radial bar and play a looping fill sound. When the calls stop, Update waits out a short grace
 * period, stops the sound, then drains the bar. A full fill plays the select sound, shows a
 * growing, spinning shine and runs the base select callbacks after a delay, after which further
 * holds are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CircularOption : MenuOption
{
	public override bool CanBeHeld
	{
		get {return true;}
	}

	[SerializeField] private UIImage Shine = null;
	[SerializeField] private Image ShineInner = null;
	[SerializeField] private Image BorderRenderer = null;
	[SerializeField] private Image Fill = null;
	[SerializeField] private Image BarBack = null;
	[SerializeField] private PanelBackgroundScroll BackgroundScroll = null;
	[SerializeField] private Sprite BorderSprite=null;
	[SerializeField] private Sprite BorderHLSprite=null;
	[SerializeField] private SoundData CustomSelectSound=null;
	[SerializeField] private SoundData FillSound = null;

	private const float FillDuration = 0.55f;
	private const float UnfillDuration = 0.45f;

	private bool IsCounting
	{ 
		get {return _IsCounting;} 
		set {_IsCounting = value;} 
	}
	private bool _IsCounting;

	private float _HeldCounter;
	private float HeldCounter
	{ 
		get {return _HeldCounter;} 
		set 
		{
			_HeldCounter = value;
			// Every change is mirrored onto the fill image, so setting this is what redraws the
			// bar.
			Fill.fillAmount = _HeldCounter;
		} 
	}

	private SoundLooper FillSoundLooper
	{ 
		get {return _FillSoundLooper;} 
		set {_FillSoundLooper = value;} 
	}
	private SoundLooper _FillSoundLooper;

	private float NotPressingCounter
	{ 
		get {return _NotPressingCounter;} 
		set {_NotPressingCounter = value;} 
	}
	private float _NotPressingCounter;

	private bool IsFinished
	{ 
		get {return _IsFinished;} 
		set {_IsFinished = value;} 
	}
	private bool _IsFinished;


	public override void Initiate(UISystem uiSystem)
	{
		base.Initiate(uiSystem);

		ShineInner.enabled = false;

		Shine.Initiate(uiSystem);
		Shine.IsVisible = false;

		BackgroundScroll.Initiate();
		BackgroundScroll.Activate(true);

		// Pops the option in from 40% to full scale over 0.3 seconds.
		Grow(new Vector2(0.4f, 0.4f), new Vector2(1f, 1f), 0.3f, EaseType.EaseOutSine, false, null);

		// Update stays off until the first hold, so an idle option does no per-frame work.
		enabled = false;
		HeldCounter = 0f;

		SelectedSound = CustomSelectSound;

		FillSoundLooper = uiSystem.Stage.CreateSoundLooper(FillSound, transform.transform, false, false, true);
	}

	protected override void SetVisibilty(bool com)
	{
		Text.IsVisible = com;
		BorderRenderer.enabled = com;
		Fill.enabled = com;
		BarBack.enabled = com;
		BackgroundScroll.SetVisibility(com);

		SetAdditionalElementVisibility(com);
	}

	public override void Highlight(bool com)
	{
		IsHighlighted = com;

		if(com)
		{
			BorderRenderer.sprite = BorderHLSprite;
			BackgroundScroll.Highlight(true, Text);
		}
		else
		{
			BorderRenderer.sprite = BorderSprite;
			BackgroundScroll.Highlight(false, Text);
		}
	}

	public override void ButtonHeld()
	{
		if(!IsFinished)
		{
			if(!IsCounting)
			{
				IsCounting = true;
				enabled = true;
				FillSoundLooper.Play();
			}
			else if(IsCounting && Mathf.Approximately(NotPressingCounter, 0f))
			{
				// The grace period has run out and the sound was stopped, so playback resumes at
				// the point matching the fill; with the bar half full and a 2 second clip, it
				// restarts at 1 second.
				FillSoundLooper.Play();
				FillSoundLooper.AudioSource.time = FillSoundLooper.AudioSource.clip.length * HeldCounter;
			}

			// Each call adds the unscaled frame time divided by 0.55, so about 0.55 seconds of
			// continuous holding fills an empty bar.
			HeldCounter = Mathf.MoveTowards(HeldCounter, 1f, Time.unscaledDeltaTime / FillDuration);
		
			// Refreshed on every call; draining only begins once 0.05 seconds pass with no call.
			NotPressingCounter = 0.05f;
			if(Mathf.Approximately(HeldCounter, 1f))
			{
				// At a full fill, menu input is blocked, Update is stopped, and the callbacks run
				// after the 0.35 second shine; IsFinished keeps later holds from restarting the
				// fill.
				UISystem.MenuBusy = true;

				enabled = false;
				SoundPlayer.PlayUISound(SelectedSound);
				Shine.IsVisible = true;

				float fadeDuration = 0.35f;
				Shine.FadeOut(fadeDuration, false, false);
				Shine.Grow(new Vector2(1f, 1f), new Vector2(4f, 4f), fadeDuration, EaseType.EaseOutSine, false, null);

				StartCoroutine(RoutineShineInner());
				StartCoroutine(RoutineRunSelectFunction(0.35f));
				IsFinished = true;
			}
		}
	}

	private IEnumerator RoutineShineInner()
	{
		ShineInner.enabled = true;
		float rotAngle = 0f;
		float rotSpeed = 200f;

		while(true)
		{
			rotAngle += Time.unscaledDeltaTime * rotSpeed;
			if(rotAngle >= 360f) {rotAngle -= 360f;}

			ShineInner.rectTransform.localEulerAngles = new Vector3(0f, 0f, rotAngle);

			yield return null;
		}
	}

	private void Update()
	{
		if(NotPressingCounter > 0f)
		{
			// Counts the grace period down in real time and stops the fill sound as it reaches
			// zero; draining starts on the following frames.
			NotPressingCounter = Mathf.MoveTowards(NotPressingCounter, 0f, Time.unscaledDeltaTime);
			if(Mathf.Approximately(NotPressingCounter, 0f))
			{
				FillSoundLooper.Stop();
			}
		}
		else
		{
			// Drains at 1/0.45 per second, so a full bar empties in 0.45 seconds; Update then
			// switches itself off, and the next hold starts a fresh count.
			HeldCounter = Mathf.MoveTowards(HeldCounter, 0f, Time.unscaledDeltaTime / UnfillDuration);

			if(Mathf.Approximately(HeldCounter, 0f))
			{
				IsCounting = false;
				enabled = false;
			}
		}


	}

	/// <summary>
	/// Empty, so a plain press does nothing and selection happens only through a completed hold.
	/// </summary>
	public override void Select(){}
}
