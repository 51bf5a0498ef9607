/*
 * Drives a flying enemy through one pass of a battle: it appears at a spawn point, glides to a
 * spot 4.3 units along battleForward from the centre, charges and holds an attack, then eases away
 * and removes itself. SetupForBattle places it and starts RoutineMoveToDestination, which writes
 * FlightPos and hands control to RoutineUpdateFiring through the shared ActivityType value.
 * UpdateFixed adds a circular wobble to FlightPos each physics step, while UpdateNonFixed spins
 * the claw. On death it explodes, shakes the camera and removes the charge-up effect before
 * destroying its object.
 */
using System.Collections;

using UnityEngine;
    public class ClawFighterTherionBattle : Character
    {
        [SerializeField] Transform ClawTrans;
        [SerializeField] CircularMotionModule CircularMotionModule;
        [SerializeField] ChargeUpFX ChargeUp;
        [SerializeField] SoundData EngineSound;


        /// <summary>
        /// ActivityType starts at FlyingIn, the enum's default. The movement routine sets Attacking
        /// on arrival, then waits until the firing routine sets FlyingAway.
        /// </summary>
        private enum ClawFighterActivityType { FlyingIn, Attacking, FlyingAway }


        private ClawFighterActivityType ActivityType { get; set; }
        private Vector3 FlightPos { get; set; }
        private TherionBattleManager ShooterManager { get; set; }
        private Vector3 SavedSpawnPoint { get; set; }
        private float HeightY { get; set; }
        private float ClawAngle { get; set; }
        public override Vector3 PersonalRight { get; set; }
        private bool AlreadySubtractedFromActiveClawFighters { get; set; }


        public override void Initiate(RunnerStage runnerStage)
        {
            base.Initiate(runnerStage);
		    ChargeUp.BaseInitiate(this.RunnerStage);
        }
        public void SetupForBattle(TherionBattleManager shooterManager, Vector3 spawnPos, Vector3 battleCentre, Vector3 battleForward, Vector3 battleRight)
        {
            // HeightY lifts both the start and the destination above the given points. ClawAngle
            // gives each fighter its own starting claw angle.
            HeightY = Random.Range(1.75f, 2.15f);
            ClawAngle = Random.Range(0f, 360f);

            this.SetInHitView(true);
            this.SetInActiveView(true);

            // SavedSpawnPoint keeps the spawn point as given, before HeightY is added below.
            this.SavedSpawnPoint = spawnPos;
            this.PersonalForward = battleForward;
            this.PersonalRight = battleRight;

            spawnPos += Vector3.up * HeightY;

            // Interpolation is off while the body is placed at the spawn point and back on
            // afterwards, so the rigidbody does not blend from its previous pose to the new one.
            this.RB.interpolation = RigidbodyInterpolation.None;

            this.ShooterManager = shooterManager;

            this.FlightPos = spawnPos;
            this.Position3D = spawnPos;
            this.transform.position = spawnPos;
            this.transform.rotation = Quaternion.LookRotation(-battleForward);

            this.RB.interpolation = RigidbodyInterpolation.Interpolate;

            // Keeps the fighter's sideways offset: the projection of the spawn point's offset from
            // battleCentre on battleRight carries over to the destination.
            float scalar = Vector3.Dot(spawnPos - battleCentre, battleRight);
            Vector3 destinationPoint = battleCentre + (battleForward * 4.3f) + (Vector3.up * HeightY) + (battleRight * scalar);
            // The fly-away point is 10 units back along battleForward from the destination. That
            // is 4.3 - 10 = 5.7 units behind battleCentre on that axis, at the same height and
            // sideways offset.
            Vector3 flyAwayDestination = destinationPoint - (battleForward * 10f);


            // The circular offset added in UpdateFixed takes its direction from the stage and is
            // switched on here, before flight begins.
            CircularMotionModule.Dir = RunnerStage.GetEnemyCircularMotionDir;
            CircularMotionModule.EnableCircularMotion(1f, 2f);

            StartCoroutine(RoutineMoveToDestination(destinationPoint, flyAwayDestination));
        }
        public override void UpdateNonFixed()
        {
            this.UpdateDamageAccumulation();
            // The claw spins at 120 degrees per second and wraps below 360. For example, 359 + 2 =
            // 361 becomes 1.
            this.ClawAngle += Time.deltaTime * 120f;
            if (this.ClawAngle >= 360f)
            {
                this.ClawAngle -= 360f;
            }
            this.ClawTrans.transform.localEulerAngles = new Vector3(0f, 0f, this.ClawAngle);
        }
	    private IEnumerator RoutineMoveToDestination(Vector3 targetPos, Vector3 flyAwayPos)
	    {
		    //Move to the destination point
		    Vector3 startPos = FlightPos;
		    float timer = 0f;
		    float speed = 15f;
		    float flyAwaySpeed = 5f;

		    // Duration in seconds is distance over speed; for example, 30 units at 15 gives 2 s.
		    // Dividing deltaTime by it makes timer run from 0 to 1 over that time, whatever the
		    // distance.
		    float duration = Vector3.Distance(startPos, targetPos) / speed;
            bool hasPlayedEngineSound = false;

            while (timer < 1f)
		    {
                // While the stage cannot update, timer and FlightPos stay frozen but the loop
                // keeps yielding.
                if (Stage.CanUpdate)
                {
                    timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

                    //Ease
                    float easedTimer = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
                    // The engine sound plays once, shortly before the eased position reaches the
                    // destination.
                    if(!hasPlayedEngineSound && easedTimer > 0.9f)
                    {
                        hasPlayedEngineSound = true;
					    this.SoundPlayer.PlaySound(this.EngineSound);
				    }

				    FlightPos = Vector3.Lerp(startPos, targetPos, easedTimer);
                }
                yield return RunnerStage.YieldFixedUpdate;
            }
            this.ActivityType = ClawFighterActivityType.Attacking;


		    //Start attacking
            StartCoroutine(this.RoutineUpdateFiring());
            // Polls every frame until RoutineUpdateFiring sets FlyingAway. FlightPos stays put
            // meanwhile, because only this routine writes it.
            while(this.ActivityType == ClawFighterActivityType.Attacking)
            {
                yield return null;
            }


		    //Fly away
            timer = 0f;
            // Restarts from the current FlightPos at the slower flyAwaySpeed. With the 10-unit gap
            // set up in SetupForBattle, this takes 10 / 5 = 2 seconds, and EaseInSine starts
            // slowly and speeds up.
            startPos = FlightPos;
		    duration = Vector3.Distance(startPos, flyAwayPos) / flyAwaySpeed;

            while (timer < 1f)
		    {
                if (Stage.CanUpdate)
                {
                    timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

                    //Ease
                    float easedTimer = Calculations.GetEaseValue(timer, EaseType.EaseInSine);
				    FlightPos = Vector3.Lerp(startPos, flyAwayPos, easedTimer);
                }
                yield return RunnerStage.YieldFixedUpdate;
            }
            this.RemoveInstantly();
	    }
        private IEnumerator RoutineUpdateFiring()
        {
		    // State 0 waits 1.3 s, state 1 plays the charge-up for 0.8 s, and state 2 holds for
		    // 3.5 s before ActivityType becomes FlyingAway. That is 5.6 s after arrival, counting
		    // only time when the stage can update.
		    int state = 0;
		    float timer = 0f;
            float waitToChargeUpDuration = 1.3f;
            float chargeUpDuration = 0.8f;
            float expireDuration = 3.5f;

		    // If the fighter dies before reaching state 3, the loop ends without setting
		    // FlyingAway.
		    while (this.IsAlive && state < 3)
            {
                if (Stage.CanUpdate)
                {
                    timer += Time.deltaTime;

                    switch (state)
                    {
                        case 0:
                            if(timer >= waitToChargeUpDuration)
                            {
                                this.ChargeUp.Play();
                                timer = 0f;
                                state++;
                            }
                            break;
                        case 1:
                            if(timer >= chargeUpDuration)
                            {
                                if (!AlreadySubtractedFromActiveClawFighters)
                                {
                                    AlreadySubtractedFromActiveClawFighters = true;
                                }
                                this.ChargeUp.Stop();
                                timer = 0f;
                                state++;
                            }
                            break;
		                    case 2:
                            if(timer >= expireDuration)
                            {
                                this.ActivityType = ClawFighterActivityType.FlyingAway;
                                timer = 0f;
                                state++;
                            }
                            break;
                    }
                }
                yield return null;
            }
        }
	    public override void UpdateFixed()
	    {
            base.UpdateFixed();
            // Each physics step places the body at FlightPos plus a circular offset built from the
            // up axis and PersonalRight. The wobble therefore rides on top of whichever phase is
            // moving FlightPos.
            this.Position3D = this.FlightPos + this.CircularMotionModule.UpdateCircularMotion(Vector3.up, this.PersonalRight);
		    RB.MovePosition(this.Position3D);
	    }
	    protected override void RunDeathAction(DamageData damageData)
        {
            base.RunDeathAction(damageData);
		    this.ExplodingPartManager.Explode(this.RunnerStage, this.CentralPoint, damageData, false);
		    this.Explode();
		    this.RunnerStage.ShakeCamera(0.1f, 0.2f, null);
            this.ChargeUp.Remove();
		    Destroy(this.gameObject);
	    }
	    public override void UnregisterEnemy()
	    {
		    base.UnregisterEnemy();
            if (!AlreadySubtractedFromActiveClawFighters)
            {
                AlreadySubtractedFromActiveClawFighters = true;
            }
	    }
    }
