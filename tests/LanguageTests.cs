using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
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
        StartToTitle();
        // Options, down past Sound, Controls and Display to Language, then down from English to Deutsch.
        Enter("MoveVertical -1", "Confirm", "MoveVertical -1", "MoveVertical -1", "MoveVertical -1", "Confirm", "MoveVertical -1", "Confirm");

        Assert.Equal("Options", Program.OpenMenu());
        Assert.Equal(new[] { "Optionen", "Ton", "Steuerung", "Anzeige", "Sprache", "Zurück" }, Program.VisibleTexts().Skip(1));
        // German is shown in the Latin font.
        XMLReader xmlReader = UnityEngine.Object.FindObjectsOfType<XMLReader>().Single();
        Assert.Same(xmlReader.FontLatin, xmlReader.FontCurrent);

        StandInEngine.Reset();
        StartToTitle();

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

    [Fact]
    public void ATextIsFoundByItsIdAndAnUnknownIdGivesAnEmptyString() {
        XMLReader xmlReader = GameSaverTests.NewPersistence().XMLReader;
        Assert.Equal("No", xmlReader.GetText("OP_No"));
        Assert.Equal("", xmlReader.GetText("OP_Maybe"));
        Assert.Equal("", xmlReader.GetText(""));
    }
}
