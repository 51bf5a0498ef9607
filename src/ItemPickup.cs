/*
 * Base pickup. Initiate runs once per instance to hide every visual and keep the collect collider
 * uncollectable, then each Go spawns the item, shows its visuals and starts the coroutine matching
 * its movement type. The IsActive flag is set in Go and cleared in Remove, and it is what ends
 * most of the looping coroutines. Collect plays the effects, calls the overridable ItemCollected
 * hook and records the Id when asked. Remove then hides everything and either returns the item to
 * its pool after a delay or destroys it.
 */
using UnityEngine;

public class ItemPickup : MonoBehaviour
{
	public Rigidbody RB;

	public ItemMovementType MovementType;
	public bool CanBeSuckedIn;

	public ParticleSystem PTFX;
	public LightControl Light;
	public TrailRenderer Trail;
	public Collider CollectCollider;
	public Animator Animator;
	public MeshRenderer MeshRenderer;
	public SpriteRenderer SpriteRenderer;
	public SpriteAnimator SpriteAnimator;
	public SoundData CollectSound;
	public ParticleSystem CollectPTFX;
	/// <summary>
	/// Distance to the player's position at or below which the fly-into-player routine collects the
	/// item.
	/// </summary>
	public float CollectDistance = 0.45f;

	public virtual string IdPrefix { get { return null; } }

	/// <summary>
	/// Inspector movement type captured in Initiate, so each Go can restore it after a previous
	/// activation switched MovementType.
	/// </summary>
	private ItemMovementType BaseMovementType { get; set; }
	public ItemToken ItemToken { get; set; }
	public bool RecordItem { get; set; }
	public string Id { get; set; }

	protected RunnerStage RunnerStage { get; set; }
	protected Transform SpinAxisTrans { get; set; }

	private Camera Cam { get; set; }
	private bool _IsActive;
	protected bool IsActive { get { return _IsActive; } set { _IsActive = value; } }

	private ItemPool ItemPool { get; set; }
	/// <summary>
	/// Cached wait of ReturnToPoolWaitTime seconds, created only when a pool exists and reused by
	/// every delayed return.
	/// </summary>
	private YieldInstruction YieldReturnToPool { get; set; }

	protected int ItemID { get; set; }

	/// <summary>
	/// Camera speed above which static and circling items drift with the camera instead of holding
	/// their spawn point.
	/// </summary>
	private const float MinimumCamSpeedToEnableItemFollow = 9f;
	/// <summary>
	/// Fraction of camera velocity applied to drifting items, so they move at half the camera's
	/// speed and fall behind it.
	/// </summary>
	private const float ItemCamFollowSpeedMultiplier = 0.5f;
	/// <summary>
	/// Distance from the player's central point within which an equipped item magnet pulls the item
	/// in.
	/// </summary>
	private const float MagnetiseDistance = 11f;
	/// <summary>
	/// Layer the collect collider is put on while the item may be collected; the default layer is
	/// used whenever it must not be.
	/// </summary>
	private const int PlayerCollectionLayer = 25;
	private const int RenderTexturesLayer = 31;
	/// <summary>
	/// Seconds between Remove and the return to the pool; subclasses may lengthen it.
	/// </summary>
	protected virtual float ReturnToPoolWaitTime { get { return 0.4f; } }

	/// <summary>
	/// Must run before any Go: stores the stage and pool, captures the base movement type and
	/// leaves the item hidden and uncollectable.
	/// </summary>
	public virtual void Initiate(ItemPool itemPool, RunnerStage runnerStage)
	{
		RunnerStage = runnerStage;
		ItemPool = itemPool;

		BaseMovementType = MovementType;

		if(CollectCollider)
		{
			CollectCollider.gameObject.layer = Constants.Layers.Default;
		}
		if(SpriteRenderer)
		{
			SpriteRenderer.enabled = false;
		}
		if(Animator != null)
		{
			Animator.enabled = false;
		}
		if(MeshRenderer)
		{
			SpinAxisTrans = MeshRenderer.transform;
			MeshRenderer.enabled = false;
		}
		if(PTFX)
		{
			PTFX.Stop();
		}
		if(Light)
		{
			Light.Initiate();
			Light.IsVisible = false;
		}
		if (Trail)
		{
			Trail.emitting = false;
			Trail.enabled = false;
		}
		if(ItemPool != null)
		{
			YieldReturnToPool = new WaitForSeconds(ReturnToPoolWaitTime);
		}
	}

