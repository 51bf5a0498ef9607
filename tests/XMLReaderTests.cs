using System;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The texts of the current language, by id, from a language XML of the format the game ships.</summary>
[Collection("StandInEngine")]
public class XMLReaderTests : IDisposable {
    public void Dispose() {
        StandInEngine.Reset();
    }

    /// <summary>The XMLReader of the Persistence prefab with English and Japanese texts, initiated as Persistence.Awake does.</summary>
    private static XMLReader NewXMLReader() {
        GameObject obj = new GameObject("Persistence");
        obj.SetActive(false);
        Persistence persistence = obj.AddComponent<Persistence>();
        XMLReader xmlReader = obj.AddComponent<XMLReader>();
        xmlReader.CurrentGameData = obj.AddComponent<CurrentGameData>();
        xmlReader.English = new TextAsset("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<language>\n\t<OP_Yes>Yes</OP_Yes>\n\t<OP_No>No</OP_No>\n</language>");
        xmlReader.Japanese = new TextAsset("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<language>\n\t<OP_Yes>はい</OP_Yes>\n</language>");
        xmlReader.FontLatin = new TMP_FontAsset();
        xmlReader.FontJapanese = new TMP_FontAsset();
        xmlReader.Initiate(persistence);
        return xmlReader;
    }

    [Fact]
    public void ATextIsFoundByItsIdAndAnUnknownIdGivesAnEmptyString() {
        XMLReader xmlReader = NewXMLReader();
        Assert.Equal("No", xmlReader.GetText("OP_No"));
        Assert.Equal("", xmlReader.GetText("OP_Maybe"));
        Assert.Equal("", xmlReader.GetText(""));
    }

    [Fact]
    public void SwitchingTheLanguageSwitchesTheTextsAndTheFont() {
        XMLReader xmlReader = NewXMLReader();
        Assert.Same(xmlReader.FontLatin, xmlReader.FontCurrent);
        Assert.Equal(LanguageType.English, xmlReader.CurrentGameData.LanguageCurrent);

        xmlReader.SetLanguage(LanguageType.Japanese);
        Assert.Equal("はい", xmlReader.GetText("OP_Yes"));
        Assert.Equal("", xmlReader.GetText("OP_No"));
        Assert.Same(xmlReader.FontJapanese, xmlReader.FontCurrent);
        Assert.Equal(LanguageType.Japanese, xmlReader.CurrentGameData.LanguageCurrent);

        xmlReader.SetLanguage(LanguageType.English);
        Assert.Equal("No", xmlReader.GetText("OP_No"));
        Assert.Same(xmlReader.FontLatin, xmlReader.FontCurrent);
    }
}
