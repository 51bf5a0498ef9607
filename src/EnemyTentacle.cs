/*
 * Animates a segmented tentacle whose bones sway from a shared timer, and when it dies pops its
 * segments one at a time from the tip before destroying itself. Initiate parents the tentacle to
 * its token and copies the token's timer and offset. Without a token, SetUniversalTimer must be
 * called before UpdateNonFixed runs in active view.
 */
using System.Collections;
using UnityEngine;

public class EnemyTentacle : Character
{
    [SerializeField]
    private float WeaveAngleMax = 30;

    [SerializeField]
    private Transform BoneNubTrans;
    [SerializeField]
    private TentacleSegmentData[] TentacleSegmentArray;

    private UniversalTimer UniversalTimer { get; set; }
    private float UniversalTimerOffset { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        if (EnemyToken != null)
        {
            Position3D = EnemyToken.transform.position;
            transform.SetParent(EnemyToken.transform);

            transform.localScale = new Vector3(1, 1, 1);
            transform.position = EnemyToken.transform.position;
            transform.rotation = EnemyToken.transform.rotation;

            SetUniversalTimer(EnemyToken.UniversalTimer, EnemyToken.UniversalTimerOffset);
        }
    }

    public void SetUniversalTimer(UniversalTimer universalTimer, float timerOffset)
    {
        UniversalTimer = universalTimer;
        UniversalTimerOffset = timerOffset;
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        if (InActiveView == true)
        {
            // Each segment's local z angle is its BaseAngle plus the eased timer value times
            // WeaveAngleMax. For example, an eased value of 0.5 with the default 30 adds 15°.
            foreach (TentacleSegmentData data in TentacleSegmentArray)
            {
                float weaveTime;
                weaveTime = UniversalTimer.GetCounterFromOffset(UniversalTimerOffset + data.WeaveOffset);
                weaveTime = Calculations.GetMotionTime(weaveTime, EaseType.EaseInOutSine);
                float angle = weaveTime * WeaveAngleMax;

                data.BoneTrans.localEulerAngles = new Vector3(0, 0, data.BaseAngle + angle);
            }
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        StartCoroutine(RoutineDeath());
    }

    /// <summary>
    /// Every 0.08 s the tentacle pops the current segment with a small jelly explosion and sound
    /// and zeroes its scale. The loop stops before index 0, so the first segment is not popped on
    /// its own. With four segments, indices 3, 2 and 1 go before Destroy.
    /// </summary>
    private IEnumerator RoutineDeath()
    {
        YieldInstruction yieldInterval = new WaitForSeconds(.08f);

        int segmentCurrent = TentacleSegmentArray.Length - 1;

        while (segmentCurrent > 0)
        {
            Component c = TentacleSegmentArray[segmentCurrent].BoneTrans;

            Vector3 pos = c.transform.position;
            RunnerStage.CreatePooledPTFX(PooledPTFXType.JellyExplosionSmall, pos, Quaternion.identity);
            SoundPlayer.PlaySound(ExplodeSound, pos);

            c.transform.localScale = Vector3.zero;

            segmentCurrent--;
            yield return yieldInterval;
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Holds one bone per segment with its weave phase offset and its rest angle in degrees.
    /// </summary>
    [System.Serializable]
    private struct TentacleSegmentData
    {
        public Transform BoneTrans;
        public float WeaveOffset;
        public float BaseAngle;
    }
}
