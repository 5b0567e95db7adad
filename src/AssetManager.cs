/*
 * Static entry point for every asset lookup, holding two shared states: a registry of loaded
 * bundles and the getter chosen by Load. BundleAsset.Load feeds the registry through
 * AddBundleAsset, indexing each bundle by its unique name and by its type, the text before the
 * first dash. The bundle getter then finds the bundle holding an asset through the type lookups.
 * Prefab, audio and texture helpers build paths below resource folders in resource mode, and
 * reduce a path to a bare asset name in bundle mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AssetManager
{
    /// <summary>
    /// Keyed by bundle name, with exactly one bundle per name.
    /// </summary>
    static Dictionary<string, BundleAsset> bundleNames = new Dictionary<string, BundleAsset>();
    static Dictionary<string, List<BundleAsset>> bundleTypes = new Dictionary<string, List<BundleAsset>>();

    public static void AddBundleAsset(BundleAsset asset)
    {
        // Dictionary.Add throws ArgumentException on a repeated name, and because it runs first,
        // the type index is left unchanged in that case.
        bundleNames.Add(asset.name, asset);

        if (!bundleTypes.ContainsKey(asset.type))
        {
            bundleTypes.Add(asset.type, new List<BundleAsset>());
        }

        // Each type list keeps bundles in registration order.
        bundleTypes[asset.type].Add(asset);
    }

    public static BundleAsset GetBundleAsset(string name)
    {
        if (bundleNames.ContainsKey(name) == false)
        {
            return null;
        }
        return bundleNames[name];
    }

    public static BundleAsset[] GetBundleAssets()
    {
        return bundleNames.Values.ToArray();
    }

    public static BundleAsset[] GetBundleAssets(string type)
    {
        if (bundleTypes.ContainsKey(type) == false)
        {
            // An unknown type yields an empty array rather than null, so the bundle-type helpers
            // below can enumerate it directly.
            return new BundleAsset[] { };
        }
        return bundleTypes[type].ToArray();
    }

    public static AssetBundle GetBundle(string name)
    {
        var asset = GetBundleAsset(name);

        if (asset != null)
        {
            return asset.content;
        }
        return null;
    }

    public static AssetBundle[] GetBundles()
    {
        return bundleNames.Values.Select(asset => asset.content).ToArray();
    }

    public static AssetBundle[] GetBundles(string type)
    {
        return GetBundleAssets(type).Select(asset => asset.content).ToArray();
    }

    public static AssetBundle GetGameBundle(string path)
    {
        // SingleOrDefault returns null when no game bundle contains the path, and throws
        // InvalidOperationException when two or more do.
        return GetGameBundles().SingleOrDefault(b => b.Contains(path));
    }

    /// <summary>
    /// Here bundle is a type name as used by GetBundles(type), for example "game", not a bundle
    /// name.
    /// </summary>
    public static AssetBundle GetBundle(string bundle, string path)
    {
        return GetBundles(bundle).SingleOrDefault(b => b.Contains(path));
    }

    public static AssetBundle GetModelBundle(string path)
    {
        return GetModelBundles().SingleOrDefault(b => b.Contains(path));
    }

    public static AssetBundle[] GetGameBundles()
    {
        return GetBundles("game");
    }

    public static AssetBundle[] GetLuaBundles()
    {
        return GetBundles("lua");
    }

    public static AssetBundle[] GetModelBundles()
    {
        return GetBundles("model");
    }

    public static byte[] GetLua(string path)
    {
        return getter.GetLua(path);
    }

    /// <summary>
    /// The path is passed by reference to fit a loader callback signature, but it is never
    /// reassigned.
    /// </summary>
    public static byte[] LuaLoader(ref string path)
    {
        return GetLua(path);  
    }

    public static UnityEngine.Object GetObject(string name, Type type = null)
    {
        return getter.GetObject(name, type);
    }

    public static GameObject GetPrefab(string name)
    {
        return getter.GetPrefab(name);
    }

    public static void GetPrefab(string bundleName, string name, Action<GameObject> callBack)
    {
        getter.GetPrefab(bundleName, name, callBack);
    }

    public static GameObject GetConfirm(string name)
    {
        // For example, GetConfirm("Exit") requests "Prefab/Confirm/ExitConfirm". The panel, scene
        // and effect helpers below follow the same folder-plus-suffix pattern.
        return GetPrefab("Prefab/Confirm/" + name + "Confirm");
    }

    public static GameObject GetPanel(string name)
    {
        return GetPrefab("Prefab/Panel/" + name + "Panel");
    }

    public static GameObject GetPanel3D(string name)
    {
        return GetPrefab("Prefab/Panel3D/" + name + "Panel3D");
    }

    public static GameObject GetScene(string name)
    {
        return GetPrefab("Prefab/Scene/" + name + "Scene");
    }

    public static GameObject GetEffect(string name)
    {
        return GetPrefab("Prefab/Effects/" + name + "Effect");
    }
    public static GameObject GetModel(string name)
    {
        return GetPrefab("Model/" + name);
    }

    public static AudioClip GetAudio(string name)
    {
        // In resource mode, "click_audio" becomes "Audio/click_audio.mp3". In bundle mode the name
        // is reduced to its last path segment without extension, because bundle getters look
        // assets up by bare name.
        if (bundled == false)
        {
            name = "Audio/" + name + ".mp3";
        }
        else
        {
            name = GetAssetBundleName(name);
        }

        return GetObject(name, typeof(AudioClip)) as AudioClip;
    }

    public static Sprite GetSprite(string path)
    {
        if (bundled == false)
        {
            path = "Texture/" + path + ".png";
        }
        else
        {
            path = GetAssetBundleName(path);
        }

        // The texture is cast with as, so a non-texture object gives null. The sprite covers the
        // whole texture, with its pivot at the centre and 100 pixels per unit.
        var texture = GetObject(path, typeof(Texture2D)) as Texture2D;
        var rect = new Rect(0, 0, texture.width, texture.height);
        var point = new UnityEngine.Vector2(0.5f, 0.5f);
        return Sprite.Create(texture, rect, point, 100.0f);
    }

    public static Texture2D GetTexture2D(string path)
    {
        if (bundled == false)
        {
            path = "Texture/" + path + ".png";
        }
        else
        {
            path = GetAssetBundleName(path);
        }

        var texture = GetObject(path, typeof(Texture2D)) as Texture2D;
        return texture;
    }

    /// <summary>
    /// Stays null until Load runs, so every getter-based method above throws NullReferenceException
    /// if called before Load.
    /// </summary>
    static AssetGetter getter = null;

    static bool bundled = false;

    public static void Load(bool bundled)
    {
        // The bundled flag is set before the getter loads, so the path helpers and the getter
        // always agree on the mode.
        AssetManager.bundled = bundled;
        AssetManager.getter = AssetGetter.Create(bundled);
        // In bundle mode this reads Lua from bundles already registered, so bundles must be added
        // before Load(true) for their scripts to be found.
        AssetManager.getter.Load();
    }

    /// <summary>
    /// For example, "Texture/ui/icon.png" gives "icon", and ".png" gives an empty string. Only the
    /// last dot is cut, so "a/b.c.d" gives "b.c".
    /// </summary>
    static string GetAssetBundleName(string assetPath)
    {
        var words = assetPath.Split('/');

        if (words.Length > 0)
        {
            var lastDotIndex = words[words.Length - 1].LastIndexOf('.');
            if (lastDotIndex >= 0)
            {
                words[words.Length - 1] = words[words.Length - 1].Substring(0, lastDotIndex);
            }

            return words[words.Length - 1];
        }

        return string.Empty;
    }
}
