/*
 * Drives the runner stage's heads-up display: a shared base that slides a main panel on and off
 * screen and plays a low-health heartbeat, a full HUD that adds the boost bar, the blood metal bar
 * and its message text, a smaller HUD whose base HP is fixed at five, and an energy bar that
 * follows the player. The stage calls Initiate first, since the other members read the RunnerStage
 * and panels it creates. Energy changes enter through PlayerHUD.UpdateEnergy, which feeds both the
 * main energy bar and the personal bar. The personal bar then decides by itself when to fade in,
 * count down and fade out.
 */
using System.Collections;

using UnityEngine;

using Prototype.UI;

	/// <summary>
	/// Energy bar anchored beside the player. It appears when energy falls below half and hides
	/// again after 1.5 seconds without a further drop. It turns to EmptyColour under a quarter, and
	/// shows a cross with a sound while energy is below the cost set by SetToEnoughEnergy.
	/// </summary>
	public class PersonalEnergyBar : ProgressBar
	{
		[SerializeField]
		private UIImage ZeroEnergyCross = null;

		[SerializeField]
		private Color FullColour = Color.white;

		[SerializeField]
		private Color EmptyColour = Color.white;

		[SerializeField]
		private SoundData ZeroEnergySound = null;


		private const float AppearDecimal = 0.5f;
		private const float LowEnergyDecimal = 0.25f;

		private const float VanishTimeLimit = 1.5f;

		/// <summary>
		/// Coroutine name used by both StopCoroutine and StartCoroutine, so a new fade replaces a
		/// running one instead of both moving Alpha.
		/// </summary>
		private string ROUTINE_FADE = "RoutineFade";

		/// <summary>
		/// Seconds left before the bar hides. Every drop in UpdateBar refills it to
		/// VanishTimeLimit, and RoutineVanishCountdown drains it.
		/// </summary>
		private float VanishCounter { get; set; }

		private RunnerStage RunnerStage { get; set; }

		private Color BarColour { get; set; }

		private bool LowEnergy { get; set; }

		private int EnergyRequired { get; set; }

		private bool HasEnoughEnergyForAction { get; set; }

		private Vector2 UIOffset { get; set; }

		private bool CanPlaySound { get; set; }

		private CurrentGameData CurrentGameData { get; set; }


		public override void Initiate(UISystem uiSystem)
		{
			base.Initiate(uiSystem);

			this.CurrentGameData = uiSystem.Stage.CurrentGameData;

			this.BarColour = this.FullColour;

			// Shifts the bar left of the follow point by half its scale, e.g. a BarScale of 100
			// gives an offset of (-50, 0).
			this.UIOffset = new Vector2((this.BarScale * -0.5f), 0);

			this.RunnerStage = uiSystem.Stage.GetComponent<RunnerStage>();

			// Starts hidden and inactive without running the fade routine.
			this.SetFullVisibility(false);

			this.HasEnoughEnergyForAction = true;

			this.CanPlaySound = true;

			this.ZeroEnergyCross.Initiate(uiSystem);
			this.ZeroEnergyCross.IsVisible = false;
		}


		private void SetFullVisibility(bool com)
		{
			// Sets the backing field and calls the base visibility directly, skipping this class's
			// override so no fade coroutine or follow setup runs.
			this._IsVisible = com;

			base.SetVisibilty(com);

			if (com == false)
			{
				this.IsActive = false;
			}
		}

		protected override void SetVisibilty(bool com)
		{
			if (com == true)
			{
				this.IsActive = true;

				base.SetVisibilty(true);

				if (this.HasEnoughEnergyForAction == false)
				{
					this.ZeroEnergyCross.IsVisible = true;
				}

				// Re-attaches to the player's bar point every time the bar is shown.
				this.FollowTarget(this.RunnerStage.Player.PersonalEnergyBarPointTrans.gameObject, Vector3.zero, this.UIOffset);
			}

			// Showing fades to alpha 1 and hiding fades to 0. The base element is only actually
			// hidden once RoutineFade finishes the fade-out.
			base.StopCoroutine(this.ROUTINE_FADE);
			base.StartCoroutine(this.ROUTINE_FADE, com);
		}

		private IEnumerator RoutineVanishCountdown()
		{
			// Runs only while visible and ends once it sets IsVisible false. Example: a drop sets
			// the counter to 1.5, so with no further drops the bar hides after 1.5 seconds of
			// updates; frames where Stage.CanUpdate is false do not count.
			while (this.IsVisible == true)
			{
				if (Stage.CanUpdate == true && this.VanishCounter > 0)
				{
					this.VanishCounter = Mathf.MoveTowards(this.VanishCounter, 0, Time.deltaTime);

					if (Mathf.Approximately(this.VanishCounter, 0f) == true)
					{
						this.IsVisible = false;
					}
				}

				yield return null;
			}
		}

		public void SetToEnoughEnergy(int energyRequired)
		{
			this.EnergyRequired = energyRequired;

			this.EnergyCheck();
		}

		/// <summary>
		/// Does nothing while the bar is hidden, so the cross and the sound only react to energy
		/// the player can see.
		/// </summary>
		private void EnergyCheck()
		{
			if (this.IsVisible == true)
			{
				if (this.RunnerStage.Player.Energy >= this.EnergyRequired)
				{
					this.ZeroEnergyCross.IsVisible = false;
				}
				else
				{
					// The sound plays only when the cross goes from hidden to shown, and
					// CanPlaySound then blocks it for 1.5 seconds, so energy hovering around the
					// cost does not repeat it.
					if (this.ZeroEnergyCross.IsVisible == false && this.CanPlaySound == true)
					{
						this.SoundPlayer.PlayUISound(this.ZeroEnergySound);
						this.CanPlaySound = false;
						this.StartCoroutine(this.RoutineRestoreSound());

						// The hint shows at most three times, as counted in CurrentGameData. It
						// only shows in space stages of areas 0 and 1, below Hard difficulty, when
						// NewGameCurrent is 0.
						if (this.RunnerStage.StageType == StageType.Space && this.CurrentGameData.SlashToRestoreEnergyAdviceCount < 3 && this.CurrentGameData.DifficultyLevel < DifficultyType.Hard && this.RunnerStage.AreaCurrent.Id < 2 && this.CurrentGameData.NewGameCurrent == 0)
						{
							this.CurrentGameData.SlashToRestoreEnergyAdviceCount += 1;

							this.UISystem.TextManager.ShowFlashingMessage("TUT_OOM", true, TextAnchor.UpperCenter, null, 3.5f);
						}
					}

					this.ZeroEnergyCross.IsVisible = true;
				}
			}
		}

		private IEnumerator RoutineRestoreSound()
		{
			yield return new WaitForSeconds(PersonalEnergyBar.VanishTimeLimit);

			this.CanPlaySound = true;
		}

		public override void UpdateBar(int statCurrent, int statMax)
		{
			float prevDecimal;

			// Kept so a decrease can be told from an increase once the base has recalculated
			// BarDecimal.
			prevDecimal = this.BarDecimal;

			base.UpdateBar(statCurrent, statMax);
			
			// Only a fall below half reveals the bar; gains never do. The countdown starts only
			// when the bar was hidden, so later drops just refill the counter that the running
			// loop reads.
			if (this.BarDecimal < prevDecimal && this.BarDecimal < PersonalEnergyBar.AppearDecimal)
			{
				this.VanishCounter = PersonalEnergyBar.VanishTimeLimit;

				if (this.IsVisible == false)
				{
					this.IsVisible = true;

					this.StartCoroutine(this.RoutineVanishCountdown());
				}
			}

			// Two-state switch on the quarter mark: going below 0.25 turns the bar empty-coloured
			// and going above 0.25 turns it back. At exactly 0.25 the bar keeps whichever colour
			// it had.
			if (this.LowEnergy == false)
			{
				if (this.BarDecimal < PersonalEnergyBar.LowEnergyDecimal)
				{
					this.BarColour = this.EmptyColour;
					this.LowEnergy = true;
					this.UpdateAlpha();
				}
			}
			else
			{
				if (this.BarDecimal > PersonalEnergyBar.LowEnergyDecimal)
				{
					this.BarColour = this.FullColour;
					this.LowEnergy = false;
					this.UpdateAlpha();
				}
			}

			// Any energy change can cross the action cost, so the cross is re-evaluated on every
			// update.
			this.EnergyCheck();
		}

		/// <summary>
		/// Alpha moves by deltaTime divided by fadeDuration each frame. Fading in from 0 takes 0.25
		/// seconds and fading out from 1 takes 0.5 seconds, and paused frames do not advance it.
		/// </summary>
		private IEnumerator RoutineFade(bool fadingIn)
		{
			float targetAlpha = 1f;
			float fadeDuration = PersonalEnergyBar.LowEnergyDecimal;

			if (fadingIn == false)
			{
				targetAlpha = 0f;
				fadeDuration = PersonalEnergyBar.AppearDecimal;
			}

			while (this.Alpha != targetAlpha)
			{
				if (Stage.CanUpdate == true)
				{
					this.Alpha = Mathf.MoveTowards(this.Alpha, targetAlpha, (Time.deltaTime / fadeDuration));
					this.UpdateAlpha();
				}
				
				yield return null;
			}

			// The base element is hidden and the cross cleared only after a full fade-out, so the
			// bar stays drawn while it fades.
			if (fadingIn == false)
			{
				base.SetVisibilty(false);
				this.ZeroEnergyCross.IsVisible = false;
			}
		}

		protected override void UpdateAlpha()
		{
			// The bar takes the current fill colour. The container and cross keep their own RGB
			// and only share the alpha.
			this.BarImage.color = new Color(this.BarColour.r, this.BarColour.g, this.BarColour.b, this.Alpha);
			this.BarContainerImage.color = new Color(this.BarContainerImage.color.r, this.BarContainerImage.color.g, this.BarContainerImage.color.b, this.Alpha);
			this.ZeroEnergyCross.Image.color = new Color(this.ZeroEnergyCross.Image.color.r, this.ZeroEnergyCross.Image.color.g, this.ZeroEnergyCross.Image.color.b, this.Alpha);
		}
	}

	/// <summary>
	/// Full HUD: the health and energy container, the boost bar, the blood metal bar with threat
	/// level and message text, and the personal energy bar on the stage canvas.
	/// </summary>
	public class PlayerHUD : PlayerHUDBase
	{
		[SerializeField]
		private GameObject BloodMetalBarObj = null;

		[SerializeField]
		private GameObject PersonalEnergyBarObj = null;

		private const string ROUTINE_DISPLAY_BLOOD_METAL_MESSAGE = "RoutineDisplayBloodMetalMessage";

		private const float BoostBarPosX = 560f;
		private const float BoostBarPosY = -65f;

		private const float ThreatBarPosX = 160f;
		private const float ThreatBarPosY = -45f;

		public UIElement HolderBossBar { get; set; }

		public PersonalEnergyBar PersonalEnergyBar { get; set; }

		private BloodMetalBar BloodMetalBar { get; set; }

		private ProgressBar EnergyBar
		{
			get
			{
				return this.HealthEnergyContainer.EnergyBar;
			}
		}

		public UIBoostBar BoostBar { get; set; }

		/// <summary>
		/// The main panel sits at y 130 while hidden and at 0 once shown.
		/// </summary>
		protected override float HUDOffscreenY
		{
			get
			{
				return 130f;
			}
		}

		private UIText BloodMetalMessageText { get; set; }

		/// <summary>
		/// Language the message text was last sized for. SendBloodMetalMessage compares against it,
		/// so it resizes only after a language change.
		/// </summary>
		private LanguageType LanguageTypeCopy { get; set; }


		public override void Initiate(RunnerStage runnerStage)
		{
			Vector2 imgPivot;
			Vector2 imgPos;

			base.Initiate(runnerStage);

			imgPivot = new Vector2(0.5f, 0.5f);

			// Created at the hidden height, so the HUD stays out of view until ShowHUD slides it
			// in.
			this.MainPanel = this.UISystem.CreateInvisiblePanel(this.RunnerStage.StageCanvas.transform, new Vector2(0, this.HUDOffscreenY), new Vector2(0.5f, 1f));
			// Created directly on the stage canvas rather than under MainPanel, so RoutineMoveHUD
			// does not move it.
			this.HolderBossBar = this.UISystem.CreateInvisiblePanel(this.RunnerStage.StageCanvas.transform, Vector2.zero, new Vector2(0.5f, 0));

			imgPos = new Vector2(-544, -32);

			this.HealthEnergyContainer = this.UISystem.CreateUIElement(this.HealthEnergyContainerObj, this.MainPanel.transform, imgPos, imgPivot).GetComponent<UIHealthEnergyContainer>();

			this.HealthEnergyContainer.Setup(this, false);

			this.BoostBar = this.UISystem.CreateUIElement(this.UISystem.BoostBarObj, this.MainPanel.transform, new Vector2(PlayerHUD.BoostBarPosX, PlayerHUD.BoostBarPosY), imgPivot).GetComponent<UIBoostBar>();

			// Passes 1000 to the container as the starting energy total, before any energy update
			// arrives.
			this.UpdateEnergyBar(1000);

			imgPos = new Vector2(PlayerHUD.ThreatBarPosX, PlayerHUD.ThreatBarPosY);

			this.BloodMetalBar = this.UISystem.CreateUIElement(this.BloodMetalBarObj, this.MainPanel.transform, imgPos, imgPivot).GetComponent<BloodMetalBar>();


			Vector2 textPos = new Vector2(200, -25);
			this.BloodMetalMessageText = this.UISystem.CreateText(null, this.BloodMetalBar.transform, textPos, imgPivot, TextColourType.Orange);
			this.BloodMetalMessageText.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineRight;
			this.BloodMetalMessageText.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;
			// Records the language in use now, so later messages can detect a change.
			this.LanguageTypeCopy = this.CurrentGameData.LanguageCurrent;
			this.UpdateBloodMetalMessageFontSize();

			// Passing true shows the saved blood metal at once.
			this.UpdateBloodMetal(this.CurrentGameData.BloodMetal, true);

			this.UpdateRiskLevel();

			// Parented to the stage canvas rather than MainPanel because it follows the player
			// instead of sliding with the HUD.
			this.PersonalEnergyBar = this.UISystem.CreateUIElement(this.PersonalEnergyBarObj, this.RunnerStage.StageCanvas.transform, Vector2.zero, imgPivot).GetComponent<PersonalEnergyBar>();

			// Tutorial stages move both bars. The boost bar's y of 85 is the start point that
			// RoutineRevealBoostBar slides down from.
			if (this.RunnerStage.StageType == StageType.Tutorial)
			{
				this.BloodMetalBar.SetPosition(new Vector2(ThreatBarPosX, 955f));
				this.BoostBar.SetPosition(new Vector2(BoostBarPosX, 85f));
			}
		}

		public void RevealBoostBar()
		{
			this.StartCoroutine(this.RoutineRevealBoostBar());
		}

		private IEnumerator RoutineRevealBoostBar()
		{
			float duration;
			float timer;
			float startY;
			float value;
			float easeValue;

			duration = 0.7f;
			timer = 0;
			startY = 85f;

			// Over 0.7 unscaled seconds the bar eases from y 85 to -65. Frames where
			// Stage.CanUpdate is false pause the slide, and unscaled time keeps it independent of
			// the time scale.
			while (timer < 1f)
			{
				if (Stage.CanUpdate == true)
				{
					timer = Mathf.MoveTowards(timer, 1f, (Time.unscaledDeltaTime / duration));
					easeValue = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);

					value = Mathf.Lerp(startY, PlayerHUD.BoostBarPosY, easeValue);
					this.BoostBar.SetPosition(new Vector2(BoostBarPosX, value));
				}

				yield return null;
			}
		}

		public void SendBloodMetalMessage(BloodMetalMessageType bloodMetalMessage)
		{
			string text;
			float duration;

			// Cancels a pending fade-out from an earlier message, so the new message stays up for
			// its full two seconds.
			this.StopCoroutine(PlayerHUD.ROUTINE_DISPLAY_BLOOD_METAL_MESSAGE);

			XMLReader xMLReader = this.RunnerStage.XMLReader;

			// Only WaveDestroyed has text. Other message types show empty text.
			text = null;

			if (bloodMetalMessage == BloodMetalMessageType.WaveDestroyed)
			{
				text = xMLReader.GetText("MSG_WaveBonus");
			}

			if (this.CurrentGameData.LanguageCurrent != this.LanguageTypeCopy)
			{
				this.LanguageTypeCopy = this.CurrentGameData.LanguageCurrent;
				this.UpdateBloodMetalMessageFontSize();
			}

			duration = 0.2f;
			this.BloodMetalMessageText.TextMesh.text = text;
			this.BloodMetalMessageText.TextMesh.font = xMLReader.FontCurrent;
			// Grow is given (1, 4) and Vector2.one over the same 0.2 seconds as the fade-in.
			this.BloodMetalMessageText.Grow(new Vector2(1, 4), Vector2.one, duration, EaseType.Linear, false);
			this.BloodMetalMessageText.FadeIn(duration, false);

			this.StartCoroutine(PlayerHUD.ROUTINE_DISPLAY_BLOOD_METAL_MESSAGE);
		}

		private void UpdateBloodMetalMessageFontSize()
		{
			float posX;

			// Normal size and an x of 200 are the defaults, and each switch overrides them only
			// for the languages it lists. For example, German keeps Normal size but moves to x
			// 210, and Japanese gets Small size at x 200.
			this.BloodMetalMessageText.SetFontSize(FontSizeType.Normal);

			posX = 200;

			switch (this.CurrentGameData.LanguageCurrent)
			{
				case LanguageType.Spanish:
				case LanguageType.Japanese:
					this.BloodMetalMessageText.SetFontSize(FontSizeType.Small);
					break;

				case LanguageType.Italian:
				case LanguageType.Polish:
				case LanguageType.Portuguese:
				case LanguageType.BrazilianPortuguese:
				case LanguageType.Russian:
					this.BloodMetalMessageText.SetFontSize(FontSizeType.BetweenSmallAndNormal);
					break;
			}

			switch (this.CurrentGameData.LanguageCurrent)
			{
				case LanguageType.Spanish:
					posX = 260;
					break;

				case LanguageType.French:
					posX = 240;
					break;

				case LanguageType.German:
				case LanguageType.Italian:
					posX = 210;
					break;

				case LanguageType.Polish:
				case LanguageType.Portuguese:
				case LanguageType.BrazilianPortuguese:
				case LanguageType.Russian:
					posX = 220;
					break;
			}

			this.BloodMetalMessageText.SetPosition(new Vector2(posX, this.BloodMetalMessageText.Position.y));
		}

		private IEnumerator RoutineDisplayBloodMetalMessage()
		{
			// Waits in real time, so the message clears after two seconds whatever the time scale,
			// then fades out over 0.4 seconds.
			yield return new WaitForSecondsRealtime(2f);

			this.BloodMetalMessageText.FadeOut(0.4f, false, false);
		}

		public override int GetBaseHP
		{
			get
			{
				return CurrentGameData.PlayerBaseHP;
			}
		}
		
		public override int GetBaseHPAdjusted
		{
			get
			{
				return this.RunnerStage.Player.ModuleManager.BaseHP;
			}
		}

		/// <summary>
		/// isLoss chooses the main bar's damage update over a plain update. The personal bar always
		/// gets a plain update and detects decreases itself.
		/// </summary>
		public void UpdateEnergy(int energy, int energyMax, bool isLoss)
		{
			if (isLoss == true)
			{
				this.EnergyBar.DamageBar(energy, energyMax);
			}
			else
			{
				this.EnergyBar.UpdateBar(energy, energyMax);
			}

			this.PersonalEnergyBar.UpdateBar(energy, energyMax);
		}

		public void UpdateBloodMetal(int bloodMetal, bool instant = false)
		{
			this.BloodMetalBar.AddBloodMetal(bloodMetal, instant);
		}

		public void UpdateRiskLevel()
		{
			this.BloodMetalBar.UpdateThreatLevel(this.CurrentGameData.ThreatLevel);
		}

		public void UpdateEnergyBar(int energyTotal)
		{
			this.HealthEnergyContainer.UpdateEnergyBar(energyTotal);
		}

		public void StageCompletedMenuAppeared()
		{
			// Turns off the heartbeat before the panel slides away.
			this.HeartbeatOn = false;
			this.HideHUD();
		}
	}

	/// <summary>
	/// Shared HUD behaviour: it holds the stage, slides MainPanel on and off screen and runs the
	/// low-health heartbeat. Subclasses create MainPanel and HealthEnergyContainer in their
	/// Initiate, and the move routine and UpdateHP rely on both.
	/// </summary>
	public class PlayerHUDBase : MonoBehaviour
	{
		[SerializeField]
		protected GameObject HealthEnergyContainerObj = null;

		[SerializeField]
		protected SoundData HeartbeatSound = null;
		private bool _HeartbeatOn;

		/// <summary>
		/// Whether this HUD should be on screen, kept apart from the global Stage.HUDOn switch.
		/// </summary>
		protected bool HUDOn { get; set; }

		protected UIElement MainPanel { get; set; }

		protected RunnerStage RunnerStage { get; set; }

		protected CurrentGameData CurrentGameData
		{
			get
			{
				return this.RunnerStage.CurrentGameData;
			}
		}

		protected UISystem UISystem
		{
			get
			{
				return this.RunnerStage.UISystem;
			}
		}

		public UIHealthEnergyContainer HealthEnergyContainer { get; set; }

		private SoundLooper HeartbeatLoop { get; set; }

		protected bool HeartbeatOn
		{
			get
			{
				return this._HeartbeatOn;
			}

			set
			{
				// Acts only on a change, so repeated low-health hits do not restart the loop or
				// the red flash.
				if (value != this._HeartbeatOn)
				{
					this._HeartbeatOn = value;
					this.SetHeartbeat(value);
				}
			}
		}

		protected virtual float HUDOffscreenY
		{
			get
			{
				return 0;
			}
		}

		public virtual void Initiate(RunnerStage runnerStage)
		{
			this.RunnerStage = runnerStage;

			this.HeartbeatLoop = this.RunnerStage.CreateSoundLooper(this.HeartbeatSound, this.transform, false, false, false);
		}

		public virtual int GetBaseHP
		{
			get
			{
				return 0;
			}
		}

		public virtual int GetBaseHPAdjusted
		{
			get
			{
				return 0;
			}
		}

		public void UpdateHP(int hp, bool isLoss)
		{
			if (isLoss == true)
			{
				// A loss that leaves 1 HP or less starts the heartbeat, except in one-hit mode or
				// on Hard with the energy converter equipped. Only a gain that leaves more than 1
				// HP stops it, so healing from 0 to 1 keeps it running.
				if (hp <= 1)
				{
					bool do_heartbeat = true;
					
					if (this.CurrentGameData.IsOneHitMode == true || (this.CurrentGameData.DifficultyLevel == DifficultyType.Hard && this.RunnerStage.Player.ModuleManager.EnergyConverterEquipped == true))
					{
						do_heartbeat = false;
					}

					if (do_heartbeat == true)
					{
						this.HeartbeatOn = true;
					}
				}
			}
			else
			{
				if (hp > 1)
				{
					this.HeartbeatOn = false;
				}
			}

			this.HealthEnergyContainer.UpdateHealth(hp);
		}

		private void SetHeartbeat(bool on)
		{
			if (on == true)
			{
				this.HeartbeatLoop.Play();
				// Turning on also flashes the screen red once. Turning off fades the loop out over
				// 0.4 seconds.
				this.RunnerStage.CreateFlashFade(FaderColour.Red, .25f, .175f);
			}
			else
			{
				this.HeartbeatLoop.FadeOut(0.4f);
			}
		}

		public void HideHUD()
		{
			if (this.HUDOn == true)
			{
				this.HUDOn = false;

				this.StartCoroutine(this.RoutineMoveHUD(false));
			}
		}

		/// <summary>
		/// Marks the HUD as on even when Stage.HUDOn is false. It then stays off screen until
		/// UpdateHUDOnDebug moves it in.
		/// </summary>
		public void ShowHUD()
		{
			if (this.HUDOn == false)
			{
				this.HUDOn = true;

				if (Stage.HUDOn == true)
				{
					this.StartCoroutine(this.RoutineMoveHUD(true));
				}
			}
		}

		/// <summary>
		/// Applies the global Stage.HUDOn switch without changing HUDOn, and leaves a HUD that is
		/// marked off where it is. Hiding through here also runs FinishedHiding.
		/// </summary>
		public void UpdateHUDOnDebug()
		{
			if (Stage.HUDOn == true)
			{
				if (this.HUDOn == true)
				{
					this.StartCoroutine(this.RoutineMoveHUD(true));
				}
			}
			else
			{
				if (this.HUDOn == true)
				{
					this.StartCoroutine(this.RoutineMoveHUD(false));
				}
			}
		}

		/// <summary>
		/// Moves from one fixed end to the other over one unscaled second, not from the current
		/// position, and ignores Stage.CanUpdate. Hiding eases in from 0 to HUDOffscreenY, e.g. 0
		/// to 130 for PlayerHUD; showing eases out the other way.
		/// </summary>
		private IEnumerator RoutineMoveHUD(bool show)
		{
			float duration = 1f;
			EaseType easeType = EaseType.EaseInSine;
			float timer = 0;
			float startY = 0;
			float targetY = this.HUDOffscreenY;
			float value;

			if (show == true)
			{
				easeType = EaseType.EaseOutSine;
				startY = this.HUDOffscreenY;
				targetY = 0;
			}

			while (timer < 1f)
			{
				timer = Mathf.MoveTowards(timer, 1f, (Time.unscaledDeltaTime / duration));
				float easeValue = Calculations.GetEaseValue(timer, easeType);

				value = Mathf.Lerp(startY, targetY, easeValue);

				this.MainPanel.SetPosition(new Vector2(0, value));
				yield return null;
			}

			if (show == false)
			{
				this.FinishedHiding();
			}
		}
		protected virtual void FinishedHiding()
		{
		}
	}

	/// <summary>
	/// Smaller HUD holding only the health and energy container, placed at (0, -50) and set up with
	/// true. Its base HP values are fixed at 5, and it removes its own object once hidden.
	/// </summary>
	public class PlayerHUDTherion : PlayerHUDBase
	{
		protected override float HUDOffscreenY
		{
			get
			{
				return 100f;
			}
		}

		public override void Initiate(RunnerStage runnerStage)
		{
			Vector2 imgPivot;
			Vector2 imgPos;

			base.Initiate(runnerStage);

			imgPivot = new Vector2(0.5f, 0.5f);

			this.MainPanel = this.UISystem.CreateInvisiblePanel(this.RunnerStage.StageCanvas.transform, new Vector2(0, this.HUDOffscreenY), new Vector2(0.5f, 1f));


			imgPos = new Vector2(0, -50);

			this.HealthEnergyContainer = this.UISystem.CreateUIElement(this.HealthEnergyContainerObj, this.MainPanel.transform, imgPos, imgPivot).GetComponent<UIHealthEnergyContainer>();

			this.HealthEnergyContainer.Setup(this, true);
		}

		/// <summary>
		/// Runs at the end of a hide slide, so this HUD is gone after its first hide.
		/// </summary>
		protected override void FinishedHiding()
		{
			Destroy(this.gameObject);
		}

		public override int GetBaseHP
		{
			get
			{
				return 5;
			}
		}

		public override int GetBaseHPAdjusted
		{
			get
			{
				return 5;
			}
		}
	}
