using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The languages: the options menu's language choice, kept for the next start; the language files
/// that the host embeds from src/Text; the texts of the current language, by id.
/// </summary>
[Collection("StandInEngine")]
public class LanguageTests : DataFolderTests {

    [Fact]
    public void OptionsLanguageDeutschShowsTheOptionsMenuInGermanAndTheNextStartStartsInGerman() {
        Program.Start();
        // Logos to the title, Options, down past Sound, Controls and Display to Language, then down
        // from English to Deutsch.
        foreach (string line in new[] { "1", "Confirm", "1", "Confirm", "2", "MoveVertical -1", "Confirm", "MoveVertical -1", "MoveVertical -1", "MoveVertical -1", "Confirm", "MoveVertical -1", "Confirm" }) {
            Assert.True(Program.Enter(line));
        }

        Assert.Equal("Options", Program.OpenMenu());
        Assert.Equal(new[] { "Optionen", "Ton", "Steuerung", "Anzeige", "Sprache", "Zurück" }, Program.VisibleTexts().Skip(1));

        StandInEngine.Reset();
        Program.Start();
        foreach (string line in new[] { "1", "Confirm", "1", "Confirm", "2" }) {
            Assert.True(Program.Enter(line));
        }

        Assert.Equal("Title", Program.OpenMenu());
        Assert.Equal(new[] { "Beginnen", "Optionen", "Beenden" }, Program.VisibleTexts().Skip(1));
    }

    [Fact]
    public void EveryLanguageFileHoldsExactlyTheIdsOfEnglish() {
        string[] files = typeof(Program).Assembly.GetManifestResourceNames();
        Assert.Contains("English.xml", files);
        // English and the twelve other languages that XMLReader.Initiate registers.
        Assert.Equal(13, files.Length);
        List<string> english = Ids("English.xml");
        foreach (string file in files) {
            Assert.True(english.SequenceEqual(Ids(file)), file + " holds other ids than English.xml: " + string.Join(", ", english.Except(Ids(file)).Concat(Ids(file).Except(english))));
        }
    }

    /// <summary>The ids of an embedded language file, sorted, repeats kept.</summary>
    private static List<string> Ids(string file) {
        XmlDocument doc = new XmlDocument();
        doc.Load(typeof(Program).Assembly.GetManifestResourceStream(file));
        return doc.GetElementsByTagName("language")[0].ChildNodes.OfType<XmlElement>().Select(element => element.Name).OrderBy(id => id, StringComparer.Ordinal).ToList();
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
