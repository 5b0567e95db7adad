/*
 * Resolves assets either from the editor resource folder or from loaded asset bundles. Create
 * returns the resource getter when bundle is false and the bundle getter otherwise. Each lookup
 * here returns null or does nothing, and GetModel forwards to GetPrefab, so a subclass that
 * overrides GetPrefab also serves models.
 */
using System;
using UnityEngine;

public class AssetGetter
{
    public static AssetGetter Create(bool bundle)
    {
        if (!bundle)
        {
            return new ResourceAssetGetter();
        }
        return new BundleAssetGetter();
    }

    public virtual byte[] GetLua(string path)
    {
        return null;
    }
    public virtual GameObject GetModel(string path)
    {
        return GetPrefab(path);
    }
    public virtual GameObject GetPrefab(string path)
    {
        return null;
    }
    public virtual void GetPrefab(string bundleName, string name, Action<GameObject> callBack)
    {
        
    }
    public virtual UnityEngine.Object GetObject(string path, Type type = null)
    {
       return null;
    }

    public virtual void Load()
    {

    }

}
