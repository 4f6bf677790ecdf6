using UnityEngine;

/// <summary>
/// The current language. Its name is the folder of language-specific textures, and its value is
/// the low 16 bits of the locale entries in PatchResources.
/// </summary>
public static class ULocale
{
    /// <summary>
    /// #비표준 현재 언어
    /// </summary>
    public static SystemLanguage currentLanguage = Application.systemLanguage;
}
