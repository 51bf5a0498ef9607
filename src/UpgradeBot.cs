/*
 * Runs a drone as a state machine in one coroutine that steps on fixed updates. The drone flies in
 * from an offset start, then cycles through three points on a small oval. At each point it fires
 * its beam at a repair point above the center. Once FlyAway is called, it finishes the current
 * cycle, flies back to the start and destroys itself. Id 1 works on the right side after a 0.5 s
 * delay. Any other id works on the left.
 */
using System.Collections;
using UnityEngine;

public class UpgradeBot : MonoBehaviour {

    public bool IsActive { get; set; }
    private bool ReadyToFlyAway { get; set; }
    [SerializeField] private Rigidbody RB;
    [SerializeField] private LaserBeam UpgradeBeam;
    [SerializeField] private Transform Turret;
    [SerializeField] private CircularMotionModule CircularMotionModule;

    private RunnerStage RunnerStage { get; set; }

    public void Initiate(RunnerStage runnerStage, Vector3 centralPoint, int i) {
        RunnerStage = runnerStage;
        IsActive = true;

        // The beam is detached and reset to the world origin, so it no longer moves with the bot's
        // transform.
        UpgradeBeam.transform.SetParent(null);
        UpgradeBeam.transform.position = Vector3.zero;
        UpgradeBeam.transform.localEulerAngles = Vector3.zero;
        UpgradeBeam.Initiate(runnerStage, AttackerType.None);

        StartCoroutine(RoutineUpdate(centralPoint, Vector3.up, Vector3.right, Vector3.forward, i));
    }

    private IEnumerator RoutineUpdate(Vector3 centralPoint, Vector3 up, Vector3 right, Vector3 forward, int id) {
        // Mirrors the layout: side -1 puts the bot on the left, and 1 (id 1 only) puts it on the
        // right.
        int side = -1;

        if (id == 1) {
            side = 1;
            yield return new WaitForSeconds(0.5f);
        }

        right *= side;

        // With centralPoint at the origin, id 1 gives (0.7, 1.15, -0.45) and other ids give (-0.7,
        // 1.15, -0.45).
        Vector3 basePos = centralPoint + (up * 1.15f) + (right * 0.7f) - (forward * 0.45f);

        // Interpolation is off while the bot is placed at its start, then turned back on, so it
        // jumps there directly.
        RB.interpolation = RigidbodyInterpolation.None;
        // Five units up and five sideways from basePos. This is both where the bot enters and
        // where it leaves.
        Vector3 posStart = basePos + (up * 5) + (right * 5);
        Vector3 pos3d = posStart;
        transform.position = pos3d;
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        int state = 0;

        float timer = 0;

        float flyInDuration = 1.2f;
        float changePositionDuration = 0.6f;

        float locationLength = 0.35f;

        Vector3[] locationArray = new Vector3[3];
        Vector2 ovalSize = new Vector2(0.6f, 1);
        // Three points at 0, 120 and 240 degrees around an oval (size 0.6 by 1, length 0.35), laid
        // out in the up/right plane around basePos.
        for (int i = 0; i < locationArray.Length; i++) {
            float angle = i * 120;
            Vector3 location = Calculations.GetPointAroundOval(locationLength, angle, ovalSize);
            locationArray[i] = basePos + (up * location.y) + (right * location.x);
        }

        int locationSlot = 0;

        Vector3 posPrevious = pos3d;

        Vector3 repairPoint = centralPoint + (up * 1);

        while (true) {
            if (Stage.CanUpdate) {
                switch (state) {
                    case 0:
                        // MoveTowards clamps at 1, so over 1.2 s the timer reaches exactly 1 and
                        // the Approximately check ends the fly-in.
                        timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / flyInDuration);
                        float easeProgress = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
                        pos3d = Vector3.Lerp(posStart, basePos, easeProgress);
                        if (Mathf.Approximately(timer, 1)) {
                            CircularMotionModule.EnableCircularMotion(1, 0.5f);
                            timer = 0;
                            state++;
                        }
                        break;

                    case 1:
                        timer += Time.deltaTime;
                        // After a 0.7 s hold, the slot cycles 0, 1, 2, 0. The first move therefore
                        // goes to slot 1.
                        if (timer >= 0.7f) {
                            posPrevious = pos3d;
                            locationSlot++;
                            if (locationSlot == locationArray.Length) {
                                locationSlot = 0;
                            }

                            timer = 0;
                            state++;
                        }
                        break;

                    case 2:
                        // An eased 0.6 s move from the last position to the chosen slot.
                        timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / changePositionDuration);
                        float easeProgress1 = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                        pos3d = Vector3.Lerp(posPrevious, locationArray[locationSlot], easeProgress1);

                        if (Mathf.Approximately(timer, 1)) {
                            timer = 0;
                            state++;

                            // The beam is aimed and fired only while the bot is active.
                            if (IsActive) {
                                Turret.transform.LookAt(repairPoint);
                                UpgradeBeam.Fire(Turret, 1, IsActive, false, 0, null);
                            }
                        }
                        break;

                    case 3:
                        timer += Time.deltaTime;
                        // The beam stops after 0.65 s. Without FlyAway the bot loops back to the
                        // hold. With it, the current spot becomes basePos for the exit.
                        if (timer >= 0.65f) {
                            UpgradeBeam.Stop();
                            timer = 0;
                            if (ReadyToFlyAway == false) {
                                state = 1;
                            }
                            else {
                                basePos = pos3d;
                                state = 4;
                            }
                        }
                        break;

                    case 4:
                        timer += Time.deltaTime;
                        // Pauses 0.4 s before leaving.
                        if (timer >= 0.4f) {
                            timer = 0;
                            state++;
                        }
                        break;

                    case 5:
                        // Eases back to posStart over 1.8 s. After that, state 6 matches no case
                        // until the object is destroyed.
                        timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / 1.8f);
                        float easeProgress2 = Calculations.GetEaseValue(timer, EaseType.EaseInSine);
                        pos3d = Vector3.Lerp(basePos, posStart, easeProgress2);
                        if (Mathf.Approximately(timer, 1)) {
                            CircularMotionModule.EnableCircularMotion(0, 0.4f);
                            timer = 0;
                            state++;
                            Destroy(gameObject);
                        }
                        break;
                }

                // The circular-motion offset is added on top of the state's position, and the
                // result is applied only while active.
                if (IsActive) {
                    Vector3 motionWindow = pos3d + CircularMotionModule.UpdateCircularMotion(up, right);
                    RB.MovePosition(motionWindow);
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Takes effect only when a beam cycle ends in state 3.
    /// </summary>
    public void FlyAway() {
        ReadyToFlyAway = true;
    }
}