	/// <summary>
	/// Activates the item at pos. Interpolation is switched off while the item is placed and
	/// switched back on at the end, so the jump to the new position is not smoothed.
	/// </summary>
	public virtual void Go(Vector3 pos, Quaternion rotation, Vector3 force, ItemToken itemToken, bool grows, FindScreenType findScreenType, bool usesNewMovementType = false, ItemMovementType movementType = ItemMovementType.Static, int itemId = 0)
	{
		ItemID = itemId;

		if(RB)
		{
			RB.interpolation = RigidbodyInterpolation.None;
		}
		// An override movementType is honoured only when the base type is not FlyIntoPlayer;
		// otherwise the base type is restored, undoing changes such as the magnet's switch to
		// FlyIntoPlayer.
		if(usesNewMovementType && BaseMovementType != ItemMovementType.FlyIntoPlayer)
		{
			MovementType = movementType;
		}
		else
		{
			MovementType = BaseMovementType;
		}
		transform.position = pos;

		ItemToken = itemToken;
		// Links the token back to this pickup and marks it active.
		if (itemToken != null)
		{
			itemToken.IsActive = true;
			itemToken.ItemPickup = this;
		}
		if(Animator != null)
		{
			Animator.enabled = true;
		}
		// Sprite items are always placed with identity rotation; other items take the given
		// rotation.
		if(SpriteRenderer)
		{
			SpriteRenderer.enabled = true;
			transform.rotation = Quaternion.identity;
		}
		else
		{
			transform.rotation = rotation;
		}

		IsActive = true;

		Cam = RunnerStage.CamBase.Cam;

		// Items without a token get a periodic off-screen check that removes them once they leave
		// view.
		if (ItemToken == null)
		{
			StartCoroutine(RoutineUpdateOnScreen());
		}

		// Growing items stay uncollectable until RoutineGrow finishes and moves the collider onto
		// the collection layer.
		if (!grows)
		{
			if(CollectCollider)
			{
				CollectCollider.gameObject.layer = PlayerCollectionLayer;
			}
		}
		else
		{
			StartCoroutine(RoutineGrow());
		}

		if(MeshRenderer)
		{
			MeshRenderer.enabled = true;
		}
		if (SpriteAnimator)
		{
			SpriteAnimator.PlayAnim(0);
		}
		if (Light)
		{
			Light.IsVisible = true;
		}
		if(Trail)
		{
			Trail.enabled = true;
			Trail.emitting = true;
		}
		if(PTFX)
		{
			PTFX.Play();
		}

		// Only the static, static-rotating and burst-out cases search for a magnet; flying and
		// circling items never do.
		bool useMagnetCheck = false;
		switch (MovementType)
		{
			case ItemMovementType.Static:
				if (RunnerStage.CamSpeed > MinimumCamSpeedToEnableItemFollow)
				{
					StartCoroutine(RoutineFollowCamera(pos));
				}
				else
				{
					if(findScreenType == FindScreenType.On)
					{
						FindWayOntoScreen(pos);
					}
				}
				useMagnetCheck = true;
				break;

			case ItemMovementType.Circling:
				StartCoroutine(RoutineUpdateCirclingPosition());
				break;

			// Stored as Static so RoutineFollowCamera's loop condition holds; the spin runs in its
			// own coroutine on SpinAxisTrans.
			case ItemMovementType.StaticRotating:
				MovementType = ItemMovementType.Static;
				StartCoroutine(RoutineUpdateStaticRotation());

				if (RunnerStage.CamSpeed > MinimumCamSpeedToEnableItemFollow)
				{
					StartCoroutine(RoutineFollowCamera(pos));
				}
				else
				{
					if(findScreenType == FindScreenType.On)
					{
						FindWayOntoScreen(pos);
					}
				}
				useMagnetCheck = true;
				break;

			case ItemMovementType.FlyIntoPlayer:
				StartCoroutine(RoutineFlyIntoPlayer(force));
				break;

			case ItemMovementType.FlyToTherion:
				StartCoroutine(RoutineFlyToTherion(pos));
				break;

			// Burst-out items whose inspector type is StaticRotating keep spinning while they
			// move.
			case ItemMovementType.BurstOut:
				StartCoroutine(RoutineUpdateBurstOut(pos, force));
				if(BaseMovementType == ItemMovementType.StaticRotating)
				{
					StartCoroutine(RoutineUpdateStaticRotation());
				}
				useMagnetCheck = true;
				break;
        }

        if(useMagnetCheck && CanBeSuckedIn)
		{
			StartCoroutine(RoutineSearchForMagnet());
		}

        if (RB)
		{
			RB.interpolation = RigidbodyInterpolation.Interpolate;
		}
	}

