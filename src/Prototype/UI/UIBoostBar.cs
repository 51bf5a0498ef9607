/*
 * Shows boost fuel as a filled sprite whose colours mark whether a boost is possible, and flashes
 * the fill while fuel is full. Callers pass fuel amounts to UpdateFuel, the fuel state to
 * SetFuelLevel, and whether a module is present to UpdateBoostBG. Initiate must run first because
 * it creates the material that the colour changes write to.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace Prototype.UI
{
	public class UIBoostBar : UIElement
	{
		[SerializeField]
		private Image BackgroundSprite = null;

		[SerializeField]
		private Image FillSprite = null;

		[SerializeField]
		private Color ReadyColour = Color.white;

		[SerializeField]
		private Color ReadyColourFlash = Color.white;

		[SerializeField]
		private Color ReadyBackgroundColour = Color.white;

		[SerializeField]
		private Color EmptyColour = Color.white;

		[SerializeField]
		private Color EmptyBackgroundColour = Color.white;

		[SerializeField]
		private Sprite StandardFuelCostSprite = null;

		[SerializeField]
		private Sprite ReducedFuelCostSprite = null;


		private const string ROUTINE_FLASH_BAR = "RoutineFlashBar";

		private Material BoostBarMaterial { get; set; }

		public PlayerFX PlayerFX { get; set; }


		public override void Initiate(UISystem uiSystem)
		{
			base.Initiate(uiSystem);

			// Uses a copy of the fill material, so the stripe colour set in SetColour changes only
			// this bar and not every user of the shared material.
			this.BoostBarMaterial = Instantiate(this.FillSprite.material);
			this.FillSprite.material = this.BoostBarMaterial;

			this.SetFuelLevel(Player.FuelStateType.Full);
		}

		public void UpdateBoostBG(bool withModule)
		{
			if (withModule == false)
			{
				this.BackgroundSprite.sprite = this.StandardFuelCostSprite;
				this.FillSprite.sprite = this.StandardFuelCostSprite;
			}
			else
			{
				this.BackgroundSprite.sprite = this.ReducedFuelCostSprite;
				this.FillSprite.sprite = this.ReducedFuelCostSprite;
			}
		}

		public void UpdateFuel(int statCurrent, int statMax)
		{
			float decimalValue;
			
			// The casts to float keep the fraction, e.g. 30 of 120 gives a fill of 0.25 rather
			// than integer 0.
			decimalValue = (float)statCurrent / (float)statMax;

			this.FillSprite.fillAmount = decimalValue;
		}

		public void SetFuelLevel(Player.FuelStateType fuelStateType)
		{
			switch(fuelStateType)
			{
				case Player.FuelStateType.Full:
					// Full shows the ready colours and starts the flash. The other two states stop
					// the flash first, so their colour is not overwritten on the next frame.
					this.SetColour(true);
					this.StartCoroutine(UIBoostBar.ROUTINE_FLASH_BAR);
					break;

				case Player.FuelStateType.EnoughToBoost:
					this.StopCoroutine(UIBoostBar.ROUTINE_FLASH_BAR);
					this.SetColour(true);
					break;

				case Player.FuelStateType.NotEnough:
					this.StopCoroutine(UIBoostBar.ROUTINE_FLASH_BAR);
					this.SetColour(false);
					break;
			}
		}

		private IEnumerator RoutineFlashBar()
		{
			// Pulses the fill between ReadyColour and ReadyColourFlash, taking 0.115 unscaled
			// seconds each way, until it is stopped by name.
			float duration = 0.115f;
			float timer = 0;
			bool rising = true;

			while(true)
			{
				if(rising == true)
				{
					timer = Mathf.MoveTowards(timer, 1f, (Time.unscaledDeltaTime / duration));

					if(Mathf.Approximately(timer, 1f) == true)
					{
						rising = false;
					}
				}
				else
				{
					timer = Mathf.MoveTowards(timer, 0, (Time.unscaledDeltaTime / duration));

					if(Mathf.Approximately(timer, 0f) == true)
					{
						rising = true;
					}
				}

				this.FillSprite.color = Color.Lerp(this.ReadyColour, this.ReadyColourFlash, timer);
				yield return null;
			}
		}

		private void SetColour(bool isOverLimit)
		{
			if(isOverLimit == true)
			{
				this.BackgroundSprite.color = this.ReadyBackgroundColour;
				// In both states the shader stripe colour matches the background colour.
				this.BoostBarMaterial.SetColor("_HologramStripeColor", this.ReadyBackgroundColour);

				this.FillSprite.color = this.ReadyColour;
			}
			else
			{
				this.BackgroundSprite.color = this.EmptyBackgroundColour;
				this.BoostBarMaterial.SetColor("_HologramStripeColor", this.EmptyBackgroundColour);

				this.FillSprite.color = this.EmptyColour;
			}
		}
	}
}
