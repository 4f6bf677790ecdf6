/*
 * Checks PatchWorker against the in-memory engine of UnityEngine.cs. The tests cover how a worker
 * takes its atlases, fonts and strings from the scene, a Resources prefab or a bundle, and how it
 * swaps one language's slots. They also cover how it loads atlas textures from Resources,
 * downloads or bundles, and how it fills, frees and removes slots. Each test builds its scene and
 * store before it first reads PatchWorker.singleton. Downloads and bundle releases only finish
 * when a test calls StandIn.Frame.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;
using Atlas = PatchWorker.Atlas;
using TextureFlags = PatchWorker.TextureFlags;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The scene, store, worker and settings are all static, so the tests run one at a time and each
/// one rebuilds them.
/// </summary>
public class PatchWorkerTests
{
    // Every test starts with an empty scene and store, no worker and the default settings.
    public PatchWorkerTests()
    {
        // xUnit makes a new instance per test, so this runs before each one. Without it, a scene
        // object, a stored asset or the held worker from one test would feed the next.
        StandIn.Reset();
        PatchBehaviour._worker = null;
        PatchWorker.TextureQuality = 0;
        PatchWorker.AtlasDownloader = null;
        PatchWorker.AtlasPathfinder = null;
        PatchWorker.AtlasRecoverer = null;
        PatchFont.HeightCompensation = 1;
        ULocale.currentLanguage = SystemLanguage.English;
    }

    static PatchResources Scene(params Atlas[] atlases)
    {
        // The worker finds the resources by this object name in the scene.
        var resources = new GameObject(PatchWorker.ResourcesName).AddComponent<PatchResources>();

        resources._atlases.AddRange(atlases);
        return resources;
    }

    static Texture2D Texture(int w, int h, string name)
    {
        var texture = new Texture2D(w, h, TextureFormat.ARGB32, false, false) { name = name };
        // A new texture comes out opaque white. Each pixel's red is then set to its index,
        // wrapping past 255, so scaled copies and mip levels can be told apart pixel by pixel.
        var pixels = texture.GetPixels32();

        for (var i = 0; i < pixels.Length; i++) pixels[i] = new Color32((byte)i, 0, 0, 255);
        texture.SetPixels32(pixels);
        return texture;
    }

    static PatchWorker Restart()
    {
        // With no held worker, singleton makes a new one, which reads the scene, store, screen and
        // camera again.
        PatchBehaviour._worker = null;
        return PatchWorker.singleton;
    }

    [Fact]
    public void StartTakesTheSceneResourcesAndScreen()
    {
        var resources = Scene(new Atlas("a"));
        resources._fonts.Add(new PatchFont());
        resources._strings.Add("s");
        Screen.dpi = 320;

        Assert.False(PatchWorker.available);
        var worker = PatchWorker.singleton;

        Assert.True(PatchWorker.available);
        Assert.Equal(resources._atlases, worker._atlases);
        Assert.Equal(resources._fonts, worker._fonts);
        Assert.Equal(resources._strings, worker._strings);
        // From 320 dpi the worker gives a bound tolerance of 32 and a drag tolerance of 16. With
        // no camera, the height compensation stays 1.
        Assert.Equal(32, PatchUI.BoundTolerance);
        Assert.Equal(16, PatchUI.DragTolerance);
        Assert.Equal(1f, PatchFont.HeightCompensation);

        // Once a main camera exists, the test expects a bound tolerance of 0. With an orthographic
        // size of 5, it expects a height compensation of 108 for a 1080-pixel screen and 0.8 for a
        // 4-pixel one.
        Camera.main = new Camera { orthographicSize = 5 };
        Screen.height = 1080;
        Restart();
        Assert.Equal(0, PatchUI.BoundTolerance);
        Assert.Equal(108f, PatchFont.HeightCompensation);

        Screen.height = 4;
        Restart();
        Assert.Equal(0.8f, PatchFont.HeightCompensation);
    }

    [Fact]
    public void StartFallsBackOrLoadsTheResourcesPrefab()
    {
        // With no resources object in the scene or store, the worker falls back to one default
        // atlas of five maps, the null font and one empty string.
        var worker = PatchWorker.singleton;

        Assert.Equal(PatchWorker.DefaultName, worker._atlases[0]._name);
        Assert.Equal(5, worker._atlases[0]._maps.Length);
        Assert.Equal(new[] { PatchFont._null }, worker._fonts);
        Assert.Equal(new[] { string.Empty }, worker._strings);

        var fromResources = new GameObject("prefab").AddComponent<PatchResources>();
        fromResources._atlases.Add(new Atlas("from resources"));
        // Put takes the prefab's object out of the scene, so the worker can only reach it through
        // Resources under ResourcesName.
        StandIn.Put(PatchWorker.ResourcesName, fromResources.gameObject);
        Assert.Equal("from resources", Restart()._atlases[0]._name);

        var fromBundle = new GameObject("prefab").AddComponent<PatchResources>();
        fromBundle._atlases.Add(new Atlas("from bundle"));
        StandIn.Put("res.bundle", new AssetBundle(fromBundle.gameObject));
        // The pathfinder maps the prefab's asset path to a bundle file. Once it answers, the
        // bundle wins over the Resources prefab still in the store.
        PatchWorker.AtlasPathfinder = path => path == "Assets/Patch/Resources/Patch Resources.prefab" ? "res.bundle" : null;
        worker = Restart();
        Assert.Equal("from bundle", worker._atlases[0]._name);

        // The bundle was let go once read, so a locale change opens it again.
        worker.ChangeLocale();
        Assert.Equal("from bundle", worker._atlases[0]._name);
    }

    [Fact]
    public void StringForKeyGivesTheKeysStringOrEmpty()
    {
        var resources = Scene();
        // Keys and strings pair up by index, so "hello" at index 1 gives "Hello". A key that isn't
        // listed gives the empty string.
        resources._stringKeys.AddRange(new[] { "", "hello" });
        resources._strings.AddRange(new[] { "unkeyed", "Hello" });

        var worker = PatchWorker.singleton;

        Assert.Equal("Hello", worker.StringForKey("hello"));
        Assert.Equal(string.Empty, worker.StringForKey("unknown"));
    }

    [Fact]
    public void ChangeLocaleReplacesOnlyTheCurrentLanguagesSlots()
    {
        var atlas = new Atlas("a");
        var resources = Scene(new Atlas("other"), atlas);
        var french = new Atlas("a.fr");
        resources._localizedAtlases.AddRange(new[] { french, new Atlas("a.de") });
        // Each locale entry packs the slot index above bit 16 and the language below it. (1 << 16)
        // | French is 65536 + 14 = 65550, which points at slot 1 for French. The German entry for
        // the same slot must be left alone.
        resources._atlasLocales.AddRange(new[] { (1 << 16) | (int)SystemLanguage.French, (1 << 16) | (int)SystemLanguage.German });
        resources._stringKeys.AddRange(new[] { "k0", "k1" });
        resources._strings.AddRange(new[] { "zero", "one" });
        resources._localizedStrings.AddRange(new[] { "un", "eins" });
        resources._stringLocales.AddRange(new[] { (1 << 16) | (int)SystemLanguage.French, (1 << 16) | (int)SystemLanguage.German });
        // The store key matches the atlas name, which is where the worker loads the atlas's
        // texture from.
        StandIn.Put("a", Texture(4, 4, "a"));

        var worker = PatchWorker.singleton;
        var old = worker.LoadAtlas(1)._textures[0];

        ULocale.currentLanguage = SystemLanguage.French;
        // Switching to French swaps only slot 1 of the worker's atlas and string lists. The old
        // slot-1 atlas is unloaded and its texture destroyed, while PatchResources keeps its own
        // list unchanged.
        worker.ChangeLocale();

        Assert.Same(resources._atlases[0], worker._atlases[0]);
        Assert.Same(french, worker._atlases[1]);
        Assert.Equal(new[] { "zero", "un" }, worker._strings);
        Assert.Equal("un", worker.StringForKey("k1"));
        Assert.Same(atlas, resources._atlases[1]);
        // A destroyed texture compares equal to null through Object's == operator, which is how
        // the test sees the destruction.
        Assert.True(old == null);
        Assert.False(atlas.IsLoaded(0));
    }

    [Fact]
    public void InstantiateFollowsTheFlags()
    {
        var worker = PatchWorker.singleton;

        var plain = worker.InstantiateTexture(2, 2, TextureFlags.None, "plain");
        // Each made object gets its kind's suffix: .png here, and .mat and .mesh below.
        Assert.Equal("plain.png", plain.name);
        Assert.Equal(TextureFormat.ARGB32, plain.format);
        Assert.Equal(TextureWrapMode.Repeat, plain.wrapMode);
        // New pixels in this engine are opaque white, so finding no clear pixel means plain flags
        // leave them untouched.
        Assert.DoesNotContain(PatchFont._clear32, plain.GetPixels32());

        // AlphaOnly picks Alpha8 and ClampMode picks clamped wrapping. ClearPixelsReadable fills
        // the texture with clear pixels and keeps it readable.
        var alpha = worker.InstantiateTexture(2, 2, TextureFlags.AlphaOnly | TextureFlags.ClampMode | TextureFlags.ClearPixelsReadable, "alpha");
        Assert.Equal(TextureFormat.Alpha8, alpha.format);
        Assert.Equal(TextureWrapMode.Clamp, alpha.wrapMode);
        Assert.All(alpha.GetPixels32(), pixel => Assert.Equal(PatchFont._clear32, pixel));

        var cleared = worker.InstantiateTexture(2, 2, TextureFlags.ClearPixels, "cleared");
        // ClearPixels alone leaves the texture unreadable afterwards, so reading it throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => cleared.GetPixels32());

        Assert.Equal("m.mat", worker.InstantiateMaterial(null, "m").name);
        Assert.Equal("m.mesh", worker.InstantiateMesh("m").name);
    }

    [Fact]
    public void LoadAtlasFromResources()
    {
        // Atlas a is dynamic, so at quality 1 it is copied at a reduced size. Atlas b has quality
        // -1 and keeps the loaded texture itself. With French current, b comes from the French
        // folder.
        var resources = Scene(new Atlas("a") { _dynamic = true }, new Atlas("b") { _quality = -1 });
        var source = Texture(8, 4, "a");
        var french = Texture(2, 2, "b.fr");
        StandIn.Put("a", source);
        StandIn.Put("b", Texture(2, 2, "b"));
        StandIn.Put("French/b", french);
        ULocale.currentLanguage = SystemLanguage.French;
        PatchWorker.TextureQuality = 1;

        var worker = PatchWorker.singleton;
        var a = worker.LoadAtlas(0);
        var copy = a._textures[0];

        Assert.Same(copy, worker.LoadAtlas(0)._textures[0]);
        // At TextureQuality 1 the 8 by 4 source shrinks to 4 by 2. That equals its mip level 1,
        // where pixel (x, y) samples source pixel (2x, 2y). The atlas still reports the source's 8
        // by 4 size.
        Assert.Equal(new[] { 4, 2 }, new[] { copy.width, copy.height });
        Assert.Equal(source.GetPixels32(1), copy.GetPixels32());
        Assert.Equal(new[] { 8f, 4f }, new[] { a._widths[0], a._heights[0] });
        Assert.Equal(new Vector2(8, 4), a._size);
        Assert.True(a._destroyables[0]);
        // Once the copy is made, the Resources asset is given back, so the store no longer counts
        // it as loaded.
        Assert.False(StandIn.IsLoaded(source));

        var b = worker.LoadAtlas(1);
        Assert.Same(french, b._textures[0]);
        // The texture is the one Resources handed out, so it isn't marked for destruction.
        Assert.False(b._destroyables[0]);
    }

    [Fact]
    public void LoadAtlasByDownload()
    {
        var copied = new Atlas("a") { _download = true, _dynamic = true };
        var kept = new Atlas("b") { _download = true, _quality = -1 };
        var failed = new Atlas("c") { _download = true };
        var resources = Scene(copied, kept, failed);
        var source = Texture(8, 8, "a");
        var bundled = Texture(8, 8, "b");
        // The downloader is a hook. Here it opens the bundle stored under each URL at once, and a
        // missing URL gets a 404 error.
        StandIn.Put("Patch/Downloads/a.png", new AssetBundle(source));
        StandIn.Put("Patch/Downloads/b.png", new AssetBundle(bundled));
        PatchWorker.AtlasDownloader = url => new WWW(url);

        var worker = PatchWorker.singleton;
        var placeholder = worker.LoadAtlas(0)._textures[0];
        var replaced = worker.LoadAtlas(1)._textures[0];
        var failedPlaceholder = worker.LoadAtlas(2)._textures[0];
        // The font's char atlas shares b's placeholder, so the test can check that the downloaded
        // texture reaches every atlas holding it.
        var font = new PatchFont { _charAtlas = new Atlas("chars") { _textures = new[] { replaced } } };
        worker._fonts.Add(font);
        var log = new StringWriter();
        var error = Console.Error;
        // Console.Error is swapped for a StringWriter to catch the logged download error. The
        // finally block puts it back even if Frame throws.
        Console.SetError(log);

        // Until a frame passes, each download holds a 1-pixel placeholder.
        Assert.Equal(1, placeholder.width);
        // One frame finishes all three downloads, since each WWW is complete as soon as it is
        // made.
        try { StandIn.Frame(); } finally { Console.SetError(error); }

        // The copied atlas keeps its placeholder object, resized and filled in place to 8 by 8 (64
        // pixels), and the downloaded source is destroyed.
        Assert.Same(placeholder, copied._textures[0]);
        Assert.Equal(new[] { 8, 8 }, new[] { placeholder.width, placeholder.height });
        Assert.Equal(8f, copied._widths[0]);
        Assert.Equal(64, copied.GetPixels(0).Length);
        Assert.True(source == null);

        // The kept atlas takes the bundle's texture itself, in the font's atlas too. The old
        // placeholder is destroyed, and the bundled texture isn't marked destroyable.
        Assert.Same(bundled, kept._textures[0]);
        Assert.Same(bundled, font._charAtlas._textures[0]);
        Assert.True(replaced == null);
        Assert.False(kept._destroyables[0]);

        // A failed download only logs its error and leaves the placeholder in place.
        Assert.Contains("PatchWorker.DownloadAtlas,www.error=", log.ToString());
        Assert.Same(failedPlaceholder, failed._textures[0]);
        Assert.Equal(1, failedPlaceholder.width);
    }

    [Fact]
    public void LoadAtlasFromBundle()
    {
        var kept = new Atlas("a") { _download = true, _quality = -1 };
        var copied = new Atlas("b") { _download = true };
        var empty = new Atlas("c") { _download = true };
        Scene(kept, copied, empty);
        var bundled = Texture(4, 4, "a");
        var source = Texture(4, 4, "b");
        var recovered = default(string);
        StandIn.Put("Patch/Downloads/a.png", new AssetBundle(bundled));
        StandIn.Put("Patch/Downloads/b.png", new AssetBundle(source));
        StandIn.Put("Patch/Downloads/c.png", new AssetBundle(new Mesh()));
        // An identity pathfinder makes the worker open each atlas's bundle file straight from the
        // store. The recoverer records the path it is called with.
        PatchWorker.AtlasPathfinder = path => path;
        PatchWorker.AtlasRecoverer = path => recovered = path;

        var worker = PatchWorker.singleton;
        worker.LoadAtlas(0);
        // A new bundle goes under a's path, yet slot 1 still gets the first texture. So the worker
        // reads the bundle it already holds open instead of opening the file again.
        StandIn.Put("Patch/Downloads/a.png", new AssetBundle(Texture(4, 4, "reopened")));
        kept.LoadTexture(1, string.Empty, string.Empty);
        worker.LoadAtlas(1);
        worker.LoadAtlas(2);

        Assert.Equal(new[] { bundled, bundled }, kept._textures);
        // All three bundles stay held until a frame passes.
        Assert.Equal(3, worker._atlasBundles.Count);
        // c's bundle holds a mesh, not a texture, so its slot gets the shared null texture, and
        // the recoverer hasn't run yet.
        Assert.Same(Atlas._nullTexture, empty._textures[0]);
        Assert.Null(recovered);

        // After one frame the bundles are let go. a's texture, used directly, survives; b's source
        // is destroyed while its copy lives on; and c's path goes to the recoverer.
        StandIn.Frame();

        Assert.Empty(worker._atlasBundles);
        Assert.True(bundled != null);
        Assert.True(source == null);
        Assert.True(copied._textures[0] != null);
        Assert.Equal("Patch/Downloads/c.png", recovered);
    }

    [Fact]
    public void AddAtlasMakesOrExtendsAtlases()
    {
        var worker = PatchWorker.singleton;
        var first = Texture(8, 4, "t0");
        var slot = -1;

        // Index 0 is the default atlas, so "cat" lands at 1, with its first texture in slot 0
        // mapped as the full 8 by 4 rectangle. A second texture under the same name goes into slot
        // 1 of the same atlas.
        var index = worker.AddAtlas("cat", first, true, ref slot);
        Assert.Equal(1, index);
        Assert.Equal(0, slot);
        Assert.Equal(new[] { new Rect(0, 0, 8, 4) }, worker._atlases[index]._maps);
        Assert.Equal(index, worker.AddAtlas("cat", Texture(8, 4, "t1"), true, ref slot));
        Assert.Equal(1, slot);

        var sized = new Atlas("sized");
        // Sizes round up to powers of two: 300 passes 256 and becomes 512, and 200 becomes 256.
        // The atlas keeps 300 by 200 as its size, and the texture clamps even with no flags.
        var sizedSlot = worker.AddAtlas(sized, 300, 200, TextureFlags.None);
        var texture = sized._textures[sizedSlot];
        Assert.Equal(new[] { 512, 256 }, new[] { texture.width, texture.height });
        Assert.Equal(TextureWrapMode.Clamp, texture.wrapMode);
        Assert.Equal(new Vector2(300, 200), sized._size);

        StandIn.Put("loaded", Texture(2, 2, "loaded"));
        var loaded = (Texture2D)Resources.Load("loaded");
        var gapped = new Atlas("gapped");
        // Adding at slot 2 fills slots 0 and 1 with the shared null texture.
        worker.AddAtlas(gapped, 2, loaded);
        Assert.Equal(new[] { Atlas._nullTexture, Atlas._nullTexture, loaded }, gapped._textures);
        // Removing the atlas gives the Resources texture back without destroying it, and leaves
        // the shared null texture alive.
        worker.RemoveAtlas(gapped);
        Assert.False(StandIn.IsLoaded(loaded));
        Assert.True(loaded != null && Atlas._nullTexture != null);
    }

    [Fact]
    public void AllocAndInsertTextureUseTheSlots()
    {
        var worker = PatchWorker.singleton;
        // Slot 0 holds a 4 by 4 texture, and slots 1 and 2 hold 8 by 8 ones. Freeing 0 and 1
        // leaves slot 2 in use.
        var atlas = new Atlas("slots", Texture(4, 4, "s0"), false);
        atlas.AllocTexture(Texture(8, 8, "s1"), false, 8, 8);
        var existing = Texture(8, 8, "s2");
        atlas.AllocTexture(existing, false, 8, 8);
        atlas.FreeTexture(0);
        atlas.FreeTexture(1);

        // Allocation goes in this order. A texture already in a slot gets that slot (2); otherwise
        // a free slot of the same size (1, 8 by 8); otherwise any free slot (0); otherwise a new
        // slot at the end (3).
        Assert.Equal(2, atlas.AllocTexture(existing, false, 8, 8));
        Assert.Equal(1, atlas.AllocTexture(Texture(8, 8, "same size"), false, 8, 8));
        Assert.Equal(0, atlas.AllocTexture(Texture(16, 16, "any free"), false, 16, 16));
        Assert.Equal(3, atlas.AllocTexture(Texture(16, 16, "grown"), true, 16, 16));

        var inserted = Texture(2, 2, "inserted");
        // Inserting at 1 moves slots 1 to 3 up by one, so the slots hold textures 16, 2, 8, 8 and
        // 16 wide. The test expects 5, the slot count after the insert.
        Assert.Equal(5, atlas.InsertTexture(1, inserted, true, 2, 2));
        Assert.Same(inserted, atlas._textures[1]);
        Assert.Same(existing, atlas._textures[3]);
        Assert.Equal(new[] { false, true, false, false, true }, atlas._destroyables);
        Assert.Equal(new[] { 16f, 2f, 8f, 8f, 16f }, atlas._widths);
    }

    [Fact]
    public void RemoveAtlasDestroysMadeAndUnloadsLoadedTextures()
    {
        var worker = PatchWorker.singleton;
        StandIn.Put("loaded", Texture(2, 2, "loaded"));
        var loaded = (Texture2D)Resources.Load("loaded");
        var made = Texture(2, 2, "made");
        var slot = 0;
        // The Resources texture goes in as not destroyable and the made one as destroyable, in
        // slots 0 and 1 of atlas 1.
        var index = worker.AddAtlas("one", loaded, false, ref slot);
        worker.AddAtlas("one", made, true, ref slot);

        // Removing one slot destroys its destroyable texture and refills the slot with the null
        // texture; the other slot stays as it was.
        worker.RemoveAtlas(index, 1);
        Assert.True(made == null);
        Assert.True(StandIn.IsLoaded(loaded));
        Assert.Same(Atlas._nullTexture, worker._atlases[index]._textures[1]);

        // Removing by atlas unloads the Resources texture without destroying it. The atlas stays
        // in the list, as the indices of two and three show.
        worker.RemoveAtlas(worker._atlases[index]);
        Assert.True(loaded != null);
        Assert.False(StandIn.IsLoaded(loaded));
        Assert.True(Atlas._nullTexture != null);

        worker.AddAtlas("two", Texture(2, 2, "two"), true, ref slot);
        worker.AddAtlas("three", Texture(2, 2, "three"), true, ref slot);
        var three = worker._atlases[3];
        // Removing by index takes the atlas out of the list, so later atlases move down: three
        // goes from index 3 to 2.
        worker.RemoveAtlas(index);
        Assert.Same(three, worker._atlases[2]);
        Assert.Equal(-1, worker.FindAtlas("one"));

        var twoTexture = worker._atlases[1]._textures[0];
        // Removing by name destroys the atlas's made texture and drops the atlas from the list.
        worker.RemoveAtlas("two");
        Assert.True(twoTexture == null);
        Assert.Equal(new[] { PatchWorker.DefaultName, "three" }, worker._atlases.ConvertAll(a => a._name));
    }

    [Fact]
    public void LockedPixelsReachTheTextureOnUnlock()
    {
        var worker = PatchWorker.singleton;
        var texture = Texture(2, 2, "pixels");
        var slot = 0;
        var atlas = worker._atlases[worker.AddAtlas("pixels", texture, true, ref slot)];

        // LockPixels gives a native buffer of the slot's pixels, whose byte 0 is pixel 0's red.
        // The texture only sees the write after UnlockPixels.
        Marshal.WriteByte(atlas.LockPixels(0), 0, 200);
        Assert.Equal(0, texture.GetPixels32()[0].r);
        atlas.UnlockPixels(0, false);
        Assert.Equal(200, texture.GetPixels32()[0].r);

        Marshal.WriteByte(atlas.LockPixels(0), 0, 9);
        // FreePixels drops the buffer without writing it back, so a new lock reads 200 again, not
        // 9. The last FreePixels lets go of that lock's buffer.
        atlas.FreePixels(0);
        Assert.Equal(200, Marshal.ReadByte(atlas.LockPixels(0), 0));
        atlas.FreePixels(0);
    }

    [Fact]
    public void FontsLoadThemselvesOrTheirMaster()
    {
        var resources = Scene();
        // The slave matches the master on face, bold and outline (not bold, outline 0), while the
        // orphan's Serif face matches no master.
        var master = new PatchFont { _faceName = "Sans", _height = 10 };
        var slave = new PatchFont { _faceName = "Sans", _height = 20, _family = PatchFont.Family.Slave };
        var orphan = new PatchFont { _faceName = "Serif", _height = 20, _family = PatchFont.Family.Slave };
        resources._fonts.AddRange(new[] { master, slave, orphan });

        var worker = PatchWorker.singleton;

        // Loading the slave loads its master instead: the master takes id 0 and the slave keeps
        // -1. The master's glyph side is 10 × 1 × 16 = 160, which AddAtlas rounds up to 256.
        Assert.Same(slave, worker.LoadFont(1));
        Assert.Same(master, slave._master);
        Assert.Equal(-1, slave._id);
        Assert.Equal(0, master._id);
        var chars = master._charAtlas._textures[0];
        Assert.Equal(new[] { 256, 256 }, new[] { chars.width, chars.height });
        Assert.Equal(TextureFormat.Alpha8, chars.format);
        // Loading an id that is already loaded returns early, so the glyph texture stays the same
        // object.
        worker.LoadFont(0);
        Assert.Same(chars, master._charAtlas._textures[0]);

        // With no master found, the orphan loads itself under its own index.
        worker.LoadFont(2);
        Assert.Equal(2, orphan._id);
        Assert.Null(orphan._master);

        // The 20-high, not bold Sans font is found at index 1, and asking for a bold one finds
        // none.
        Assert.Equal(1, worker.FindFont(20, 0, false, "Sans"));
        Assert.Equal(-1, worker.FindFont(20, 0, true, "Sans"));
    }
}