	/// <summary>
	/// Every 0.4 seconds builds a 30 by 30 rect centred on the item's route-axis position relative
	/// to the stage's axis position, and removes the item once that rect no longer overlaps the
	/// screen rect.
	/// </summary>
	private System.Collections.IEnumerator RoutineUpdateOnScreen()
	{
		YieldInstruction checkInterval = new WaitForSeconds(0.4f);
		Vector3 up = RunnerStage.MainRouteData.UpDir;
		Vector3 right = RunnerStage.MainRouteData.RightDir;
		Vector2 activeViewSize = new Vector2(30, 30);
		Vector2 activeViewSizeHalf = activeViewSize * 0.5f;
		while (IsActive)
		{
			if (Stage.CanUpdate)
			{
				Vector2 pos = RunnerStage.GetAxisPos(transform.position, up, right) - RunnerStage.AxisPosition;
				Rect rect = new Rect(pos - activeViewSizeHalf, activeViewSize);
				if (!RunnerStage.ScreenController.ScreenRect.Overlaps(rect))
				{
					Remove();
				}
			}
			yield return checkInterval;
		}
	}

	/// <summary>
	/// If the spawn point lies outside the screen rect shrunk by 2.4 on each horizontal side and
	/// 1.2 on each vertical side, the item switches to BurstOut. It is pushed toward the route
	/// position at 6.5 plus 1.1 times the camera velocity, and the push decays at 3.5 per second
	/// instead of 1.5. Example: a 20 unit wide screen leaves a 15.2 unit wide target area.
	/// </summary>
	private void FindWayOntoScreen(Vector3 pos)
	{
		Vector3 up = RunnerStage.MainRouteData.UpDir;
		Vector3 right = RunnerStage.MainRouteData.RightDir;

		Vector2 itemPosAxes = RunnerStage.GetAxisPos(transform.position, up, right) - RunnerStage.AxisPosition;
		Rect screenRect = RunnerStage.ScreenController.ScreenRect;
		float screenBound = 2.4f;
		screenRect.xMax -= screenBound;
		screenRect.xMin += screenBound;
		screenBound = 1.2f;
		screenRect.yMax -= screenBound;
		screenRect.yMin += screenBound;

		if (!screenRect.Contains(itemPosAxes))
		{
			MovementType = ItemMovementType.BurstOut;
			Vector3 force = Calculations.GetDirBetween2Vectors(pos, RunnerStage.RoutePosition) * 6.5f + RunnerStage.CameraVelocity * 1.1f;
			StartCoroutine(RoutineUpdateBurstOut(pos, force, 3.5f));
		}
	}

