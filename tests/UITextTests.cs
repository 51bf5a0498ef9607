using System;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// What a stage scene holds for its UI: the stage with its Persistence (its XMLReader's fonts and
/// its ReferenceHolder), the UISystem with its TextManager's colours, the text prefabs and the
/// canvas the elements go on.
/// </summary>
internal sealed class UITestScene {
    public static readonly Color[] Orange = { new Color(1f, 0.5f, 0f, 1f), new Color(1f, 0.7f, 0.2f, 1f) };
    public static readonly Color[] Grey = { new Color(0.4f, 0.4f, 0.4f, 1f), new Color(0.6f, 0.6f, 0.6f, 1f) };

    public readonly Persistence Persistence;
    public readonly UISystem UISystem;
    public readonly Transform Canvas;

    public UITestScene() {
        // Persistence's own Awake builds every manager of the game, so its object stays inactive
        // and the stage is handed it as the one it would find by name.
        GameObject persistenceObj = NewInactive("Persistence");
        Persistence = persistenceObj.AddComponent<Persistence>();
        Persistence.XMLReader = persistenceObj.AddComponent<XMLReader>();
        Persistence.XMLReader.FontLatin = new TMP_FontAsset { name = "Latin" };
        Persistence.XMLReader.FontCurrent = new TMP_FontAsset { name = "Japanese" };
        Persistence.ReferenceHolder = persistenceObj.AddComponent<ReferenceHolder>();

        GameObject uiObj = NewInactive("UI System");
        UISystem = uiObj.AddComponent<UISystem>();
        UISystem.Stage = NewStage<Stage>(Persistence);
        UISystem.TextManager = uiObj.AddComponent<TextManager>();
        StageFixture.Set(UISystem.TextManager, "TextColourRed", new[] { Color.red, Color.red });
        StageFixture.Set(UISystem.TextManager, "TextColourWhite", new[] { Color.white, Color.white });
        StageFixture.Set(UISystem.TextManager, "TextColourOrange", Orange);
        StageFixture.Set(UISystem.TextManager, "TextColourGreen", new[] { Color.green, Color.green });
        StageFixture.Set(UISystem.TextManager, "TextColourGrey", Grey);
        UISystem.TextObj = NewTextPrefab<UIText>("Text");
        UISystem.TimeDisplayObj = NewTextPrefab<UITime>("Time Display");

        Canvas = new GameObject("Stage Canvas").AddComponent<RectTransform>();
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

    private static GameObject NewTextPrefab<T>(string name) where T : UIText {
        GameObject prefab = StandInEngine.NewAsset(name);
        RectTransform rect = prefab.AddComponent<RectTransform>();
        T text = prefab.AddComponent<T>();
        text.RectTransform = rect;
        text.TextMesh = prefab.AddComponent<TextMeshProUGUI>();
        return prefab;
    }

    /// <summary>A text element as the menus make one: from the prefab, then its string.</summary>
    public UIText CreateText(string str) {
        UIText text = UISystem.CreateUIElement(UISystem.TextObj, Canvas, Vector2.zero, new Vector2(0.5f, 0.5f)).GetComponent<UIText>();
        text.TextMesh.text = str;
        return text;
    }
}

public class UITextTests : IDisposable {
    private readonly bool CanUpdateBefore = Stage.CanUpdate;
    private readonly UITestScene Scene = new UITestScene();

    public UITextTests() {
        Stage.CanUpdate = false;
    }

    public void Dispose() {
        Stage.CanUpdate = CanUpdateBefore;
        StandInEngine.Reset();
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
        AssertGradient(UITestScene.Orange, text.TextMesh.colorGradient);

        text.SetGreyedOut();
        AssertGradient(UITestScene.Grey, text.TextMesh.colorGradient);

        text.RestoreColour();
        AssertGradient(UITestScene.Orange, text.TextMesh.colorGradient);
    }

    private static void AssertGradient(Color[] pair, VertexGradient gradient) {
        Assert.Equal(new[] { pair[0], pair[0], pair[1], pair[1] },
            new[] { gradient.topLeft, gradient.topRight, gradient.bottomLeft, gradient.bottomRight });
    }
}
