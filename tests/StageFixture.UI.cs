using UnityEngine;

/// <summary>
/// The stage canvas and the UI system made from the host's prefabs, as Stage.Awake makes them, and
/// the player whose control a timed text box reads.
/// </summary>
public sealed partial class StageFixture {
    public UISystem AddUISystem() {
        RunnerStage.StageCanvas = Object.Instantiate(RunnerStage.ReferenceHolder.StageCanvasObj).GetComponent<Canvas>();
        RunnerStage.UISystem = Object.Instantiate(RunnerStage.ReferenceHolder.UISystemObj, Vector3.zero, Quaternion.identity).GetComponent<UISystem>();
        RunnerStage.UISystem.Initiate(RunnerStage);
        GameObject playerObj = Child(RunnerStage.gameObject, "Player");
        RunnerStage.Player = playerObj.AddComponent<Player>();
        RunnerStage.Player.PlayerControl = playerObj.AddComponent<PlayerControl>();
        return RunnerStage.UISystem;
    }
}
