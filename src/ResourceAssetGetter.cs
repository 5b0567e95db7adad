using System;
using UnityEngine;

public class ResourceAssetGetter : AssetGetter
{
    /// <summary>
    /// Prefix of the built-in resource folder for this getter.
    /// </summary>
    public string DefaultAssetPrefix { get { return "Assets/BundleResources/"; } }

    /// <summary>
    /// All lookups here yield null or nothing, so built-in mode returns no assets; GetSprite then
    /// throws on the null texture.
    /// </summary>
    public override byte[] GetLua(string path)
    {
        return null;
    }

    public override GameObject GetPrefab(string name)
    {
        return null;
    }

    public override void GetPrefab(string bundleName, string name, Action<GameObject> callBack)
    {
        
    }

    public override UnityEngine.Object GetObject(string path, Type type)
    {
        return null;
    }
}
