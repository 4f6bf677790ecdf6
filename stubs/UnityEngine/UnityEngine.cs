// A plain stand-in for the Unity engine (the 4.x API that the project calls), not Unity itself.
// It holds only the members that the project's code, the example and the tests call. No engine
// imports assets here: an in-memory asset store, filled by the host through StandIn.Put, serves
// Resources, AssetBundle.CreateFromFile and WWW. No engine loop runs either: the host advances
// coroutines one frame at a time through StandIn.Frame. There is no network and no file access.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Not Unity's: the host's side of the stand-in (the scene, the asset store, the frames).
    /// </summary>
    public static class StandIn
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly Dictionary<string, Object> store = new Dictionary<string, Object>();
        internal static readonly HashSet<Object> loaded = new HashSet<Object>();
        internal static readonly HashSet<AssetBundle> open = new HashSet<AssetBundle>();
        internal static List<IEnumerator> routines = new List<IEnumerator>();

        /// <summary>
        /// Puts an asset into the store under a Resources path, a bundle's file path or a URL. A
        /// GameObject put there is a prefab, so it leaves the scene.
        /// </summary>
        public static void Put(string path, Object asset)
        {
            store[path] = asset;
            scene.Remove(asset as GameObject);
        }

        /// <summary>
        /// Advances one frame: each running coroutine goes on to its next yield.
        /// </summary>
        public static void Frame()
        {
            var running = routines;

            routines = new List<IEnumerator>();
            foreach (var routine in running)
            {
                if (routine.MoveNext()) routines.Add(routine);
            }
        }

        /// <summary>
        /// True while an asset that Resources.Load gave out has not been unloaded.
        /// </summary>
        public static bool IsLoaded(Object asset)
        {
            return loaded.Contains(asset);
        }

        /// <summary>
        /// Empties the scene, the store and the coroutines, and forgets the screen and the camera.
        /// </summary>
        public static void Reset()
        {
            scene.Clear();
            store.Clear();
            loaded.Clear();
            open.Clear();
            routines.Clear();
            Screen.dpi = 0;
            Screen.height = 0;
            Camera.main = null;
        }
    }

    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            obj.destroyed = true;
            StandIn.scene.Remove(obj as GameObject);
            StandIn.loaded.Remove(obj);
        }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b) || (ReferenceEquals(a, null) || a.destroyed) && (ReferenceEquals(b, null) || b.destroyed);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine to its first yield now, and each later step one frame later.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) StandIn.routines.Add(routine);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            StandIn.scene.Add(this);
        }

        public static GameObject Find(string name)
        {
            return StandIn.scene.Find(o => o.name == name);
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in _components)
            {
                if (component is T) return (T)component;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };

            _components.Add(component);
            return component;
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB32 = 5,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Texture2D : Object
    {
        private Color32[] _pixels;
        private bool _readable = true;

        public int width { get; private set; }
        public int height { get; private set; }
        public TextureFormat format { get; private set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            Resize(width, height, format, mipmap);
        }

        /// <summary>
        /// The pixels of a mip level: each side is halved per level, never under 1, and each pixel
        /// is sampled from level 0.
        /// </summary>
        public Color32[] GetPixels32(int miplevel)
        {
            RequireReadable();

            var w = Math.Max(width >> miplevel, 1);
            var h = Math.Max(height >> miplevel, 1);
            var pixels = new Color32[w * h];

            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                    pixels[y * w + x] = _pixels[Math.Min(y << miplevel, height - 1) * width + Math.Min(x << miplevel, width - 1)];
            }
            return pixels;
        }

        private void RequireReadable()
        {
            if (!_readable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
        }

        public Color32[] GetPixels32()
        {
            return GetPixels32(0);
        }

        public void SetPixels32(Color32[] colors)
        {
            RequireReadable();
            if (colors.Length != _pixels.Length) throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");

            colors.CopyTo(_pixels, 0);
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) _readable = false;
        }

        /// <summary>
        /// Gives the texture a new size and format; its new pixels are opaque white.
        /// </summary>
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            _pixels = new Color32[width * height];
            for (var i = 0; i < _pixels.Length; i++) _pixels[i] = new Color32(255, 255, 255, 255);
            return true;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public static Vector2 zero
        {
            get { return new Vector2(0, 0); }
        }

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public void Set(float x, float y)
        {
            this = new Vector2(x, y);
        }

        public static bool operator ==(Vector2 a, Vector2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2 a, Vector2 b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Vector2 && this == (Vector2)other;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode() << 2;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public void Set(float x, float y, float width, float height)
        {
            this = new Rect(x, y, width, height);
        }
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
        }
    }

    public class Mesh : Object
    {
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;

            if (!StandIn.store.TryGetValue(path, out asset) || !systemTypeInstance.IsInstanceOfType(asset)) return null;

            StandIn.loaded.Add(asset);
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            StandIn.loaded.Remove(assetToUnload);
        }
    }

    public class AssetBundle : Object
    {
        /// <summary>
        /// Not Unity's: makes a bundle for the host to put into the store.
        /// </summary>
        public AssetBundle(Object mainAsset)
        {
            this.mainAsset = mainAsset;
        }

        public Object mainAsset { get; private set; }

        public static AssetBundle CreateFromFile(string path)
        {
            Object asset;
            var bundle = StandIn.store.TryGetValue(path, out asset) ? asset as AssetBundle : null;

            // As in the engine, a bundle that is still loaded can't be loaded again until it is
            // unloaded.
            return bundle != null && StandIn.open.Add(bundle) ? bundle : null;
        }

        /// <summary>
        /// With true, the objects loaded from the bundle are destroyed as well.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            StandIn.open.Remove(this);
            if (unloadAllLoadedObjects && mainAsset != null) DestroyImmediate(mainAsset, true);
        }
    }

    /// <summary>
    /// A download, complete as soon as it is made: the bundle stored under the URL, or an error.
    /// </summary>
    public sealed class WWW : IDisposable
    {
        public WWW(string url)
        {
            assetBundle = AssetBundle.CreateFromFile(url);
            if (assetBundle == null) error = "404 Not Found: " + url;
        }

        public string error { get; private set; }

        public AssetBundle assetBundle { get; private set; }

        public void Dispose()
        {
        }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Mathf
    {
        public static int NextPowerOfTwo(int value)
        {
            var power = 1;

            while (power < value) power <<= 1;
            return power;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }
    }

    /// <summary>
    /// The screen's values are the host's to set.
    /// </summary>
    public static class Screen
    {
        public static float dpi { get; set; }
        public static int height { get; set; }
    }

    public class Camera : Component
    {
        public float orthographicSize;

        /// <summary>
        /// Null until the host sets a camera.
        /// </summary>
        public static Camera main { get; set; }
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Japanese = 22,
        Korean = 23,
        Spanish = 34,
        Unknown = 42,
    }

    public static class Application
    {
        /// <summary>
        /// The language of the process's UI culture, or Unknown.
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage language;

                return Enum.TryParse(CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out language) ? language : SystemLanguage.Unknown;
            }
        }
    }
}
