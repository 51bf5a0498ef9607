/*
 * Supported languages; English is value zero, so unset fields default to English.
 */
using UnityEngine;

public enum LanguageType
{
    English,
    German,
    Spanish,
    French,
    Italian,
    Japanese,
    Polish,
    Portuguese,
    BrazilianPortuguese,
    Russian,
    Ukrainian,
    SimplifiedChinese,
    TraditionalChinese
}
