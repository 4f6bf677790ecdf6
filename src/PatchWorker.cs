/*
 * Keeps one shared worker in PatchBehaviour._worker that loads a resources object, applies the
 * current language to its atlas, font and string tables, and manages atlas textures. Instantiate
 * creates the worker and runs Initialize, which finds the resources through LoadResources and
 * copies them in through ChangeLocale. LoadAtlas then fills texture slot 0 through
 * Atlas.LoadTexture. That texture comes from Resources, a download coroutine (DownloadAtlas) or an
 * asset bundle path, and is optionally downscaled by TextureQuality. Each Atlas keeps parallel
 * per-slot arrays in which an empty slot holds the shared Atlas._nullTexture and can be reused
 * later. Pixel editing goes GetPixels or LockPixels, then SetPixels or UnlockPixels, then
 * FreePixels, which clears the cached array and unpins it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Holds the shared path, name and extension constants plus the worker's localized tables; the
/// tables are filled by ChangeLocale and read by index from the rest of the code.
/// </summary>
public class PatchWorker
{
    /// <summary>
    /// #네이티브 삽화 폴더
    /// </summary>
    public const string AssetDirectory = "Assets/Patch";

    /// <summary>
    /// #네이티브 리소스 폴더
    /// </summary>
    public const string ResourceDirectory = "Assets/Patch/Resources";

    /// <summary>
    /// #네이티브 기본 아틀라스 이름
    /// </summary>
    public const string DefaultName = "patch_default";

    /// <summary>
    /// #네이티브 표준 아틀라스 이름
    /// </summary>
    public const string AtlasName = "patch_atlas";

    /// <summary>
    /// #네이티브 표준 폰트 이름
    /// </summary>
    public const string FontName = "patch_font";

    /// <summary>
    /// #네이티브 표준 선화 이름
    /// </summary>
    public const string DrawName = "patch_draw";

    /// <summary>
    /// #네이티브 컨트롤러 이름
    /// </summary>
    public const string ControllerName = "Patch Controller";

    /// <summary>
    /// #네이티브 리소스 이름
    /// </summary>
    public const string ResourcesName = "Patch Resources";

    /// <summary>
    /// #네이티브 렌더러 이름
    /// </summary>
    public const string RendererName = "Patch Renderer";

    /// <summary>
    /// #네이티브 투명 타입
    /// </summary>
    public const string TransparentType = "Transparent";

    /// <summary>
    /// #네이티브 가산혼합 타입
    /// </summary>
    public const string PremultipliedType = "Premultiplied";

    /// <summary>
    /// #네이티브 불투명 타입
    /// </summary>
    public const string OpaqueType = "Opaque";

    /// <summary>
    /// #네이티브 글자 타입
    /// </summary>
    public const string TextType = "Text";

    /// <summary>
    /// #네이티브 투명 셰이더
    /// </summary>
    public const string TransparentShader = "Patch Transparent";

    /// <summary>
    /// #네이티브 가산혼합 셰이더
    /// </summary>
    public const string PremultipliedShader = "Patch Premultiplied";

    /// <summary>
    /// #네이티브 불투명 셰이더
    /// </summary>
    public const string OpaqueShader = "Patch Opaque";

    /// <summary>
    /// #네이티브 글자 셰이더
    /// </summary>
    public const string TextShader = "Patch Text";

    /// <summary>
    /// #네이티브 다운로드 디렉터리
    /// </summary>
    public const string DownloadsDirectory = "Patch/Downloads";

    /// <summary>
    /// #네이티브 텍스처 확장자
    /// </summary>
    public const string TextureExtension = ".png";

    /// <summary>
    /// #네이티브 재료 확장자
    /// </summary>
    public const string MaterialExtension = ".mat";

    /// <summary>
    /// #네이티브 망 확장자
    /// </summary>
    public const string MeshExtension = ".mesh";

    /// <summary>
    /// #네이티브 폰트 확장자
    /// </summary>
    public const string FontExtension = ".ttf";

    /// <summary>
    /// #네이티브 프리팹 확장자
    /// </summary>
    public const string PrefabExtension = ".prefab";



    ////
    //// Fields
    ////

    /// <summary>
    /// #네이티브 아틀라스들
    /// </summary>
    public List<Atlas> _atlases;

    /// <summary>
    /// #네이티브 폰트들
    /// </summary>
    public List<PatchFont> _fonts;

    /// <summary>
    /// #네이티브 문자열들
    /// </summary>
    public List<string> _strings;

    /// <summary>
    /// #네이티브 문자열 키들
    /// </summary>
    public Dictionary<string, int> _stringKeys;

    /// <summary>
    /// #비표준 아틀라스 원본들
    /// </summary>
    public Dictionary<string, AssetBundle> _atlasBundles = new Dictionary<string, AssetBundle>();

    /// <summary>
    /// #네이티브 텍스처 품질
    /// </summary>
    public static int TextureQuality;

    /// <summary>
    /// #비표준 아틀라스 다운로더
    /// </summary>
    public static Func<string, WWW> AtlasDownloader;

    /// <summary>
    /// #비표준 아틀라스 경로 설정기
    /// </summary>
    public static Func<string, string> AtlasPathfinder;

    /// <summary>
    /// #비표준 아틀라스 복구기
    /// </summary>
    public static Action<string> AtlasRecoverer;

    /// <summary>
    /// #네이티브 사용 가능한 크기들
    /// </summary>
    public static int[] PowerOfTwos = new[]
    {
        1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048, 4096, 8192, 16384, 32768, 65536
    };






    /// <summary>
    /// The dictionary maps a key to its position in the resources key list, and that position
    /// indexes _strings, so both lists must line up by index; an unknown key yields an empty
    /// string, and a null key throws from TryGetValue.
    /// </summary>
    public string StringForKey(string key)
    {
        int i;

        return _stringKeys.TryGetValue(key, out i) ? _strings[i] : string.Empty;
    }



	/// <summary>
	/// Because of the Conditional attribute, calls to this method exist only where UNITY_EDITOR is
	/// defined; the body itself does nothing.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void InstantiateAsset(Object asset)
	{
	}

	/// <summary>
	/// Creates a texture without mipmaps and shapes it from the flags, then appends ".png" to the
	/// name; for example AlphaOnly|ClearPixels gives an Alpha8 texture filled with
	/// PatchFont._clear32 whose CPU copy is then released.
	/// </summary>
	public Texture2D InstantiateTexture(int w, int h, TextureFlags flags, string name)
	{
		var alphaOnly = (flags & TextureFlags.AlphaOnly) == TextureFlags.AlphaOnly;

		name += TextureExtension;

		// There are never mipmaps, and AlphaOnly gives Alpha8.
		var texture = new Texture2D(w, h, alphaOnly ? TextureFormat.Alpha8 : TextureFormat.ARGB32, false, false);

		// Both clear flags fill every pixel, but only ClearPixelsReadable keeps the texture
		// readable, because Apply receives makeNoLongerReadable = true exactly when that flag is
		// absent; DownloadAtlas relies on this, since it later resizes and writes into such a
		// placeholder.
		if ((flags & (TextureFlags.ClearPixels | TextureFlags.ClearPixelsReadable)) != 0)
		{
			var pixels = texture.GetPixels32();

			for (var i = 0; i < pixels.Length; i++) pixels[i] = PatchFont._clear32;

			texture.SetPixels32(pixels);
			texture.Apply(false, (flags & TextureFlags.ClearPixelsReadable) == 0);
		}

		if ((flags & TextureFlags.ClampMode) == TextureFlags.ClampMode) texture.wrapMode = TextureWrapMode.Clamp;
		if ((flags & TextureFlags.PointFilter) == TextureFlags.PointFilter) texture.filterMode = FilterMode.Point;

		texture.name = name;

		return texture;
	}

	/// <summary>
	/// Only the name changes: ".mat" is appended, so "patch_atlas" becomes "patch_atlas.mat".
	/// </summary>
	public Material InstantiateMaterial(Shader shader, string name)
	{
		return new Material(shader)
		{
			name = name + MaterialExtension,
		};
	}

	/// <summary>
	/// Only the name changes: ".mesh" is appended to it.
	/// </summary>
	public Mesh InstantiateMesh(string name)
	{
		return new Mesh()
		{
			name = name + MeshExtension,
		};
	}



    /// <summary>
    /// Reports whether a worker exists without creating one, unlike singleton and Instantiate.
    /// </summary>
    public static bool available
    {
        get { return PatchBehaviour._worker != null; }
    }

    /// <summary>
    /// #네이티브 인스턴스
    /// </summary>
    public static PatchWorker singleton
    {
        get { return Instantiate(); }
    }

    /// <summary>
    /// The instance is stored before Initialize runs, so PatchBehaviour._worker is already non-null
    /// during initialization and a nested Instantiate call returns this same worker instead of
    /// building a second one.
    /// </summary>
    public static PatchWorker Instantiate()
    {
        if (PatchBehaviour._worker == null)
        {
            PatchBehaviour._worker = new PatchWorker();
            PatchBehaviour._worker.Initialize();
        }
        return PatchBehaviour._worker;
    }

    /// <summary>
    /// Private so that instances come only from Instantiate.
    /// </summary>
    private PatchWorker() { }

    /// <summary>
    /// Order matters: tolerances, then resources and locale, then OnConfigure (which may override
    /// BoundTolerance), then font unloading, and last the shared placeholder texture, which is
    /// therefore still null while the first locale is applied.
    /// </summary>
    private void Initialize()
    {
        // Example: at 320 dpi BoundTolerance is 32 and DragTolerance 16; at 0 dpi both are 0.
        PatchUI.BoundTolerance = (int)(Screen.dpi / 10);
        PatchUI.DragTolerance = (int)(Screen.dpi / 20);

        var resources = default(PatchResources);
        var obj = LoadResources();

        if (obj != null)
            resources = obj.GetComponent<PatchResources>();

        // With no resources component found, a minimal table is built: one atlas named
        // patch_default with five fixed map rectangles and no texture slots, one null font, one
        // empty string at index 0, and no keys.
        if (resources == null)
        {
            resources = new PatchResources();

            resources._atlases = new List<Atlas>();
            resources._atlases.Add(new Atlas(DefaultName));
            resources._atlases[0]._maps = new[]
            {
                new Rect(0, 0, 32, 32),
				new Rect(32, 0, 32, 32),
				new Rect(0, 32, 22, 22),
				new Rect(22, 33, 11, 22),
				new Rect(0, 54, 4, 2),
            };
            
            resources._fonts = new List<PatchFont>();
            resources._fonts.Add(PatchFont._null);
            
            resources._strings = new List<string>();
            resources._strings.Add(string.Empty);
            
            resources._stringKeys = new List<string>();
        }

        // _atlases is still null here, so ChangeLocale skips RemoveAtlases on this first call.
        ChangeLocale(resources);

		OnConfigure();
		
		// Every font starts unloaded; LoadFont loads each one on demand later.
		for (var i = 0; i < _fonts.Count; i++) _fonts[i].Unload();

		Atlas._nullTexture = InstantiateTexture(1, 1, TextureFlags.ClearPixels, "patch_null");
    }

    /// <summary>
    /// Looks first for a live scene object named "Patch Resources". Failing that, it asks
    /// AtlasPathfinder to map "Assets/Patch/Resources/Patch Resources.prefab" to a file path and
    /// takes the asset bundle's main asset. Last it tries Resources.Load; the result can still be
    /// null.
    /// </summary>
    private static GameObject LoadResources()
    {
        var res = GameObject.Find(ResourcesName);

        if (res == null)
        {
            if (AtlasPathfinder != null)
            {
                var path = AtlasPathfinder(ResourceDirectory + '/' + ResourcesName + PrefabExtension);

                if (!string.IsNullOrEmpty(path))
                {
                    var bundle = AssetBundle.CreateFromFile(path);

                    if (bundle != null)
                    {
                        // The asset bundle is unloaded with false, so the loaded prefab object
                        // remains usable after the bundle is released.
                        res = bundle.mainAsset as GameObject;
                        // The prefab stays loaded; the bundle is let go so that it can be opened again.
                        bundle.Unload(false);
                    }
                }
            }

            // Also reached when the pathfinder returns an empty path or the bundle cannot be
            // opened.
            if (res == null)
                res = (GameObject)Resources.Load(ResourcesName);
        }

        return res;
    }

    /// <summary>
    /// Requires LoadResources to find an object; a null result makes the GetComponent call throw.
    /// </summary>
    public void ChangeLocale()
    {
        ChangeLocale(LoadResources().GetComponent<PatchResources>());
    }

    /// <summary>
    /// A null argument leaves all tables untouched. Otherwise fonts are replaced, old atlas
    /// textures are released, atlases and strings are rebuilt for the current language, and the key
    /// dictionary is rebuilt from the resources key list.
    /// </summary>
    public void ChangeLocale(PatchResources resources)
    {
        if (resources == null) return;

        // The existing font list is refilled in place, so code holding a reference to _fonts sees
        // the new fonts rather than a stale list.
        if (_fonts != null)
        {
            _fonts.Clear();
            _fonts.AddRange(resources._fonts);
        }
        else
            _fonts = new List<PatchFont>(resources._fonts);

        // Textures of the current atlases are released before the list is replaced; because the
        // new list is a shallow copy, atlases shared with the resources object come back with
        // placeholder slots and reload on the next LoadAtlas.
        if (_atlases != null) RemoveAtlases();

        ChangeAtlasesLocale(resources);
        ChangeStringsLocale(resources);

        if (_stringKeys != null)
            _stringKeys.Clear();
        else
            _stringKeys = new Dictionary<string, int>();

        // Key i maps to string index i; empty keys are skipped, and a repeated non-empty key makes
        // Dictionary.Add throw.
        for (var i = 0; i < resources._stringKeys.Count; i++)
        {
            var key = resources._stringKeys[i];

            if (key.Length > 0) _stringKeys.Add(key, i);
        }
    }

    /// <summary>
    /// #비표준 대상 언어 적용을 위해 아틀라스들만 변경합니다.
    /// </summary>
    public void ChangeAtlasesLocale(PatchResources resources)
    {
        // Each _atlasLocales entry packs a language in its low 16 bits and a target atlas index
        // above them; for example an entry of (3 << 16) | L puts _localizedAtlases[i] in place of
        // _atlases[3] when L equals the current language.
        var loc = ULocale.currentLanguage;

        _atlases = new List<Atlas>(resources._atlases);

        // The loop is bounded by _localizedAtlases but also reads _atlasLocales[i], so that list
        // needs at least as many entries; a later match for the same index overrides an earlier
        // one.
        for (int i = 0; i < resources._localizedAtlases.Count; i++)
        {
            var entry = resources._atlasLocales[i];

            if ((entry & 65535) == ((Int32)loc))
                _atlases[entry >> 16] = resources._localizedAtlases[i];
        }
    }

    /// <summary>
    /// #비표준 대상 언어 적용을 위해 문자열들만 변경합니다.
    /// </summary>
    public void ChangeStringsLocale(PatchResources resources)
    {
        // Same packing as ChangeAtlasesLocale: low 16 bits select the language, the bits above
        // select which entry of _strings is replaced.
        var loc = ULocale.currentLanguage;

        _strings = new List<string>(resources._strings);

        for (var i = 0; i < resources._localizedStrings.Count; i++)
        {
            var entry = resources._stringLocales[i];

            if ((entry & 65535) == ((Int32)loc))
                _strings[entry >> 16] = resources._localizedStrings[i];
        }
    }


    /// <summary>
    /// Linear search by exact name; the first match wins and -1 means none.
    /// </summary>
    public int FindAtlas(string name)
    {
        for (var i = 0; i < _atlases.Count; i++)
        {
            if (_atlases[i]._name == name) return i;
        }
        return -1;
    }

    /// <summary>
    /// Loads only slot 0, and only when it is missing, null or the placeholder; the empty prefix
    /// and postfix make the texture name equal the atlas name, and the atlas is returned even if
    /// loading left a placeholder.
    /// </summary>
    public Atlas LoadAtlas(int atlas)
    {
        var a = _atlases[atlas];

        if (!a.IsLoaded(0))
        {
            a.LoadTexture(0, string.Empty, string.Empty);
        }
        return a;
    }



    /// <summary>
    /// Coroutine started by LoadTexture for downloaded atlases. On a WWW error it logs and stops,
    /// leaving the 1x1 placeholder in slot 0; otherwise it takes the bundle's main texture and
    /// either downscales it into the existing slot texture or swaps it in directly.
    /// </summary>
    private IEnumerator DownloadAtlas(int atlas, WWW www)
    {
        yield return www;

        if (www.error != null)
        {
            Debug.LogError("PatchWorker.DownloadAtlas,www.error=" + www.error);
            www.Dispose();

            yield break;
        }

        var a = _atlases[atlas];
        var bundle = www.assetBundle;

        www.Dispose();

        var texture = (Texture2D)bundle.mainAsset;
        var width = texture.width;
        var height = texture.height;
        var quality = a.quality;

        if (quality >= 0)
        {
            var source = texture;
            // Example: a 1024x512 download at quality 2 gives f = 4, so the slot texture becomes
            // 256x128 and is filled from mip level 2, which has that same size; the source needs
            // mipmaps down to that level.
            var f = PowerOfTwos[quality];

            // The readable placeholder created by LoadTexture is resized and reused, so references
            // to the slot texture stay valid.
            texture = a._textures[0];
            texture.Resize(width / f, height / f, source.format, false);
            texture.SetPixels32(source.GetPixels32(quality));
            texture.Apply(false, !a._dynamic);
            texture.name = source.name + '(' + quality + ')';

            // The pixels were copied, so the bundle and its loaded source texture are both
            // discarded.
            bundle.Unload(true);
        }
        else
        {
            // Without downscaling, the downloaded texture itself takes the slot, and fonts whose
            // character atlas pointed at the old placeholder are redirected to it.
            var replace = a._textures[0];

            a._textures[0] = texture;

            foreach (var font in _fonts)
            {
                if (font._charAtlas != null)
                {
                    var textures = font._charAtlas._textures;

                    for (var i = 0; i < textures.Length; i++)
                    {
                        if (textures[i] == replace) textures[i] = texture;
                    }
                }
            }

            // Same release rule as RemoveAtlas: textures created by this code are destroyed,
            // others are unloaded as assets.
            if (!a._destroyables[0])
                Resources.UnloadAsset(replace);
            else
                Object.DestroyImmediate(replace, true);

            // The new texture came from a bundle, so a later RemoveAtlas unloads it through
            // Resources.UnloadAsset instead of destroying it.
            a._destroyables[0] = false;

            // Unloading with false keeps the texture now held in the slot alive.
            bundle.Unload(false);
        }

        // The full downloaded size is recorded even when downscaled; in the 1024x512 example the
        // slot records 1024x512 for a 256x128 texture.
        a._widths[0] = width;
        a._heights[0] = height;
    }

    /// <summary>
    /// Runs one frame after being started, once LoadTexture has returned; it drops the cached
    /// bundle for the path, and with unloadAllLoadedObjects true also destroys what was loaded from
    /// it.
    /// </summary>
    private IEnumerator UnbundleAtlas(string path, bool unloadAllLoadedObjects)
    {
        yield return null;

        AssetBundle bundle;

        if (_atlasBundles.TryGetValue(path, out bundle))
        {
            _atlasBundles.Remove(path);

            bundle.Unload(unloadAllLoadedObjects);
            Object.DestroyImmediate(bundle, true);
        }
    }

    /// <summary>
    /// Started only when AtlasRecoverer is set; it passes the failed bundle path one frame later.
    /// </summary>
    private static IEnumerator RecoverAtlas(string path)
    {
        yield return null;

        AtlasRecoverer(path);
    }

    /// <summary>
    /// Records the logical size w x h, forces clamping, and rounds each side up to a power of two.
    /// Example: 300x100 sets _size to 300x100 and allocates a 512x128 texture; since AllocTexture
    /// may reuse a free slot, the number in the texture name can differ from the returned slot.
    /// </summary>
    public int AddAtlas(Atlas atlas, int w, int h, TextureFlags flags)
    {
        if ((int)atlas._size.x != w || (int)atlas._size.y != h) atlas._size.Set(w, h);

        flags |= TextureFlags.ClampMode;
        w = Mathf.NextPowerOfTwo(w);
        h = Mathf.NextPowerOfTwo(h);

        return atlas.AllocTexture(InstantiateTexture(w, h, flags, atlas._name + '_' + atlas._textures.Length), true, w, h);
    }

    /// <summary>
    /// Places a texture at slot i, growing the arrays as needed. Example: with one slot and i = 3,
    /// slots 1 and 2 get the placeholder and the logical size, then slot 3 gets the texture and its
    /// real size; new slots have destroyable = false.
    /// </summary>
    public void AddAtlas(Atlas atlas, int i, Texture2D texture)
    {
        var length = atlas._textures.Length;

        if (length <= i)
        {
            Array.Resize(ref atlas._textures, i + 1);
            Array.Resize(ref atlas._destroyables, i + 1);
            Array.Resize(ref atlas._widths, i + 1);
            Array.Resize(ref atlas._heights, i + 1);

            do
            {
                atlas._textures[length] = Atlas._nullTexture;
                atlas._widths[length] = atlas._size.x;
                atlas._heights[length] = atlas._size.y;
            } while (++length < i);
        }

        atlas._textures[i] = texture;

        atlas._widths[i] = texture.width;
        atlas._heights[i] = texture.height;
    }

    /// <summary>
    /// Returns the atlas index and sets i to the slot. A new category gets a one-slot atlas whose
    /// single map covers the whole texture; an existing one allocates a slot through AllocTexture.
    /// </summary>
    public int AddAtlas(string category, Texture2D texture, bool destroyable, ref int i)
    {
        var atlas = FindAtlas(category);

        if (atlas < 0)
        {
            var a = new Atlas(category, texture, destroyable, 1);

            a._maps[0].Set(0, 0, texture.width, texture.height);
            atlas = _atlases.Count;
            _atlases.Add(a);
            i = 0;
        }
        else
        {
            var a = _atlases[atlas];

            i = a.AllocTexture(texture, destroyable);
        }

        return atlas;
    }

    public void PersistAtlas(int atlas)
    {
        _atlases[atlas]._persistent = true;
    }

    public void RemoveAtlas(int atlas, int i)
    {
        RemoveAtlas(_atlases[atlas], i);
    }

    /// <summary>
    /// Releases the slot's texture unless it is the placeholder, then frees the slot; the recorded
    /// width and height stay, so AllocTexture can reuse the slot for a texture of the same size.
    /// </summary>
    public void RemoveAtlas(Atlas atlas, int i)
    {
        var texture = atlas._textures[i];

        if (texture != Atlas._nullTexture)
        {
            if (!atlas._destroyables[i])
                Resources.UnloadAsset(texture);
            else
                Object.DestroyImmediate(texture, true);
        }

        atlas.FreeTexture(i);
    }

    /// <summary>
    /// Releases every slot but keeps the array length, so all slots become reusable placeholders.
    /// </summary>
    public void RemoveAtlas(Atlas atlas)
    {
        for (var i = 0; i < atlas._textures.Length; i++)
        {
            var texture = atlas._textures[i];

            if (texture != Atlas._nullTexture)
            {
                if (!atlas._destroyables[i])
                    Resources.UnloadAsset(texture);
                else
                    Object.DestroyImmediate(texture, true);
            }
        }

        atlas.FreeTextures();
    }

    /// <summary>
    /// Later atlases shift down by one, so indexes obtained earlier from FindAtlas or AddAtlas for
    /// them no longer match.
    /// </summary>
    public void RemoveAtlas(int i)
    {
        RemoveAtlas(_atlases[i]);
        _atlases.RemoveAt(i);
    }

    public void RemoveAtlas(string category)
    {
        var i = FindAtlas(category);

        if (i >= 0) RemoveAtlas(i);
    }

    /// <summary>
    /// Releases textures only; the atlases stay in the list.
    /// </summary>
    public void RemoveAtlases()
    {
        foreach (var atlas in _atlases)
        {
            RemoveAtlas(atlas);
        }
    }

    /// <summary>
    /// A negative _id is treated as not loaded. A slave font already tied to a master is left
    /// alone. Otherwise a slave whose master is found through FindMaster is unloaded and the master
    /// is loaded instead, and any other font loads itself under its own index.
    /// </summary>
    public PatchFont LoadFont(int font)
    {
        var a = _fonts[font];

        if (a._id < 0 && (a._family != PatchFont.Family.Slave || a._master == null))
        {
            var master = a._family == PatchFont.Family.Slave ? a.FindMaster(_fonts) : -1;

            if (master < 0)
                a.Load(font);
            else
            {
                a.Unload();
                a._master = _fonts[master];
                a._master.Load(master);
            }
        }
        return a;
    }

    /// <summary>
    /// Requires exact equality, including on the float height and outline; the first match wins and
    /// -1 means none.
    /// </summary>
    public int FindFont(float height, float outline, bool bold, string faceName)
    {
        for (var i = 0; i < _fonts.Count; i++)
        {
            var font = _fonts[i];

            if (font._height == height && font._outline == outline && font._bold == bold && font._faceName == faceName) return i;
        }
        return -1;
    }

    /// <summary>
    /// Does nothing without a main camera. Example: a 1080-pixel screen with orthographic size 5
    /// gives 1080 / 5 / 2 = 108; 720 with size 540 gives about 0.67, raised to the 0.8 floor.
    /// </summary>
    private void OnConfigure()
    {
        if (Camera.main == null) return;

        PatchUI.BoundTolerance = 0;
        PatchFont.HeightCompensation = Mathf.Max(Screen.height / Camera.main.orthographicSize / 2, 0.8f);
    }

    /// <summary>
    /// Bit values combine with |; either clear flag triggers the pixel fill.
    /// </summary>
    [Flags]
    public enum TextureFlags
    {
        None = 0,
        AlphaOnly = 1,
        PointFilter = 2,
        ClampMode = 4,
        ClearPixels = 8,
        ClearPixelsReadable = 16,
    }

    /// <summary>
    /// _textures, _destroyables, _widths and _heights are parallel arrays indexed by slot and must
    /// be resized together; a slot holding _nullTexture is free, and the runtime arrays are not
    /// serialized.
    /// </summary>
    [Serializable]
    public class Atlas
    {
        /// <summary>
        /// #네이티브 이름
        /// </summary>
        public string _name;

        /// <summary>
        /// #네이티브 웹 다운로드 여부
        /// </summary>
        public bool _download;

        /// <summary>
        /// #네이티브 픽셀들 잠금 가능 여부
        /// </summary>
        public bool _dynamic;

        /// <summary>
        /// #네이티브 내리지 않아야 할 경우 true
        /// </summary>
        [NonSerialized]
        public bool _persistent;

        /// <summary>
        /// #네이티브 화면에 출력되지 않는 픽셀까지 포함한 크기
        /// </summary>
        public Vector2 _size;

        /// <summary>
        /// #네이티브 화질
        /// </summary>
        public int _quality;

        /// <summary>
        /// #네이티브 활성 영역으로부터 여백
        /// </summary>
        public int _padding;

        /// <summary>
        /// #네이티브 파일 형식
        /// </summary>
        public int _format;

        /// <summary>
        /// #네이티브 텍스처들
        /// </summary>
        [NonSerialized]
        public Texture2D[] _textures;

        /// <summary>
        /// #네이티브 텍스처 해제 여부
        /// </summary>
        [NonSerialized]
        public bool[] _destroyables;

        /// <summary>
        /// #네이티브 화면에 출력되지 않는 픽셀까지 포함한 너비들
        /// </summary>
        [NonSerialized]
        public float[] _widths;

        /// <summary>
        /// #네이티브 화면에 출력되지 않는 픽셀까지 포함한 높이들
        /// </summary>
        [NonSerialized]
        public float[] _heights;

        /// <summary>
        /// #네이티브 이미지 지도들
        /// </summary>
        public Rect[] _maps;


        /// <summary>
        /// #네이티브 공백 텍스처
        /// </summary>
        public static Texture2D _nullTexture;


        /// <summary>
        /// 픽셀 값들
        /// </summary>
        private Color32[][] _pixels = new Color32[0][];

        /// <summary>
        /// 픽셀 메모리 핸들들
        /// </summary>
        private GCHandle[] _handles = new GCHandle[0];

        /// <summary>
        /// No slots or maps; _size stays zero, so LoadTexture takes the size from the first texture
        /// it loads.
        /// </summary>
        public Atlas()
        {
            _textures = new Texture2D[0];
            _widths = new float[0];
            _heights = new float[0];
            _maps = new Rect[0];
        }

        public Atlas(string name)
        {
            _name = name;
            _textures = new Texture2D[0];
            _widths = new float[0];
            _heights = new float[0];
            _maps = new Rect[0];
        }

        public Atlas(string name, Texture2D texture, bool destroyable)
        {
            _name = name;
            _size = new Vector2(texture.width, texture.height);
            _textures = new[] { texture };
            _destroyables = new[] { destroyable };
            _widths = new[] { _size.x };
            _heights = new[] { _size.y };
            _maps = new Rect[0];
        }

        /// <summary>
        /// Like the single-texture constructor, but with mapCount empty rectangles for the caller
        /// to fill, as AddAtlas does for map 0.
        /// </summary>
        public Atlas(string name, Texture2D texture, bool destroyable, int mapCount)
        {
            _name = name;
            _size = new Vector2(texture.width, texture.height);
            _textures = new[] { texture };
            _destroyables = new[] { destroyable };
            _widths = new[] { _size.x };
            _heights = new[] { _size.y };
            _maps = new Rect[mapCount];
        }

        /// <summary>
        /// Size and maps are given, with no slots yet; slots come later from LoadTexture or
        /// AllocTexture.
        /// </summary>
        public Atlas(string name, Vector2 size, Rect[] maps)
        {
            _name = name;
            _size = size;
            _textures = new Texture2D[0];
            _widths = new float[0];
            _heights = new float[0];
            _maps = maps;
        }



        /// <summary>
        /// A negative _quality is returned unchanged and means no downscaling; any other value
        /// yields the global TextureQuality. For example _quality = 3 with TextureQuality = 1 gives
        /// 1, which halves each side.
        /// </summary>
        public int quality
        {
            get { return _quality < 0 ? _quality : TextureQuality; }
        }



        /// <summary>
        /// Records the logical size when one is set, otherwise the texture's own size.
        /// </summary>
        public int AllocTexture(Texture2D texture, bool destroyable)
        {
            return AllocTexture(texture, destroyable, _size.x > 0 ? (int)_size.x : texture.width, _size.y > 0 ? (int)_size.y : texture.height);
        }

        /// <summary>
        /// Order of choice: the slot already holding this texture, then a free slot with the same
        /// recorded size, then any free slot, then a new slot. Example: slots [A, free 512x512,
        /// free 256x256] put a 256x256 request in slot 2 and a 128x128 request in slot 1.
        /// </summary>
        public int AllocTexture(Texture2D texture, bool destroyable, int width, int height)
        {
            var i = Array.IndexOf(_textures, texture);

            if (i >= 0) return i;

            for (i = 0; i < _textures.Length; i++)
            {
                if (_textures[i] == _nullTexture && _widths[i] == width && _heights[i] == height) break;
            }

            if (i == _textures.Length)
            {
                for (i = 0; i < _textures.Length; i++)
                {
                    if (_textures[i] == _nullTexture) break;
                }
            }

            if (i == _textures.Length)
            {
                Array.Resize(ref _textures, i + 1);
                Array.Resize(ref _destroyables, i + 1);
                Array.Resize(ref _widths, i + 1);
                Array.Resize(ref _heights, i + 1);
            }

            _textures[i] = texture;
            _destroyables[i] = destroyable;
            _widths[i] = width;
            _heights[i] = height;

            return i;
        }

        /// <summary>
        /// Shifts slot i and the slots after it up by one, then fills slot i; it returns the new
        /// length rather than i. Example: 3 slots, insert at 1, so old slots 1 and 2 move to 2 and
        /// 3, and the call returns 4.
        /// </summary>
        public int InsertTexture(int i, Texture2D texture, bool destroyable, int width, int height)
        {
            var j = _textures.Length + 1;

            Array.Resize(ref _textures, j);
            Array.Resize(ref _destroyables, j);
            Array.Resize(ref _widths, j);
            Array.Resize(ref _heights, j);

            for (--j; j > i; j--)
            {
                _textures[j] = _textures[j - 1];
                _destroyables[j] = _destroyables[j - 1];
                _widths[j] = _widths[j - 1];
                _heights[j] = _heights[j - 1];
            }

            _textures[i] = texture;
            _destroyables[i] = destroyable;
            _widths[i] = width;
            _heights[i] = height;

            return _textures.Length;
        }

        /// <summary>
        /// Does not release the texture itself; RemoveAtlas does that first. Width and height are
        /// kept so the slot can be matched for reuse.
        /// </summary>
        public void FreeTexture(int i)
        {
            if (_pixels.Length > i) FreePixels(i);
            _textures[i] = _nullTexture;
            _destroyables[i] = false;
        }

        public void FreeTextures()
        {
            for (var i = 0; i < _textures.Length; i++)
            {
                if (_pixels.Length > i) FreePixels(i);
                _textures[i] = _nullTexture;
                _destroyables[i] = false;
            }
        }

        /// <summary>
        /// False for an out-of-range slot, a null entry or the placeholder.
        /// </summary>
        public bool IsLoaded(int i)
        {
            return _textures.Length > i && _textures[i] != null && _textures[i] != _nullTexture;
        }

        /// <summary>
        /// Fills slot i from one of three sources: Resources, a download through AtlasDownloader,
        /// or an asset bundle file through AtlasPathfinder. A downloaded texture is completed later
        /// by DownloadAtlas. The slot records whether the texture was created here.
        /// </summary>
        public void LoadTexture(int i, string prefix, string postfix)
        {
            var textureCount = _textures.Length;

            // New slots from the old length up to i - 1 get the placeholder, and slot i is set at
            // the end; the new width and height entries start at zero.
            if (textureCount <= i)
            {
                Array.Resize(ref _textures, i + 1);

                do
                {
                    _textures[textureCount] = _nullTexture;
                } while (++textureCount < i);

                Array.Resize(ref _destroyables, i + 1);
                Array.Resize(ref _widths, i + 1);
                Array.Resize(ref _heights, i + 1);
            }

            var texName = prefix + _name + postfix;

            float width = 0, height = 0;
            Texture2D texture = _nullTexture;
            var instantiated = false;

            if (!_download)
            {
                // The copy in the current language's subfolder, "<language>/name", is tried before
                // the shared "name".
                texture = (Texture2D)Resources.Load(ULocale.currentLanguage.ToString() + '/' + texName, typeof(Texture2D));

                if (texture == null)
                {
                    texture = (Texture2D)Resources.Load(texName, typeof(Texture2D));
                }
                width = texture.width;
                height = texture.height;

                var quality = this.quality;

                // Downscales as in DownloadAtlas while keeping Alpha8 through AlphaOnly; the
                // source asset is unloaded and the copy is marked destroyable.
                if (quality >= 0)
                {
                    var source = texture;
                    var f = PowerOfTwos[quality];

                    texture = PatchBehaviour._worker.InstantiateTexture((int)(width / f), (int)(height / f), source.format == TextureFormat.Alpha8 ? TextureFlags.AlphaOnly : TextureFlags.None, source.name + '(' + quality + ')');
                    texture.SetPixels32(source.GetPixels32(quality));
                    texture.Apply(false, !_dynamic);
                    instantiated = true;
                    Resources.UnloadAsset(source);
                }
            }
            else if (AtlasDownloader != null)
            {
                // The download runs as a coroutine for this atlas's list index; meanwhile the slot
                // holds a readable 1x1 texture that DownloadAtlas later resizes or replaces, and
                // width and height stay 0 here.
                PatchBehaviour.StartPreupdater(PatchBehaviour._worker.DownloadAtlas(PatchBehaviour._worker._atlases.IndexOf(this), AtlasDownloader(DownloadsDirectory + '/' + texName + TextureExtension)));
                texture = PatchBehaviour._worker.InstantiateTexture(1, 1, TextureFlags.ClearPixelsReadable, texName);
                instantiated = true;
            }
            else if (AtlasPathfinder != null)
            {
                var path = AtlasPathfinder(DownloadsDirectory + '/' + texName + TextureExtension);
                AssetBundle assetBundle;

                // Bundles are cached per path in _atlasBundles, so repeated loads reuse an open
                // bundle until UnbundleAtlas removes it.
                if (!PatchBehaviour._worker._atlasBundles.TryGetValue(path, out assetBundle))
                {
                    assetBundle = AssetBundle.CreateFromFile(path);

                    if (assetBundle != null) PatchBehaviour._worker._atlasBundles[path] = assetBundle;
                }

                texture = assetBundle != null ? assetBundle.mainAsset as Texture2D : null;

                if (texture != null)
                {
                    width = texture.width;
                    height = texture.height;

                    var quality = this.quality;

                    if (quality >= 0)
                    {
                        var source = texture;
                        var f = PowerOfTwos[quality];

                        texture = PatchBehaviour._worker.InstantiateTexture((int)(width / f), (int)(height / f), source.format == TextureFormat.Alpha8 ? TextureFlags.AlphaOnly : TextureFlags.None, source.name + '(' + quality + ')');
                        texture.SetPixels32(source.GetPixels32(quality));
                        texture.Apply(false, !_dynamic);
                        instantiated = true;
                        // After a copy the source is no longer needed, so it is unloaded with the
                        // bundle; otherwise the bundle texture is used directly and must survive
                        // the unload.
                        PatchBehaviour.StartPreupdater(PatchBehaviour._worker.UnbundleAtlas(path, true));
                    }
                    else
                        PatchBehaviour.StartPreupdater(PatchBehaviour._worker.UnbundleAtlas(path, false));
                }
                else
                {
                    // A bundle with no texture is closed, the slot keeps the placeholder, and
                    // recovery is scheduled if a recoverer is set.
                    if (assetBundle != null) PatchBehaviour.StartPreupdater(PatchBehaviour._worker.UnbundleAtlas(path, true));

                    texture = _nullTexture;
                    if (AtlasRecoverer != null) PatchBehaviour.StartPreupdater(RecoverAtlas(path));
                }
            }

            // With no logical size yet, the loaded size becomes it, with at least 1 per side (a
            // download leaves 1x1); otherwise a missing width or height falls back to _size.
            if (_size == Vector2.zero)
            {
                if (width <= 0) width = 1;
                if (height <= 0) height = 1;
                _size.Set(width, height);
            }
            else
            {
                if (width <= 0) width = _size.x;
                if (height <= 0) height = _size.y;
            }

            _textures[i] = texture;
            // True only for textures created here; RemoveAtlas destroys those and unloads the
            // others as assets.
            _destroyables[i] = instantiated;
            _widths[i] = width;
            _heights[i] = height;
        }

        /// <summary>
        /// Reads the pixels once per slot and caches the array, so edits accumulate in it until
        /// SetPixels writes them back; the texture must still be readable on the first call.
        /// </summary>
        public Color32[] GetPixels(int i)
        {
            Array.Resize(ref _pixels, _textures.Length);

            if (_pixels[i] == null) _pixels[i] = _textures[i].GetPixels32();

            return _pixels[i];
        }

        /// <summary>
        /// With makeNoLongerReadable true the CPU copy is dropped, so the texture cannot be read
        /// back afterwards.
        /// </summary>
        public void SetPixels(int i, bool makeNoLongerReadable)
        {
            _textures[i].SetPixels32(_pixels[i]);
            _textures[i].Apply(false, makeNoLongerReadable);
        }

        /// <summary>
        /// Pins the cached pixel array and returns its address; repeated calls give the same
        /// address until UnlockPixels or FreePixels unpins it.
        /// </summary>
        public IntPtr LockPixels(int i)
        {
            Array.Resize(ref _handles, _textures.Length);

            if (!_handles[i].IsAllocated)
                _handles[i] = GCHandle.Alloc(GetPixels(i), GCHandleType.Pinned);

            return _handles[i].AddrOfPinnedObject();
        }

        public void UnlockPixels(int i)
        {
            UnlockPixels(i, true);
        }

        /// <summary>
        /// Writes the pixels back, then unpins and drops the cache, so the next GetPixels reads
        /// from the texture again.
        /// </summary>
        public void UnlockPixels(int i, bool makeNoLongerReadable)
        {
            SetPixels(i, makeNoLongerReadable);
            FreePixels(i);
        }

        /// <summary>
        /// Expects a pixel cache entry for slot i; an unpinned slot is simply cleared.
        /// </summary>
        public void FreePixels(int i)
        {
            if (_handles.Length > i && _handles[i].IsAllocated) _handles[i].Free();

            _pixels[i] = null;
        }

        /// <summary>
        /// One header with the name and slot count, then one entry per slot giving texture name and
        /// recorded size.
        /// </summary>
        public override string ToString()
        {
            var text = "Atlas: " + _name + ',' + _textures.Length + '\n';

            for (int i = 0; i < _textures.Length; i++)
            {
                text += i + "]=";

                if (_textures[i] != null)
                    text += _textures[i].name + ",w=" + _widths[i] + ",h=" + _heights[i] + '\n';
                else
                    text += "(null)";
            }
            return text;
        }
    }
}
