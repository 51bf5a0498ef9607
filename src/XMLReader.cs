/*
 * Holds localized text for the game. Initiate maps each supported LanguageType to an XML TextAsset
 * and loads English. SetLanguage parses the chosen asset, picks a matching font and records the
 * choice in CurrentGameData. GetText then looks up entries by element name in the loaded section.
 * Initiate must run before any lookup, since the dictionary and the node list start unset.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using TMPro;

public class XMLReader : MonoBehaviour
{
    public CurrentGameData CurrentGameData;

    public TextAsset
        English,
        German,
		Spanish,
        Finnish,
        French,
        Italian,
        Japanese,
		Korean,
        Polish,
        Portuguese,
        BrazilianPortuguese,
        Russian,        
		Turkish,
        Ukrainian,
		SimplifiedChinese,
   		TraditionalChinese;

	public TMP_FontAsset
			FontLatin,
			FontChineseSimplified,
			FontChineseTraditional,
			FontJapanese;

	/// <summary>
	/// Filled in Initiate with every value of the LanguageType enum.
	/// </summary>
	public LanguageType[] LanguageTypeArray {get; set;}

	private Dictionary<LanguageType, TextAsset> Languages{get;set;}
	public TMP_FontAsset FontCurrent{get;set;}

    private XmlNodeList LanguageList{get;set;}
    /// <summary>
    /// Child nodes of the first language element; each child's element name is a text id and its
    /// inner text the string.
    /// </summary>
    private XmlNodeList LanguageContent{get;set;}

	private string LastGamepadConnected {get;set;}

    public void Initiate(Persistence persistence)
    {
        LanguageTypeArray = System.Enum.GetValues(typeof(LanguageType)) as LanguageType[];

        Languages = new Dictionary<LanguageType, TextAsset>();
        // SetLanguage reads this dictionary with the indexer, so a LanguageType must be added here
        // before it can be selected.
        Languages[LanguageType.English] = English;
		Languages[LanguageType.German] = German;
		Languages[LanguageType.Spanish] = Spanish;
		Languages[LanguageType.French] = French;
		Languages[LanguageType.Italian] = Italian;
		Languages[LanguageType.Japanese] = Japanese;
		Languages[LanguageType.Polish] = Polish;
		Languages[LanguageType.Portuguese] = Portuguese;
		Languages[LanguageType.BrazilianPortuguese] = BrazilianPortuguese;
		Languages[LanguageType.Russian] = Russian;
		Languages[LanguageType.Ukrainian] = Ukrainian;
		Languages[LanguageType.SimplifiedChinese] = SimplifiedChinese;
		Languages[LanguageType.TraditionalChinese] = TraditionalChinese;

		SetLanguage(LanguageType.English);
    }
  
    public void SetLanguage(LanguageType type)
    {
        FontCurrent = GetForLanguage(type);

        TextAsset textAsset = Languages[type];

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(textAsset.text);

        // Only the first language element is used; any others in the asset are ignored.
        LanguageList = doc.GetElementsByTagName("language");

        XmlNode languageSection = LanguageList[0]; 
        LanguageContent = languageSection.ChildNodes;

        CurrentGameData.LanguageCurrent = type;
    }

    /// <summary>
    /// Maps Steam language names such as schinese or brazilian to LanguageType; any unlisted or
    /// unknown name falls back to English.
    /// </summary>
    public LanguageType GetLanguageFromSteam(string languageStr)
    {
        switch(languageStr)
        {
            case "german":
                return LanguageType.German;

            case "spanish":
                return LanguageType.Spanish;

            case "french":
                return LanguageType.French;

            case "italian":
                return LanguageType.Italian;

            case "japanese":
                return LanguageType.Japanese;

            case "polish":
                return LanguageType.Polish;

            case "portuguese":
                return LanguageType.Portuguese;

            case "brazilian":
                return LanguageType.BrazilianPortuguese;

            case "russian":
                return LanguageType.Russian;

            case "ukrainian":
                return LanguageType.Ukrainian;

            case "schinese":
                return LanguageType.SimplifiedChinese;

            case "tchinese":
                return LanguageType.TraditionalChinese;
                
            default:
                return LanguageType.English;
        }
    }

	public TMP_FontAsset GetBasicFont
	{
		get
		{
			return FontLatin;
		}
	}

	public TMP_FontAsset GetForLanguage(LanguageType languageType)
	{
		// Ten Latin or Cyrillic-script languages share FontLatin, Japanese and the two Chinese
		// variants get their own fonts, and any other value, Korean for example, falls through to
		// FontLatin.
		switch(languageType)
		{
	    	case LanguageType.English: 
	    	case LanguageType.German:
	    	case LanguageType.Spanish: 
	    	case LanguageType.French: 
	    	case LanguageType.Italian: 
	    	case LanguageType.Polish: 
	    	case LanguageType.Portuguese: 
	    	case LanguageType.BrazilianPortuguese: 
	    	case LanguageType.Russian: 
	    	case LanguageType.Ukrainian: return FontLatin;

	    	case LanguageType.Japanese: return FontJapanese;

	    	case LanguageType.TraditionalChinese: return FontChineseTraditional;
	    	case LanguageType.SimplifiedChinese: return FontChineseSimplified;

	    	default: return FontLatin;
		}
	}

	public string GetText(string id)
	{
		string text = "";

        // An empty id returns an empty string without scanning the entries.
        if(id != "")
        {
            text = GetTextPrivate(id);
        }

		return text;
	}

    private string GetTextPrivate(string id)
    {        
        // Linear scan in document order; the first element whose name matches wins, and an unknown
        // id yields an empty string.
        foreach(XmlNode textElement in LanguageContent)
        {
            if(textElement.Name == id)
            {
                return textElement.InnerText;
            }
        }

        return "";

    }

	public string GetAllText()
	{
		string allText = "";
		
        // Concatenates every entry's inner text with no separator, in document order.
        foreach(XmlNode textElement in LanguageContent)
        {
            allText += textElement.InnerText;
		}
		
		return allText;
	}
}
