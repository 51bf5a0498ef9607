/*
 * Checks that world canvases made by RunnerStage follow their connection: the route centre shifted
 * by a camera offset, the player, or a fixed world point shifted along its own facing. The
 * constructor registers a canvas prefab with the scene's persistence and attaches an inactive
 * route traveller to the stage as its main traveller. Each test then runs frames or forces an
 * update and compares canvas transforms with values read back from the stage.
 */
using UnityEngine;
using Xunit;

[Collection("StandInEngine")]
public class WorldCanvasTests : DataFolderTests {
    private readonly RunnerStage RunnerStage;
    private readonly CamRouteTraveller Traveller;

    public WorldCanvasTests() {
        UITestScene scene = new UITestScene();
        GameObject canvasPrefab = StandInEngine.NewAsset("World Canvas");
        canvasPrefab.AddComponent<WorldCanvas>();
        scene.Persistence.ReferenceHolder.WorldCanvasObj = canvasPrefab;

        RunnerStage = UITestScene.NewStage<RunnerStage>(scene.Persistence);
        Traveller = UITestScene.NewInactive("Cam Route Traveller").AddComponent<CamRouteTraveller>();
        RunnerStage.MainRouteTraveller = Traveller;
        // Starting route at (10, 0, 5) with a 30 degree yaw, so the first frame already has a
        // non-trivial rotation to match.
        Traveller.RouteData = new RouteData(new Vector3(10f, 0f, 5f), Vector3.forward, Quaternion.Euler(0f, 30f, 0f), 0f);
    }

    [Fact]
    public void ACanvasFollowsItsConnectionEachFrameTheRouteCentreWithItsOffsetOrThePlayer() {
        WorldCanvas centreCanvas = RunnerStage.CreateWorldCanvas(WorldCanvasConnectionType.CameraCentreWithOffset);
        centreCanvas.CameraOffset = new Vector2(2f, -1f);
        RunnerStage.Player = UITestScene.NewInactive("Player").AddComponent<Player>();
        WorldCanvas playerCanvas = RunnerStage.CreateWorldCanvas(WorldCanvasConnectionType.Player);

        // Canvases are only expected to have moved after a frame runs.
        StandInEngine.RunFrame(0.02f);
        AssertOnRoute(centreCanvas);

        // Route and player both move before the next frame, so each canvas must pick up the new
        // values.
        Traveller.RouteData = new RouteData(new Vector3(20f, 3f, 5f), Vector3.forward, Quaternion.Euler(0f, 75f, 0f), 12f);
        RunnerStage.Player.transform.position = new Vector3(21f, 4f, 6f);
        StandInEngine.RunFrame(0.02f);
        AssertOnRoute(centreCanvas);
        // The player canvas uses the player's CentralPoint rather than its transform position, yet
        // takes the route's rotation.
        Assert.True(RunnerStage.Player.CentralPoint == playerCanvas.transform.position, "at " + playerCanvas.transform.position);
        Assert.True(RunnerStage.MainRouteData.Rotation == playerCanvas.transform.rotation);
    }

    [Fact]
    public void AWorldPointCanvasStaysOnItsPointMovedByTheOffsetAcrossItsOwnFacing() {
        WorldCanvas canvas = RunnerStage.CreateWorldCanvas(WorldCanvasConnectionType.WorldPointWithOffset);
        Vector3 point = new Vector3(4f, 8f, -3f);
        Quaternion facing = Quaternion.LookRotation(new Vector3(1f, 0f, 1f));
        canvas.WorldPointSetup(point, facing);

        canvas.ForceUpdatePosition(new Vector2(3f, 2f));
        // Facing (1, 0, 1) is a 45 degree yaw, so right is about (0.71, 0, -0.71); with offset (3,
        // 2) this gives about (6.12, 10, -5.12).
        Vector3 expected = point + facing * Vector3.right * 3f + facing * Vector3.up * 2f;
        Assert.True(expected == canvas.transform.position, "at " + canvas.transform.position);
        Assert.True(expected == canvas.WorldPointWithOffset);

        // The route moving on leaves it where it is.
        Traveller.RouteData = new RouteData(new Vector3(50f, 0f, 0f), Vector3.forward, Quaternion.Euler(0f, 90f, 0f), 40f);
        // Moving the route and running a frame must leave a world-point canvas's position and
        // facing unchanged.
        StandInEngine.RunFrame(0.02f);
        Assert.True(expected == canvas.transform.position, "at " + canvas.transform.position);
        Assert.True(facing == canvas.transform.rotation);
    }

    private void AssertOnRoute(WorldCanvas canvas) {
        // The expected position comes from the stage using the canvas's own offset, so the helper
        // suits any centre-with-offset canvas.
        Vector3 expected = RunnerStage.GetPosition3D(canvas.CameraOffset);
        Assert.True(expected == canvas.transform.position, "expected " + expected + " at " + canvas.transform.position);
        Assert.True(expected == canvas.WorldPointWithOffset);
        Assert.True(RunnerStage.MainRouteData.Rotation == canvas.transform.rotation);
    }
}
