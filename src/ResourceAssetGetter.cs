using System;
using UnityEngine;

public class ResourceAssetGetter : AssetGetter
{
    /// <summary>
    /// Prefix of the built-in resource folder for this getter.
    /// </summary>
    public string DefaultAssetPrefix { get { return "Assets/BundleResources/"; } }

    /// <summary>
    /// In the editor every lookup loads from below DefaultAssetPrefix: prefabs by name with
    /// ".prefab", other objects by the path given with its extension, and Lua text assets from the
    /// Lua folder as name + ".lua.txt". Outside the editor nothing is found.
    /// </summary>
    public override byte[] GetLua(string path)
    {
#if UNITY_EDITOR
        var asset = UnityEditor.AssetDatabase.LoadAssetAtPath<TextAsset>(DefaultAssetPrefix + "Lua/" + path + ".lua.txt");
        return asset == null ? null : asset.bytes;
#else
        return null;
#endif
    }

    public override GameObject GetPrefab(string name)
    {
#if UNITY_EDITOR
        return UnityEditor.AssetDatabase.LoadAssetAtPath<GameObject>(DefaultAssetPrefix + name + ".prefab");
#else
        return null;
#endif
    }

    public override void GetPrefab(string bundleName, string name, Action<GameObject> callBack)
    {
#if UNITY_EDITOR
        callBack(GetPrefab(name));
#endif
    }

    public override UnityEngine.Object GetObject(string path, Type type)
    {
#if UNITY_EDITOR
        return UnityEditor.AssetDatabase.LoadAssetAtPath(DefaultAssetPrefix + path, type);
#else
        return null;
#endif
    }
}
