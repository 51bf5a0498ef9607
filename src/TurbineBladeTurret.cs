/*
 * Runs a Character, not a turret base, that stays parented to its token and fires in step with a
 * shared UniversalTimer. UpdateAngledPosition tracks whether the player is within a forward range.
 * It starts the charge-and-blast coroutine when the timer's counter, read at the token's offset,
 * drops below its previous value. SetupTurbineTurret must run before UpdateAngledPosition, because
 * it supplies the timer and the first counter. On death the effects stop, the model is hidden and
 * the death mesh and explosion appear.
 */
using System.Collections;
using UnityEngine;

public class TurbineBladeTurret : Character
{
    [SerializeField]
    private ChargeUpFX ChargeUp = null;

    [SerializeField]
    private PooledPTFX BlastPTFX = null;

    [SerializeField]
    private SoundData FireSound = null;

    [SerializeField]
    private PooledPTFX ExplosionPTFX = null;

    [SerializeField]
    private GameObject DeathMesh = null;

    /// <summary>
    /// The limit applies to the route-to-player vector projected onto PersonalForward.
    /// </summary>
    private const float DotZLimit = -4.2f;

    private bool InRange { get; set; }

    private float ShotCounter { get; set; }

    private UniversalTimer FiringUniversalTimer { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // set as child of token
        transform.SetParent(EnemyToken.transform);
        transform.position = EnemyToken.transform.position;
        transform.rotation = EnemyToken.transform.rotation;

        PersonalForward = MainRouteForward;
        PersonalUp = MainRouteUp;

        BlastPTFX.Initiate(null, RunnerStage);
    }

    public void SetupTurbineTurret(UniversalTimer universalTimer)
    {
        FiringUniversalTimer = universalTimer;
        // Starting 0.1 below the current counter keeps the next comparison from reading as a drop,
        // so the turret does not fire straight away.
        ShotCounter = FiringUniversalTimer.GetCounterFromOffset(EnemyToken.UniversalTimerOffset) - 0.1f;
    }

    public void UpdateAngledPosition()
    {
        if (InActiveView)
        {
            Vector3 routeFromTurretToPlayer = RunnerStage.RoutePosition - transform.position;
            float forwardDotPlayerPosition = Vector3.Dot(PersonalForward, routeFromTurretToPlayer);

            // The player enters range when the projection rises above -4.2 and leaves when it
            // falls below it. For example, a projection of -3 is in range and -5 is not.
            if (!InRange)
            {
                if (forwardDotPlayerPosition > DotZLimit)
                {
                    InRange = true;
                }
            }
            else
            {
                if (forwardDotPlayerPosition < DotZLimit)
                {
                    InRange = false;
                }
            }

            var currentTime = FiringUniversalTimer.GetCounterFromOffset(EnemyToken.UniversalTimerOffset);

            // A counter lower than last frame's means the timer wrapped, for example 0.98 then
            // 0.02, which gives one shot per cycle.
            if (InRange && currentTime < ShotCounter)
            {
                StartCoroutine(RoutineChargeUpAndFire());
            }

            ShotCounter = currentTime;
        }
        else
        {
            // Out of view, the range flag resets and ShotCounter is left as it was.
            InRange = false;
        }
    }

    private IEnumerator RoutineChargeUpAndFire()
    {
        int state = 0;
        float timer = 0f;

        ChargeUp.Play();

        float chargeUpTime = 0.65f;
        float blastHoldDuration = 0.75f;

        // The sequence runs a 0.65 s charge, then a 0.75 s blast, and ends early if the turret
        // dies.
        while (state < 2 && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (timer >= chargeUpTime)
                        {
                            ChargeUp.Stop();
                            BlastPTFX.Go(RunnerStage, true);
                            SoundPlayer.PlaySound(FireSound, transform.position);

                            timer = 0f;
                            state++;
                        }

                        break;
                    case 1:
                        if (timer >= blastHoldDuration)
                        {
                            BlastPTFX.Stop();
                            timer = 0f;
                            state++;
                        }

                        break;
                }
            }

            yield return null;
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        ChargeUp.Stop();
        BlastPTFX.Stop();
        IsVisible = false;
        DeathMesh.gameObject.SetActive(true);
        ExplosionPTFX.Go(RunnerStage, true);
    }

    public override void RemoveInstantly()
    {
        base.RemoveInstantly();
        // The whole GameObject is destroyed after the base removal.
        Destroy(gameObject);
    }
}
