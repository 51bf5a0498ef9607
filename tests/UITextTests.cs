using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// What a stage scene holds for its UI, from the host's prefabs: a stage with the Persistence that
/// it makes, the UISystem made from the Reference Holder's prefab, and the stage canvas the
/// elements go on. The stage stays inactive, so its Awake (which builds the whole game) doesn't run.
/// </summary>
internal sealed class UITestScene {
    public readonly Persistence Persistence;
    public readonly UISystem UISystem;
    public readonly Transform Canvas;

    public UITestScene() {
        Program.RegisterPrefabs();
        Stage stage = NewInactive("Stage").AddComponent<Stage>();
        Persistence = stage.Persistence;
        stage.StageCanvas = UnityEngine.Object.Instantiate(Persistence.ReferenceHolder.StageCanvasObj).GetComponent<Canvas>();
        Canvas = stage.StageCanvas.transform;
        UISystem = UnityEngine.Object.Instantiate(Persistence.ReferenceHolder.UISystemObj).GetComponent<UISystem>();
        UISystem.Initiate(stage);
    }

    public static GameObject NewInactive(string name) {
        GameObject obj = new GameObject(name);
        obj.SetActive(false);
        return obj;
    }

    public static T NewStage<T>(Persistence persistence) where T : Stage {
        T stage = NewInactive("Stage").AddComponent<T>();
        StageFixture.Set(stage, "_Persistence", persistence);
        return stage;
    }

    /// <summary>A text element as the menus make one: from the prefab, then its string.</summary>
    public UIText CreateText(string str) {
        UIText text = UISystem.CreateUIElement(UISystem.TextObj, Canvas, Vector2.zero, new Vector2(0.5f, 0.5f)).GetComponent<UIText>();
        text.TextMesh.text = str;
        return text;
    }
}

[Collection("StandInEngine")]
public class UITextTests : DataFolderTests {
    private readonly bool CanUpdateBefore = Stage.CanUpdate;
    private readonly UITestScene Scene;

    public UITextTests() {
        Stage.CanUpdate = false;
        Scene = new UITestScene();
    }

    public override void Dispose() {
        Stage.CanUpdate = CanUpdateBefore;
        base.Dispose();
    }

    [Fact]
    public void TypeTextRevealsCharactersPerStepWhileTheStageRunsThenShowsAllAndCallsTheFinishOnce() {
        UIText text = Scene.CreateText("Hello");
        int finished = 0;

        // Two characters a step, one step every two ticks (1/30 s); scaled typing holds in a pause.
        text.TypeText(true, () => finished++, 2, 1);
        StandInEngine.RunFrame(0.04f);
        Assert.Equal(0, text.TextMesh.maxVisibleCharacters);

        Stage.CanUpdate = true;
        StandInEngine.RunFrame(0.04f);
        Assert.Equal(2, text.TextMesh.maxVisibleCharacters);
        StandInEngine.RunFrame(0.04f);
        Assert.Equal(4, text.TextMesh.maxVisibleCharacters);
        Assert.Equal(0, finished);

        StandInEngine.RunFrame(0.04f);
        StandInEngine.RunFrame(0.04f);
        Assert.True(text.TextMesh.maxVisibleCharacters >= "Hello".Length);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void ANewTypeTextRestartsFromTheFirstCharacterAndStopTypingShowsAllWithoutTheFinish() {
        UIText text = Scene.CreateText("Hello there");
        int first = 0;
        int second = 0;

        // Unscaled typing goes on while the stage can't update (Stage.CanUpdate is false).
        text.TypeText(false, () => first++);
        StandInEngine.RunFrame(0.04f);
        Assert.Equal(2, text.TextMesh.maxVisibleCharacters);

        text.TypeText(false, () => second++);
        Assert.Equal(0, text.TextMesh.maxVisibleCharacters);
        StandInEngine.RunFrame(0.04f);
        Assert.Equal(2, text.TextMesh.maxVisibleCharacters);
        RunFrames(20);
        Assert.Equal((0, 1), (first, second));

        text.TypeText(false, () => second++);
        StandInEngine.RunFrame(0.04f);
        text.StopTyping();
        Assert.True(text.TextMesh.maxVisibleCharacters >= "Hello there".Length);
        RunFrames(20);
        Assert.True(text.TextMesh.maxVisibleCharacters >= "Hello there".Length);
        Assert.Equal((0, 1), (first, second));
    }

    private static void RunFrames(int count) {
        for (int i = 0; i < count; i++) {
            StandInEngine.RunFrame(0.05f);
        }
    }

    [Fact]
    public void FadeInShowsAHiddenTextFromClearToOpaqueAndFadeOutWithDestroyRemovesIt() {
        UIText text = Scene.CreateText("Hi");
        text.IsVisible = false;
        Assert.False(text.TextMesh.enabled);

        text.FadeIn(0.1f);
        Assert.True(text.TextMesh.enabled);
        Assert.Equal(0f, text.TextMesh.alpha);
        StandInEngine.RunFrame(0.05f);
        Assert.Equal(0.5f, text.TextMesh.alpha, 3);
        StandInEngine.RunFrame(0.05f);
        Assert.Equal(1f, text.TextMesh.alpha, 3);

        // The fade's first step takes this frame's time too: half way at once, clear a frame on.
        text.FadeOut(0.1f, true);
        StandInEngine.RunFrame(0.05f);
        Assert.Equal(0f, text.TextMesh.alpha, 3);
        Assert.False(text == null);
        StandInEngine.RunFrame(0.05f);
        Assert.True(text == null);
    }

    [Fact]
    public void RestoreColourAfterGreyingOutReturnsToTheDefaultColour() {
        UIText text = Scene.CreateText("Option");

        text.SetColour(TextColourType.Orange, true);
        AssertGradient("TextColourOrange", text.TextMesh.colorGradient);

        text.SetGreyedOut();
        AssertGradient("TextColourGrey", text.TextMesh.colorGradient);

        text.RestoreColour();
        AssertGradient("TextColourOrange", text.TextMesh.colorGradient);
    }

    /// <summary>The gradient runs left to right in the pair of colours that the UI system's TextManager holds in the field.</summary>
    private void AssertGradient(string colourField, VertexGradient gradient) {
        Color[] pair = (Color[])typeof(TextManager).GetField(colourField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Scene.UISystem.TextManager);
        Assert.Equal(new[] { pair[0], pair[0], pair[1], pair[1] },
            new[] { gradient.topLeft, gradient.topRight, gradient.bottomLeft, gradient.bottomRight });
    }
}
