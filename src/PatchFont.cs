using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A font whose glyphs are drawn into an atlas of its own. A slave font draws from the glyphs of
/// a master font with the same face, bold and outline.
/// </summary>
[Serializable]
public class PatchFont
{
    /// <summary>
    /// #네이티브 글꼴 이름
    /// </summary>
    public string _faceName;

    /// <summary>
    /// #네이티브 높이
    /// </summary>
    public float _height;

    /// <summary>
    /// #네이티브 외곽선 두께
    /// </summary>
    public float _outline;

    /// <summary>
    /// #네이티브 굵게 여부
    /// </summary>
    public bool _bold;

    /// <summary>
    /// #네이티브 계열
    /// </summary>
    public Family _family;

    /// <summary>
    /// #네이티브 불러온 번호, 불러오지 않았으면 -1
    /// </summary>
    [NonSerialized]
    public int _id = -1;

    /// <summary>
    /// #네이티브 글자들을 빌려 주는 폰트
    /// </summary>
    [NonSerialized]
    public PatchFont _master;

    /// <summary>
    /// #네이티브 글자 아틀라스
    /// </summary>
    [NonSerialized]
    public PatchWorker.Atlas _charAtlas;

    /// <summary>
    /// #네이티브 투명 색
    /// </summary>
    public static Color32 _clear32 = new Color32(0, 0, 0, 0);

    /// <summary>
    /// #네이티브 리소스가 없을 때의 폰트
    /// </summary>
    public static PatchFont _null = new PatchFont();

    /// <summary>
    /// #네이티브 높이 1당 픽셀 수
    /// </summary>
    public static float HeightCompensation = 1;

    /// <summary>
    /// Glyphs per side of the char atlas.
    /// </summary>
    private const int GlyphsPerSide = 16;

    public void Load(int id)
    {
        if (_id == id) return;

        Unload();
        _id = id;

        // The glyph atlas is alpha only and starts clear; AddAtlas rounds it up to powers of two.
        var side = Math.Max((int)(_height * HeightCompensation), 1) * GlyphsPerSide;

        _charAtlas = new PatchWorker.Atlas(PatchWorker.FontName + '_' + id);
        PatchBehaviour._worker.AddAtlas(_charAtlas, side, side, PatchWorker.TextureFlags.AlphaOnly | PatchWorker.TextureFlags.ClearPixels);
    }

    public void Unload()
    {
        if (_charAtlas != null) PatchBehaviour._worker.RemoveAtlas(_charAtlas);

        _charAtlas = null;
        _master = null;
        _id = -1;
    }

    public int FindMaster(List<PatchFont> fonts)
    {
        for (var i = 0; i < fonts.Count; i++)
        {
            var font = fonts[i];

            if (font._family != Family.Slave && font._faceName == _faceName && font._bold == _bold && font._outline == _outline) return i;
        }
        return -1;
    }

    public enum Family
    {
        Master,
        Slave,
    }
}
