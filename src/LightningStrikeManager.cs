/*
 * Fires a group of lightning strikes along pre-made splines in time with a shared UniversalTimer.
 * When the route becomes active, it instantiates a strike for each LightningStrikeSet, builds it
 * on the set's path and records its axis position. Unless IsTriggered is set, it then polls the
 * timer every frame and strikes each set whose counter has wrapped while the player is nearby.
 * Once the route stops being active, that loop removes every strike and empties the list. Trigger
 * instead fires the first set on demand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightningStrikeManager : RouteDependant {
    #region Serialized Fields
    // Set the clocked time
    [SerializeField] private UniversalTimer UniversalTimer;
    [SerializeField] private GameObject LightningStrikeObj;
    [SerializeField] private List<LightningStrikeSet> LightningStrikeList;
    [SerializeField] private bool IsTriggered;
    #endregion

    #region Public Functions
    public override void Initiate(RunnerStage runnerStage) {
        base.Initiate(runnerStage);

        if (UniversalTimer != null) {
            // The timer is given the manager's routes so both share the same route set.
            UniversalTimer.ConnectedRoutes = ConnectedRoutes;
        }
    }
    #endregion

    #region Private Functions
    protected override void BecameInActiveRoute(bool inView, bool isInstant) {
        base.BecameInActiveRoute(inView, isInstant);

        foreach (LightningStrikeSet set in LightningStrikeList) {
            // Each activation instantiates fresh strikes from the prefab, with no pool.
            set.LightningStrike = Instantiate(LightningStrikeObj).GetComponent<LightningStrike>();
            set.LightningStrike.InitiateNonPooled(RunnerStage, AttackerType.Neutral);
            set.LightningStrike.SetPreMadeSpline(set.Path);

            set.AxisPos = RunnerStage.GetAxisPos(set.LightningStrike.LightningCentre, transform.up, transform.right);

            // Seeding Timer with the offset gives the first wrap check a starting value to compare
            // against.
            set.Timer = set.TimerOffset;
        }

        if (!IsTriggered) {
            StartCoroutine(RoutineUpdateLightning());
        }
    }

    private IEnumerator RoutineUpdateLightning() {
        while (IsInActiveRoute) {
            if (Stage.CanUpdate) {
                foreach (LightningStrikeSet set in LightningStrikeList) {
                    float previousTimer = set.Timer;
                    // A counter lower than last frame's means it has wrapped. For example, a drop
                    // from 0.95 to 0.02 fires once.
                    set.Timer = UniversalTimer.GetCounterFromOffset(set.TimerOffset);

                    // Check if has looped
                    if (set.Timer < previousTimer) {
                        float relativeX = set.AxisPos.x - RunnerStage.AxisPosition.x;

                        // Strikes only fire between 7 units behind and 14 units ahead of the
                        // stage's axis x. For example, a set at x 20 with the player at 10 gives
                        // 10, so it fires.
                        if (relativeX < 14f && relativeX > -7f) {
                            StartCoroutine(RoutineStrike(set));
                        }
                    }
                }
            }

            yield return null;
        }

        // clean up
        List<LightningStrikeSet> listToRemove = new List<LightningStrikeSet>(LightningStrikeList);
        foreach (LightningStrikeSet set in listToRemove) {
            set.Remove();
            LightningStrikeList.Remove(set);
        }
    }

    /// <summary>
    /// Shows the charge effect at the path's end, waits ChargeUpDuration, flashes the screen white,
    /// then fires a single non-held strike.
    /// </summary>
    private IEnumerator RoutineStrike(LightningStrikeSet lightningStrikeSet) {
        lightningStrikeSet.LightningStrike.StartChargeUp();

        yield return new WaitForSeconds(lightningStrikeSet.ChargeUpDuration);

        RunnerStage.CreateFlashFade(FaderColour.White, 0.25f, 0.25f);

        lightningStrikeSet.LightningStrike.FireStrikeLightning();
    }
    #endregion

    #region Trigger
    public void Trigger() {
        // Requires a non-empty list whose first set already holds a built strike.
        StartCoroutine(RoutineStrike(LightningStrikeList[0]));
    }
    #endregion
}
