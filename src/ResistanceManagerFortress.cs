/*
 * Sends repeating waves of pooled resistance fighters across the fortress stage and lends them
 * bombs from a small reusable set. Initiate, only when the current area's Id is below 2, creates
 * six bombs and starts RoutineGo, which runs until ET_Stop clears IsActive. Each wave takes the
 * next entry from several independently cycling tables: interval, formation size, height, depth,
 * bomb use and bomb x. The pattern is fixed apart from a small random height jitter. GetBomb and
 * ReturnBomb hand bombs out from the front of the list and take them back at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResistanceManagerFortress : MonoBehaviour {

    [SerializeField]
    private RunnerStage RunnerStage;
    [SerializeField]
    private GameObject ResistanceFighterBombObj;
    [SerializeField]
    private float FlightCentreY;
    [SerializeField]
    private float BombSurfaceY;

    private bool IsActive { get; set; }
    private List<ResistanceFighterBomb> BombList { get; set; }


    public void Initiate() {

        // For areas with Id 2 or above, no bombs are created and no waves start.
        if (RunnerStage.AreaCurrent.Id < 2) {
            BombList = new List<ResistanceFighterBomb>();

            for (int i = 0, count = 6; i < count; i++) {
                ResistanceFighterBomb bomb = Instantiate(ResistanceFighterBombObj).GetComponent<ResistanceFighterBomb>();
                bomb.Initiate(RunnerStage, BombSurfaceY);
                BombList.Add(bomb);
            }

            StartCoroutine(RoutineGo());
        }
    }


    private IEnumerator RoutineGo() {

        IsActive = true;
        float timer = 0f;
        float[] timeIntervalArray = new float[] { 2f, 3f, 1f, 1.8f, 0.9f };
        int timeIntervalSlot = 0;
        int[] formationArray = new int[] { 3, 2, 2, 3, 2, 3 };
        int formationSlot = 0;
        // Scaled by 6.5 and jittered by 5 percent, so slot 0 gives a height offset of about 3.1 to
        // 3.4.
        float[] yOffsetArray = new float[] { 0.5f, -0.3f, 0.1f, 1f, -0.8f, 0.2f, -0.5f, 0f, -1f };
        int yOffsetSlot = 0;
        float yOffsetScreenRadius = 6.5f;
        float depthBase = 13f;
        // Added to a base of 13, so depths cycle 13, 19, 15, 16.5.
        float[] depthArray = new float[] { 0f, 6f, 2f, 3.5f };
        int depthSlot = 0;
        float[] formationArrayY = new float[] { 0f, 1.4f, -1.4f };
        int invertFormationY = 1;
        float[] bombXArray = new float[] { -0.2f, 0.7f, -0.5f, 1f, 0.6f, -0.4f, 0.2f, -1f };
        int bombXSlot = 0;
        bool[] canBombArray = new bool[] { false, true, false, true, true, false, true };
        int canBombSlot = 0;
        float bombAreaScreenWidth = 5f;        

        while (IsActive) {

            if (Stage.CanUpdate) {
                timer += Time.deltaTime;

                if (timer >= timeIntervalArray[timeIntervalSlot]) {
                    timer = 0f;

                    if (++timeIntervalSlot == timeIntervalArray.Length) {
                        timeIntervalSlot = 0;
                    }

                    int formation = formationArray[formationSlot];

                    if (++formationSlot == formationArray.Length) {
                        formationSlot = 0;
                    }

                    float yOffset = yOffsetArray[yOffsetSlot] * yOffsetScreenRadius * Random.Range(0.95f, 1.05f);

                    if (++yOffsetSlot == yOffsetArray.Length) {
                        yOffsetSlot = 0;
                    }

                    float depth = depthBase + depthArray[depthSlot];

                    if (++depthSlot == depthArray.Length) {
                        depthSlot = 0;
                    }

                    bool canBomb = false;
                    float bombX = 0f;
                    float offsetX = 0f;
                    float offsetY = 0f;

                    // Fighter 0 leads at zero offset and is the only one that may carry a bomb.
                    // Wingmen sit 2 units back on x and 1.4 above or below the leader. offsetX and
                    // offsetY are zeroed per wave, so the leader always spawns at the wave's base
                    // position.
                    for (int i = 0; i < formation; i++) {

                        if (i == 0) {
                            canBomb = canBombArray[canBombSlot];

                            if (++canBombSlot == canBombArray.Length) {
                                canBombSlot = 0;
                            }

                            if (canBomb) {
                                bombX = bombXArray[bombXSlot] * bombAreaScreenWidth;

                                if (++bombXSlot == bombXArray.Length) {
                                    bombXSlot = 0;
                                }
                            }

                        } else {
                            canBomb = false;
                            offsetX = -2f;
                            offsetY = formationArrayY[i] * invertFormationY;
                        }

                        SpawnResistanceFighter(new Vector3(offsetX, yOffset + offsetY, depth), canBomb, bombX);
                    }

                    // Flipping the sign mirrors the wingmen on alternate waves, so in a
                    // two-fighter wave the wingman alternates between above and below.
                    invertFormationY *= -1;
                }
            }

            yield return null;
        }
    }


    public void ET_Stop() {
        IsActive = false;
    }


    private void SpawnResistanceFighter(Vector3 offset, bool canBomb, float bombX) {

        // The pool can come back empty; that fighter is then skipped and the wave continues.
        EnemyControl enemyControl = RunnerStage.EnemyPoolDictionary[PooledEnemyType.ResistanceFighter].PullEnemy();

        if (enemyControl != null) {
            enemyControl.GoPooled();
            enemyControl.GetComponent<ResistanceFighter>().FortressStageFighterSetup(offset, canBomb, bombX, FlightCentreY);
        }
    }


    /// <summary>
    /// Returns null when every bomb is already out, so callers must handle that case.
    /// </summary>
    public ResistanceFighterBomb GetBomb() {

        ResistanceFighterBomb bomb = null;

        if (BombList.Count > 0) {
            bomb = BombList[0];
            BombList.RemoveAt(0);
        }

        return bomb;
    }


    public void ReturnBomb(ResistanceFighterBomb bomb) {
        BombList.Add(bomb);
    }
}