	/// <summary>
	/// Scales the item from 0.1 to 1 over 0.5 seconds of unpaused time on an ease-out sine curve,
	/// then puts the collider on the collection layer.
	/// </summary>
	private System.Collections.IEnumerator RoutineGrow()
	{
		float timer = 0;
		const float growthDuration = 0.5f;
		const float scaleStart = 0.1f;
		const float scaleEnd = 1;
		while (timer < 1)
		{
			if (Stage.CanUpdate)
			{
				// At 60 fps each frame adds about 0.0167 / 0.5 = 0.033, so the timer reaches 1
				// after about 30 frames.
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / growthDuration);
				float a = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
				float scale = Mathf.Lerp(scaleStart, scaleEnd, a);
				transform.localScale = new Vector3(scale, scale, scale);
			}
			yield return null;
		}

		if (CollectCollider)
		{
			CollectCollider.gameObject.layer = PlayerCollectionLayer;
		}
	}

	/// <summary>
	/// Makes Collect add this Id to the game data's collected item list.
	/// </summary>
	public void SetAsRecordableItem (string id)
	{
		RecordItem = true;
		Id = id;
	}

	/// <summary>
	/// These do nothing here; the weapon and module pickups override them to take their data.
	/// </summary>
	public virtual void SetWeaponData(WeaponBaseData weaponBaseData, WeaponDropMovementMode movementMode, Vector3 dir, float force = 0, FunctionBool collectFunction = null) { }
	public virtual void SetModuleData(ModuleBaseData moduleBaseData, WeaponDropMovementMode movementMode, Vector3 dir, float force = 0, FunctionBool collectFunction = null) { }

	/// <summary>
	/// Moves the whole hierarchy onto the render-texture layer and removes the Rigidbody, so the
	/// object no longer takes part in physics.
	/// </summary>
	public void SetAsRenderTextureItem()
	{
		foreach (Transform trans in gameObject.GetComponentsInChildren<Transform>())
		{
			trans.gameObject.layer = RenderTexturesLayer;
        }
		if (RB != null)
		{
			Destroy(RB);
		}
	}

	/// <summary>
	/// Moves from pos by the force each fixed step while the force shrinks toward zero by dec units
	/// per second. Example: a force of magnitude 6 with dec 1.5 drifts for 4 seconds. The loop
	/// stops early if the item is deactivated or its movement type changes, for example when a
	/// magnet switches it to FlyIntoPlayer.
	/// </summary>
	private System.Collections.IEnumerator RoutineUpdateBurstOut(Vector3 pos, Vector3 force, float dec = 1.5f)
	{
		bool moving = true;
		while (IsActive && moving && MovementType == ItemMovementType.BurstOut)
		{
			if (Stage.CanUpdate)
			{
				force = Vector3.MoveTowards(force, Vector3.zero, Time.deltaTime * dec);
				pos += force * Time.deltaTime;

				// The position is accumulated locally and pushed to the body, not read back from
				// it.
				RB.MovePosition(pos);

				if (force == Vector3.zero)
				{
					moving = false;
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Each fixed step shifts the item by half the camera velocity, and stops once the type is no
	/// longer Static.
	/// </summary>
	private System.Collections.IEnumerator RoutineFollowCamera(Vector3 pos)
	{
		while (IsActive && MovementType == ItemMovementType.Static)
		{
			if (Stage.CanUpdate)
			{
				pos += RunnerStage.CameraVelocity * ItemCamFollowSpeedMultiplier * Time.deltaTime;
				RB.MovePosition(pos);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Circles the item in the route's right/up plane around a base point. The radius eases from 0
	/// to 1.4 over 1.7 seconds and the angle advances 80 degrees per second, so one loop takes 4.5
	/// seconds.
	/// </summary>
	private System.Collections.IEnumerator RoutineUpdateCirclingPosition()
	{
		float radiusTarget = 1.4f;
		float radiusTime = 0;
		const float radiusChangeDuration = 1.7f;
		EaseType radiusChangeEase = EaseType.EaseInOutSine;

		float circleAngle = 0;
		float circularSpeed = 80;

		Vector2 angleElipse = new Vector2(1, 1);
		float radius = 0;
		const float angle360 = 360;

		Vector3 forwardDir = RunnerStage.MainRouteData.ForwardDir;
		Vector3 rightDir = RunnerStage.MainRouteData.RightDir;
		Vector3 upDir = RunnerStage.MainRouteData.UpDir;

		// The base point is the item position moved along the forward axis onto the plane through
		// the route position.
		float forwardDist = Vector3.Dot(forwardDir, transform.position - RunnerStage.RoutePosition);
		Vector3 basePos = transform.position - forwardDir * forwardDist;

		// Decided once at the start; later changes in camera speed do not switch following on or
		// off.
		bool followsCamera = false;
		if (RunnerStage.CamSpeed > MinimumCamSpeedToEnableItemFollow)
		{
			followsCamera = true;
		}

		while (IsActive)
		{
			if (Stage.CanUpdate)
			{
				if (radiusTime < 1)
				{
					radiusTime = Mathf.MoveTowards(radiusTime, 1, Time.deltaTime / radiusChangeDuration);
					radius = Calculations.GetEaseValue(radiusTime, radiusChangeEase) * radiusTarget;
				}

				circleAngle += circularSpeed * Time.deltaTime;
				// Wraps the angle back into 0 to 360.
				if (circleAngle >= angle360)
				{
					circleAngle -= angle360;
				}

				Vector3 offset = Calculations.GetPointAroundOval(radius, circleAngle, angleElipse);

				if (followsCamera)
				{
					basePos += RunnerStage.CameraVelocity * ItemCamFollowSpeedMultiplier * Time.deltaTime;
				}

				Vector3 pos = basePos + rightDir * offset.x + upDir * offset.y;
				RB.MovePosition(pos);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Same circling as RoutineUpdateCirclingPosition, but in camera-connected coordinates. The
	/// centre is converted from the item position and slides toward negative x, with a speed that
	/// rises linearly by 1/7 per second and reaches 2 after 14 seconds. Each step's result is
	/// converted back to a 3D position.
	/// </summary>
	private System.Collections.IEnumerator RoutineUpdateCameraConnectedPosition()
	{
		Vector3 camPos = RunnerStage.GetCamConnectedPosition(transform.position);
		transform.position = RunnerStage.GetPosition3D(camPos);

		float radiusTarget = 1.4f;
		float radiusTime = 0;
		const float radiusChangeDuration = 1.7f;
		EaseType radiusChangeEase = EaseType.EaseInOutSine;

		float circleAngle = 0;
		float circularSpeed = 80;

		Vector2 angleElipse = new Vector2(1, 1);
		float radius = 0;
		const float angle360 = 360;

		float sidewaysSpeed = 0;
		float sidewaysSpeedTarget = 2;
		const float sidewaysSpeedChangeDuration = 7;

		while (IsActive)
		{
			if (Stage.CanUpdate)
			{
				if (radiusTime < 1)
				{
					radiusTime = Mathf.MoveTowards(radiusTime, 1, Time.deltaTime / radiusChangeDuration);
					radius = Calculations.GetEaseValue(radiusTime, radiusChangeEase) * radiusTarget;
				}

				circleAngle += circularSpeed * Time.deltaTime;
				if (circleAngle >= angle360)
				{
					circleAngle -= angle360;
				}

				Vector3 offset = Calculations.GetPointAroundOval(radius, circleAngle, angleElipse);

				sidewaysSpeed = Mathf.MoveTowards(sidewaysSpeed, sidewaysSpeedTarget, Time.deltaTime / sidewaysSpeedChangeDuration);

				camPos -= Vector3.right * sidewaysSpeed * Time.deltaTime;

				Vector3 pos = RunnerStage.GetPosition3D(camPos + offset);
				RB.MovePosition(pos);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Homes in on the player every frame. Speed ramps from 5 to 15 over one second, and velocity
	/// turns toward the player by six times the speed per second. Camera velocity is added so the
	/// chase happens relative to the moving view.
	/// </summary>
	private System.Collections.IEnumerator RoutineFlyIntoPlayer(Vector3 force)
	{
		Player player = RunnerStage.Player;
		float speedTime = 0;
		const float speedStart = 5;
		const float speedTarget = 15;
		Vector3 velocity = force * speedStart;
		const float speedUpDuration = 1;

		const float suckInDistanceMax = 2.5f;
		const float suckInDistanceMult = 1 / suckInDistanceMax;

		const float suckInSpeedMin = 1;
		const float suckInSpeedMax = 8;

		while (IsActive)
		{
			if (Stage.CanUpdate)
			{
				speedTime = Mathf.MoveTowards(speedTime, 1, Time.deltaTime / speedUpDuration);
				float speed = Mathf.Lerp(speedStart, speedTarget, speedTime);

				Vector3 dir = Calculations.GetDirBetween2Vectors(transform.position, player.Position3D) * speed;
				velocity = Vector3.MoveTowards(velocity, dir, Time.deltaTime * speed * 6);

				transform.position += (velocity + RunnerStage.CameraVelocity) * Time.deltaTime;

				float dist = Vector3.Distance(transform.position, player.Position3D);
				// Within 2.5 units an extra pull moves the item straight at the player at 1 to 8
				// units per second, faster when closer. Example: at distance 1 the factor is 1.5 /
				// 2.5 = 0.6, giving 1 + 0.6 * 7 = 5.2.
				if (dist < suckInDistanceMax)
				{
					float a = Mathf.Clamp(suckInDistanceMax - dist, 0, suckInDistanceMax);
					float suckSpeed = Mathf.Lerp(suckInSpeedMin, suckInSpeedMax, a * suckInDistanceMult);
					transform.position = Vector3.MoveTowards(transform.position, player.Position3D, Time.deltaTime * suckSpeed);

					// Collect clears IsActive, which ends this loop.
					if (dist <= CollectDistance)
					{
						Collect();
					}
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Moves in a straight line toward the Therion's central point, captured at the start, at 3.5
	/// units per second with a parabolic lift of up to 1.25 on y, then collects. Example: 7 units
	/// away gives a 2 second flight; the lift term is 1.25 at timer 0.5 and 0 at timers 0 and 1.
	/// </summary>
	private System.Collections.IEnumerator RoutineFlyToTherion(Vector3 pos)
	{
		const float speed = 3.5f;
		Vector3 startPos = pos;
		Vector3 targetPos = RunnerStage.PlayerControl.Therion.CentralPoint;
		float timer = 0;
		float dist = Vector3.Distance(startPos, targetPos);
		float duration = dist / speed;

		const float height = 1.25f;

		while (timer < 1)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
				Vector3 posLerped = Vector3.Lerp(startPos, targetPos, timer);
				float y = startPos.y + (targetPos.y - startPos.y) * timer + height * (1 - Mathf.Abs(0.5f - timer) / 0.5f * (Mathf.Abs(0.5f - timer) / 0.5f));
				RB.MovePosition(new Vector3(posLerped.x, y, posLerped.z));
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		Collect();
	}

	/// <summary>
	/// Spins SpinAxisTrans, the mesh renderer's transform, about world up at 140 degrees per second
	/// while active; items without a mesh renderer are left unrotated.
	/// </summary>
	private System.Collections.IEnumerator RoutineUpdateStaticRotation()
	{
		float rotSpeed = 140;
		while (IsActive)
		{
			if (Stage.CanUpdate && SpinAxisTrans != null)
			{
				SpinAxisTrans.transform.Rotate(Vector3.up, rotSpeed * Time.deltaTime, Space.World);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Five times a second, checks whether an item magnet is equipped, the item is within 11 units
	/// of the player's central point, and the player is alive and not in free movement. If all
	/// hold, it plays the magnet effect and switches to FlyIntoPlayer, which also ends any
	/// burst-out or camera-follow loop.
	/// </summary>
	private System.Collections.IEnumerator RoutineSearchForMagnet()
	{
		float timer = 0;
		const float interval = 0.2f;
		bool hasBeenMagnetised = false;
		PlayerControl playerControl = RunnerStage.PlayerControl;
		Player player = playerControl.Player;
		CurrentGameData currentGameData = RunnerStage.CurrentGameData;
		while (!hasBeenMagnetised)
		{
			if(Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				if(timer >= interval)
				{
					timer = 0;
					if(playerControl.ModuleManager.ItemMagnetEquipped && Vector3.Distance(transform.position, player.CentralPoint) < MagnetiseDistance && playerControl.AutoMovementMode != AutoMovmentMode.FreeMovement && player.IsAlive)
					{
						playerControl.ModuleManager.PlayItemMagmentPTFX();
						MovementType = ItemMovementType.FlyIntoPlayer;
						StartCoroutine(RoutineFlyIntoPlayer(Vector3.zero));
						hasBeenMagnetised = true;
					}
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Does nothing unless active, so repeated calls collect at most once per activation.
	/// </summary>
	public void Collect()
	{
		if (IsActive)
		{
			RunnerStage.SoundPlayer.PlaySound(CollectSound, transform.position);
			if (CollectPTFX)
			{
				CollectPTFX.Play();
				// Without a pool the item is destroyed 2 seconds after Remove, so the effect is
				// detached and destroyed on its own after 2.5 seconds.
				if (ItemPool == null)
				{
					CollectPTFX.transform.SetParent(null);
					Destroy(CollectPTFX.gameObject, 2.5f);
				}
			}

			// Runs before Remove, so overrides still see the token, which Remove clears for pooled
			// items.
			ItemCollected();
			if (RecordItem && Id != null)
			{
				RunnerStage.CurrentGameData.CollectedItemList.Add(Id);
			}
			Remove();
		}
	}

	/// <summary>
	/// Overridden by each pickup type to apply its effect; empty here.
	/// </summary>
	protected virtual void ItemCollected()
	{

	}

	/// <summary>
	/// Deactivates once. Clearing IsActive ends the coroutines whose loops check it, and moving the
	/// collider back to the default layer stops the hidden item from being collected. The light
	/// fades over 0.15 seconds.
	/// </summary>
	public virtual void Remove()
	{
		if (IsActive)
		{
			IsActive = false;

			if(CollectCollider)
			{
				CollectCollider.gameObject.layer = Constants.Layers.Default;
			}
			if (SpriteAnimator)
			{
				SpriteAnimator.AnimationOn = false;
			}
			if (Animator != null)
			{
				Animator.enabled = false;
			}
			if(SpriteRenderer)
			{
				SpriteRenderer.enabled = false;
			}
			if(MeshRenderer)
			{
				MeshRenderer.enabled = false;
			}
			if(Light)
			{
				Light.FadeOutLight(0.15f);
			}
			if(Trail)
			{
				Trail.emitting = false;
				Trail.enabled = false;
			}
			if(PTFX)
			{
				PTFX.Stop();
			}

			if (RB)
			{
				RB.interpolation = RigidbodyInterpolation.None;
			}

			// Pooled items drop their token and go back after ReturnToPoolWaitTime; unpooled items
			// are destroyed after 2 seconds.
			if(ItemPool != null)
			{
				ItemToken = null;
				StartCoroutine(RoutineReturnToPoolDelay());
			}
			else
			{
				Destroy(gameObject, 2);
			}
		}
	}

	private System.Collections.IEnumerator RoutineReturnToPoolDelay()
	{
		yield return YieldReturnToPool;
		ItemPool.ReturnItem(this);
	}
}
