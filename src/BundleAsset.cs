/*
 * Describes one asset bundle by URL and version, and registers it with AssetManager once its
 * content is loaded. The name is the URL's file name and the type is the name up to the first
 * dash, so "bundles/game-ui" has name "game-ui" and type "game". cached asks Unity's cache using
 * the URL and the version converted to a Hash128.
 */
using System.IO;
using System.Linq;
using UnityEngine;

public class BundleAsset
{
    public string url { get; private set; }
    public string name { get; private set; }
    public string type { get; private set; }
    public string version { get; private set; }
    public AssetBundle content { get; private set; }
    public bool cached { get { return Caching.IsVersionCached(url, GetVersionByHash128()); } }
    public bool loaded { get { return content != null; } }

    public Hash128 GetVersionByHash128()
    {
        var numbers = version.Split('.').Select(s => uint.Parse(s)).ToArray();
        return new Hash128(numbers[0], numbers[1], numbers[2], numbers[3]);
    }

    public static BundleAsset Load(string name, string version, AssetBundle content)
    {
        var asset = new BundleAsset(name, version);
        asset.Load(content);
        return asset;
    }

    public BundleAsset(string url, string version)
    {
        this.url = url;
        this.name = Path.GetFileName(url);
        this.type = name.Split('-')[0];
        this.version = version;
        this.content = null;
    }

    public void Load(AssetBundle bundle)
    {
        content = bundle;
        AssetManager.AddBundleAsset(this);
    }
}
