/*
 * Animates a character swivelling to face a new direction and passes the eased angle to it each
 * frame. Turn starts RoutineTurn when the module is idle. Otherwise it stores one request, which
 * is replayed after the current turn and a short after-turn pause. A forced call stops a running
 * routine and drops the queued turn; ForceTurn applies the final angle at once.
 */
using UnityEngine;
using System.Collections;

public class TurnModule : MonoBehaviour
{

    private struct TurnData
    {

        public int TargetDir;
        public float TurnDuration;
        public float TurnStartProgress;
        public bool StartFromHalfway;

        public TurnData (int targetDir, float turnDuration, float turnStartProgress, bool startFromHalfway)
        {
            TargetDir = targetDir;
            TurnDuration = turnDuration;
            TurnStartProgress = turnStartProgress;
            StartFromHalfway = startFromHalfway;
        }

    }

    [SerializeField] float SwivelMultiplier = -180;
    [SerializeField] float AfterTurnTimeLimit = 0.35f;

    public bool IsTurning { get; set; }

    private bool IsAfterTurn { get; set; }

    private TurnData QueuedTurnData { get; set; }

    private bool HasQueuedTurn { get; set; }

    [SerializeField] private Character Parent;

    private const string ROUTINE_TURN = "RoutineTurn";

    public FunctionInt TurnFunction { get; set; }

    public void Turn (int targetDir, float turnDuration = Constants.DefaultTurnDuration, float turnStartProgress = 0, bool startFromHalfway = false, bool forced = false)
    {

        if ((IsTurning == false && IsAfterTurn == false) || forced == true) {

            if (Parent.FacingDir != targetDir || forced == true) {

                if (forced == true && (IsTurning == true || IsAfterTurn == true)) {
                    HasQueuedTurn = false;
                    StopCoroutine (ROUTINE_TURN);
                }

                IsTurning = true;

                if (TurnFunction != null) {
                    TurnFunction (targetDir);
                }

                StartCoroutine (ROUTINE_TURN, new TurnData (targetDir, turnDuration, turnStartProgress, startFromHalfway));

            }

        }
        else {

            // While a turn runs, FacingDir already holds that turn's target, because RoutineTurn
            // sets it first. A request for that same direction therefore clears the queue instead
            // of adding to it.
            if (Parent.FacingDir != targetDir) {

                HasQueuedTurn = true;
                QueuedTurnData = new TurnData (targetDir, turnDuration, turnStartProgress, startFromHalfway);

            }
            else {
                HasQueuedTurn = false;
            }

        }

    }

    private int PreviousFacingDir { get; set; }

    public void ForceTurn (int targetDir)
    {

        PreviousFacingDir = Parent.FacingDir;
        Parent.ForceFacingDir (targetDir);
        UpdateParentTurn (targetDir, 1);

    }

    public void ForceStop ()
    {
        StopCoroutine (ROUTINE_TURN);
    }

    /// <summary>
    /// A TargetDir of 0 runs the timer only to 0.5, which is a half swivel. The timer advances by
    /// deltaTime divided by TurnDuration, so a 0.5 second turn at 60 frames per second moves about
    /// 0.033 per frame. It pauses while the stage cannot update. StartFromHalfway maps the eased
    /// value into the range 0.5 to 1.
    /// </summary>
    IEnumerator RoutineTurn (TurnData turnData)
    {

        PreviousFacingDir = Parent.FacingDir;
        Parent.ForceFacingDir (turnData.TargetDir);

        float timer = turnData.TurnStartProgress;
        float timerTarget = 1;

        if (turnData.TargetDir == 0) {
            timerTarget = 0.5f;
        }

        while (timer < timerTarget) {

            if (Stage.CanUpdate == true) {

                timer = Mathf.MoveTowards (timer, timerTarget, Time.deltaTime / turnData.TurnDuration);

                float progress = 0;

                if (turnData.StartFromHalfway == false) {
                    progress = Calculations.GetEaseValue (timer, EaseType.EaseInOutSine);
                }
                else {
                    progress = 0.5f + (Calculations.GetEaseValue (timer, EaseType.EaseInOutSine) * 0.5f);
                }

                UpdateParentTurn (turnData.TargetDir, progress);

            }

            yield return null;
        }

        IsTurning = false;
        IsAfterTurn = true;

        yield return new WaitForSeconds (AfterTurnTimeLimit);

        IsAfterTurn = false;

        // Only the queued direction and duration are passed on; start progress and the halfway
        // flag use their defaults.
        if (HasQueuedTurn == true && Parent.IsAlive == true) {
            HasQueuedTurn = false;
            Turn (QueuedTurnData.TargetDir, QueuedTurnData.TurnDuration);
        }

    }

    /// <summary>
    /// With SwivelMultiplier at -180, direction 1 sends -180 at progress 0 and 0 at progress 1, and
    /// any other direction sends 0 to -180. Direction 0 uses the opposite of the facing before the
    /// turn, so a half turn from facing 1 stops at -90.
    /// </summary>
    public void UpdateParentTurn (int targetDir, float progress)
    {

        int dir = targetDir;
        if (targetDir == 0) {
            dir = -PreviousFacingDir;
        }

        if (dir == 1) {
            Parent.TurnModuleUpdate ((1 - progress) * SwivelMultiplier);
        }
        else {
            Parent.TurnModuleUpdate (progress * SwivelMultiplier);
        }

    }

}
