/*
 * Delegate type for a void callback that takes one LanguageType value.
 */
using UnityEngine;

public delegate void FunctionLanguage(LanguageType languageType);
