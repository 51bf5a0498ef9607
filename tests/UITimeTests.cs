/*
 * Checks that UITime.SetTime shows a count of seconds as h:mm:ss, with the fraction dropped and
 * hours allowed past two digits. It also checks that the digits keep the Latin font while Japanese
 * is the language.
 */
using TMPro;
using UnityEngine;
using Xunit;

[Collection("StandInEngine")]
public class UITimeTests : DataFolderTests {

    [Fact]
    public void SetTimeShowsWholeSecondsAsHoursMinutesAndSecondsInTheLatinFont() {
        UITestScene scene = new UITestScene();
        scene.Persistence.XMLReader.SetLanguage(LanguageType.Japanese);
        UITime time = scene.UISystem.CreateUIElement(scene.UISystem.TimeDisplayObj, scene.Canvas, new Vector2(30, 0), new Vector2(0.5f, 0.5f)).GetComponent<UITime>();
        time.InitiateUITime(TextColourType.White, TimeDisplayAlignment.Left);

        // 3725.9 s is 1 h, 2 min and 5.9 s, shown as 1:02:05.
        time.SetTime(3725.9f);
        Assert.Equal("1:02:05", time.TextMesh.text);
        time.SetTime(59.9f);
        Assert.Equal("0:00:59", time.TextMesh.text);
        time.SetTime(100 * 3600f);
        Assert.Equal("100:00:00", time.TextMesh.text);

        // The digits keep the Latin font whatever the language's font.
        Assert.Same(scene.Persistence.XMLReader.FontLatin, time.TextMesh.font);
    }
}
