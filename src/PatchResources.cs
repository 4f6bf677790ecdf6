using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The component on the "Patch Resources" object: the atlases, fonts and strings that the worker
/// takes, and their replacements per language. Each locale entry packs (index << 16) | language.
/// </summary>
public class PatchResources : MonoBehaviour
{
    /// <summary>
    /// #네이티브 아틀라스들
    /// </summary>
    public List<PatchWorker.Atlas> _atlases = new List<PatchWorker.Atlas>();

    /// <summary>
    /// #네이티브 폰트들
    /// </summary>
    public List<PatchFont> _fonts = new List<PatchFont>();

    /// <summary>
    /// #네이티브 문자열들
    /// </summary>
    public List<string> _strings = new List<string>();

    /// <summary>
    /// #네이티브 문자열 키들
    /// </summary>
    public List<string> _stringKeys = new List<string>();

    /// <summary>
    /// #비표준 언어별 아틀라스들
    /// </summary>
    public List<PatchWorker.Atlas> _localizedAtlases = new List<PatchWorker.Atlas>();

    /// <summary>
    /// #비표준 언어별 아틀라스 위치들
    /// </summary>
    public List<int> _atlasLocales = new List<int>();

    /// <summary>
    /// #비표준 언어별 문자열들
    /// </summary>
    public List<string> _localizedStrings = new List<string>();

    /// <summary>
    /// #비표준 언어별 문자열 위치들
    /// </summary>
    public List<int> _stringLocales = new List<int>();
}
