/*
 * Drives a set of hydra necks with one shared circular-motion clock. The clock advances 0.3 per
 * second and wraps at 1, so a full cycle takes about 3.3 s. Each neck is set 0.2 later in phase
 * than the one before it.
 */
using UnityEngine;

public class HydraTest : Character
{
  [SerializeField]
  private HydraNeck[] HydraNeckArray;
  private const float CircularMotionBaseSpeed = 0.3f;

  private float CircularMotionTime { get; set; }

  private float CircularMotionSpeed { get; set; }

  public override void Initiate(RunnerStage runnerStage)
  {
    base.Initiate(runnerStage);
    this.PersonalUp = Vector3.up;
    this.PersonalRight = Vector3.right;
    this.CircularMotionSpeed = 0.3f;
    foreach (HydraNeck hydraNeck in this.HydraNeckArray)
      hydraNeck.Initiate(this.RunnerStage);
    this.EnemyControl.Activate(true, SpawnType.Instant);
  }

  /// <summary>
  /// The time passed to each neck can exceed 1; HydraNeck wraps it back into range.
  /// </summary>
  public override void UpdateFixed()
  {
    this.CircularMotionTime += this.CircularMotionSpeed * Time.deltaTime;
    if (this.CircularMotionTime >= 1.0)
      --this.CircularMotionTime;
    int neckIndex = 0;
    foreach (HydraNeck hydraNeck in this.HydraNeckArray)
    {
      hydraNeck.UpdateFixed(this.CircularMotionTime + (float) neckIndex * 0.2f, this.PersonalUp, this.PersonalRight);
      ++neckIndex;
    }
  }
}
