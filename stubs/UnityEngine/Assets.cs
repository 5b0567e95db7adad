// Stand-in for Unity's assets: textures, sprites, audio clips, text assets, materials, meshes, asset
// bundles (a bundle file here is a text file of asset paths, one a line), JsonUtility, and the editor's
// AssetDatabase and PrefabUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] data) { this.data = data; }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; mainTexture = source.mainTexture; color = source.color; shader = source.shader; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            triangles = new int[0];
        }

        internal override Object CloneAsset() => new Mesh { name = name, vertices = (Vector3[])vertices.Clone(), uv = (Vector2[])uv.Clone(), triangles = (int[])triangles.Clone() };
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly uint u0, u1, u2, u3;
        public Hash128(uint u0, uint u1, uint u2, uint u3) { this.u0 = u0; this.u1 = u1; this.u2 = u2; this.u3 = u3; }
        public bool Equals(Hash128 other) => u0 == other.u0 && u1 == other.u1 && u2 == other.u2 && u3 == other.u3;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(u0, u1, u2, u3);
        public override string ToString() => $"{u0:x8}{u1:x8}{u2:x8}{u3:x8}";
    }

    /// <summary>The download cache of bundles; nothing in this stand-in downloads bundles into it.</summary>
    public static class Caching
    {
        internal static readonly HashSet<(string, Hash128)> cached = new HashSet<(string, Hash128)>();
        public static bool IsVersionCached(string url, Hash128 hash) => cached.Contains((url, hash));
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int doneFrame;
        public bool isDone => Scene.frame >= doneFrame;
        /// <summary>
        /// Progress here is only 0 or 1, and it turns to 1 once the request's done frame is
        /// reached. Unity's request reports the load's progress in between.
        /// </summary>
        public float progress => isDone ? 1 : 0;
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        readonly AssetBundle bundle;
        internal AssetBundleCreateRequest(AssetBundle bundle) { this.bundle = bundle; doneFrame = Scene.frame + 1; }
        /// <summary>
        /// Reading this before isDone gives null in this stub. In Unity, reading it early makes the
        /// load finish at once and returns the bundle.
        /// </summary>
        public AssetBundle assetBundle => isDone ? bundle : null;
    }

    public sealed class AssetBundleManifest : Object { }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly string path;
        readonly List<Object> assets;

        AssetBundle(string path, List<Object> assets) { this.path = path; this.assets = assets; name = Path.GetFileName(path); }

        /// <summary>Reads the bundle file (asset paths, one a line); a missing file gives no bundle.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(LoadFromFile(path));
        }

        public static AssetBundle LoadFromFile(string path)
        {
            var full = Path.GetFullPath(path);
            if (!File.Exists(full))
            {
                Debug.LogError($"Unable to open archive file: {path}");
                return null;
            }
            if (loaded.Any(b => b.path == full))
            {
                Debug.LogError($"The AssetBundle '{path}' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var assets = File.ReadAllLines(full).Select(l => l.Trim()).Where(l => l.Length > 0)
                .Select(l => AssetStore.Load(l, null)).Where(a => a != null).ToList();
            var bundle = new AssetBundle(full, assets);
            loaded.Add(bundle);
            return bundle;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.ToArray();

        internal static void UnloadAll() => loaded.Clear();

        Object Find(string assetName, Type type) =>
            assets.FirstOrDefault(a => (string.Equals(a.name, Path.GetFileNameWithoutExtension(assetName), StringComparison.OrdinalIgnoreCase)
                || string.Equals(a.name, assetName, StringComparison.OrdinalIgnoreCase)) && (type == null || type.IsInstanceOfType(a)));

        public bool Contains(string assetName) => Find(assetName, null) != null;
        public Object LoadAsset(string assetName) => Find(assetName, null);
        public Object LoadAsset(string assetName, Type type) => Find(assetName, type);
        public T LoadAsset<T>(string assetName) where T : Object => Find(assetName, typeof(T)) as T;
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
    }

    /// <summary>Saved prefabs and files loaded as assets, by path below the project root.</summary>
    static class AssetStore
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static string Key(string path) => path.Replace('\\', '/');

        internal static void Clear()
        {
            assets.Clear();
            AssetBundle.UnloadAll();
        }

        internal static void Save(string path, Object asset) => assets[Key(path)] = asset;

        internal static Object Load(string path, Type type)
        {
            if (!assets.TryGetValue(Key(path), out var asset))
            {
                asset = LoadFile(path);
                if (asset == null) return null;
                assets[Key(path)] = asset;
            }
            if (type == null || type.IsInstanceOfType(asset)) return asset;
            if (type == typeof(Component) || type.IsSubclassOf(typeof(Component))) return (asset as GameObject)?.GetComponent(type);
            return null;
        }

        static Object LoadFile(string path)
        {
            if (!File.Exists(path)) return null;
            var name = Path.GetFileNameWithoutExtension(path);
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                    var (w, h) = ImageSize(File.ReadAllBytes(path));
                    return new Texture2D(w, h) { name = name };
                case ".mp3":
                case ".wav":
                case ".ogg":
                    return new AudioClip { name = name };
                case ".txt":
                case ".bytes":
                case ".json":
                    return new TextAsset(File.ReadAllBytes(path)) { name = name };
                case ".mat":
                    return new Material((Shader)null) { name = name };
                // Any other extension gives null here, while Unity's AssetDatabase loads every
                // asset type it has imported.
                default:
                    return null;
            }
        }

        /// <summary>Width and height from a PNG header or a JPEG start-of-frame marker.</summary>
        static (int, int) ImageSize(byte[] d)
        {
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P')
                return ((d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19], (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23]);
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xC3) return ((d[i + 7] << 8) | d[i + 8], (d[i + 5] << 8) | d[i + 6]);
                i += 2 + ((d[i + 2] << 8) | d[i + 3]);
            }
            throw new InvalidDataException("not a PNG or JPEG image");
        }
    }

    /// <summary>Unity's JsonUtility over System.Text.Json: public fields only, as Unity does.</summary>
    public static class JsonUtility
    {
        static JsonSerializerOptions Options(bool pretty) => new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = pretty,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Kind != JsonTypeInfoKind.Object) return;
                        for (int i = info.Properties.Count - 1; i >= 0; i--)
                        {
                            // Only public fields survive here, so private fields marked
                            // SerializeField are dropped, unlike Unity's JsonUtility, which
                            // serializes them.
                            if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
                        }
                    }
                }
            }
        };

        public static string ToJson(object obj, bool prettyPrint = false) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<T>(json, Options(false));
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}

namespace UnityEditor
{
    using UnityEngine;

    public static class AssetDatabase
    {
        /// <summary>A saved prefab, else the file at that path below the project root.</summary>
        public static Object LoadAssetAtPath(string assetPath, Type type) => AssetStore.Load(assetPath, type);
        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => AssetStore.Load(assetPath, typeof(T)) as T;
    }

    public static class PrefabUtility
    {
        /// <summary>Saves a copy of the hierarchy as a prefab asset, which never runs lifecycle methods.</summary>
        public static GameObject SaveAsPrefabAsset(GameObject instanceRoot, string assetPath)
        {
            var map = new Dictionary<Object, Object>();
            var asset = Cloner.CloneHierarchy(instanceRoot, map);
            asset.name = System.IO.Path.GetFileNameWithoutExtension(assetPath);
            foreach (var g in Scene.Walk(asset)) g.isAsset = true;
            // The prefab is kept only in memory under its path in this stub, while Unity writes a
            // prefab file to disk at assetPath.
            AssetStore.Save(assetPath, asset);
            return asset;
        }
    }
}
