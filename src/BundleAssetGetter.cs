/*
 * Serves assets from loaded asset bundles. Load copies the text of every Lua bundle into an
 * in-memory map, and later GetLua calls read only from that map. Synchronous prefab and object
 * lookups search the bundles already registered with AssetManager. The callback form of GetPrefab
 * can instead load a missing bundle from a local file through a coroutine. It hosts that coroutine
 * on a Panel3DManager found in the scene. While the load runs it queues requests per bundle name,
 * then answers every queued request once the bundle is registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DG.Tweening;
using DG;
using System.Xml.Serialization;
using UnityEngine;
using BrateTra;

public class BundleAssetGetter : AssetGetter
{
    Dictionary<string, byte[]> luas = new Dictionary<string, byte[]>();
    Dictionary<string, List<LoadCallBackParams>> loadCallBack = new Dictionary<string, List<LoadCallBackParams>>();
    Panel3DManager panel3DManager = null;

    LoadCallBackParams loadCallBackParams = new LoadCallBackParams();

    public override byte[] GetLua(string path)
    {
        // For example, "ui/main" becomes "ui_main.lua", which matches a TextAsset stored from a
        // file named "ui_main.lua.txt", because Unity drops only the last extension.
        var file = path.Replace("/", "_") + ".lua";
        if (luas.ContainsKey(file) == false)
        {
            return null;
        }
        return luas[file];
    }

    public override GameObject GetPrefab(string name)
    {
        // Only the file name is used. Game bundles are searched before model bundles.
        name = Path.GetFileName(name);
        var bundle = AssetManager.GetGameBundle(name);

        if (bundle == null)
        {
            bundle = AssetManager.GetModelBundle(name);
        }

        return bundle.LoadAsset(name) as GameObject;
    }

    public override void GetPrefab(string bundleName, string name, Action<GameObject> callBack)
    {
        name = Path.GetFileName(name);
        var bundle = AssetManager.GetBundle(bundleName, name);

        if (bundle == null)
        {
            loadCallBackParams.callback = callBack;
            loadCallBackParams.name = name;

            // A load for this bundle is already running, so the request only joins the queue, and
            // the running coroutine will answer it.
            if (loadCallBack.ContainsKey(bundleName))
            {
                loadCallBack[bundleName].Add(loadCallBackParams);
                return;
            }
            else
            {
                loadCallBack[bundleName] = new List<LoadCallBackParams>();
                loadCallBack[bundleName].Add(loadCallBackParams);                
            }

            if (panel3DManager == null)
            {
                // Coroutines need a MonoBehaviour host. It is found once by scene object name and
                // then reused.
                panel3DManager = GameObject.Find("Panel3dLayer").GetComponent<Panel3DManager>();
              
            }
            panel3DManager.StartCoroutine(LoadLocalStreaming(bundleName, callBack));
            return;
        }

        // The bundle is already registered, so the callback runs synchronously.
        if (callBack != null)
        {
             callBack(bundle.LoadAsset<GameObject>(name));
        }
    }

    public override UnityEngine.Object GetObject(string name, Type type = null)
    {
        name = Path.GetFileName(name);
        var bundle = AssetManager.GetGameBundle(name);

        return bundle.LoadAsset(name);
    }

    public override void Load()
    {
        LoadLua();
    }

    void LoadLua()
    {
        foreach (var bundle in AssetManager.GetLuaBundles())
        {
            LoadLua(bundle);
        }
    }

    void LoadLua(AssetBundle bundle)
    {
        foreach (var asset in bundle.LoadAllAssets<TextAsset>())
        {
            // Dictionary.Add throws if two Lua bundles hold assets with the same name.
            luas.Add(asset.name, Encoding.Default.GetBytes(asset.text));
        }
    }

    IEnumerator LoadLocalStreaming(string bundleName, Action<GameObject> callBack)
    {
        var path = AssetBundleUtilities.GetAssetPath(bundleName + ".unity3d");
        if (string.IsNullOrEmpty(path) == false)
        {
            AssetBundle.GetAllLoadedAssetBundles();
            var loader = AssetBundle.LoadFromFileAsync(path);

            // Polls once per frame until the asynchronous load completes.
            while (loader.isDone == false)
            {
                yield return null;
            }

            // The name has no dash, so the bundle's type equals bundleName, which is what
            // AssetManager.GetBundle(bundleName, name) looks up. A bundle that is not found is not
            // registered, and the queued requests get null.
            if (loader.assetBundle != null)
            {
                BundleAsset.Load(bundleName, "1.0.0", loader.assetBundle);
            }

            // This answers every request queued for the bundle, including the one that started the
            // load.
            foreach (LoadCallBackParams temp_loadCallBack in loadCallBack[bundleName])
            {
                // Each lookup is repeated per request, because requests can name different assets
                // in the same bundle.
                var bundle = AssetManager.GetBundle(bundleName,temp_loadCallBack.name);

                if (temp_loadCallBack.callback != null)
                {
                    temp_loadCallBack.callback(bundle == null ? null : bundle.LoadAsset<GameObject>(temp_loadCallBack.name));
                }
            }
        }
        // When the path is empty the first caller gets null.
        else if (callBack!=null)
        {
            callBack(null);
        }
        // A later request for a bundle that was not found starts a new load.
        loadCallBack.Remove(bundleName);
    }
}
