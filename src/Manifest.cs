/*
 * Keeps a list of bundle names and versions together with a server address, stored as JSON in the
 * form {"server":…, "bundles":[{"name":…, "version":…}]} under persistentDataPath. Loading from
 * text, a path or the local file reports failure by returning false instead of throwing. Update
 * changes one bundle's version and writes the whole manifest at once. Compare sorts this
 * manifest's bundles into those matching another manifest and those that differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SimpleJSON;
using UnityEngine;

public class ManifestBundle
{
    /// <summary>
    /// Version given to bundles that Update creates before a real version is known.
    /// </summary>
    public const string DEFAULT_VERSION = "0.0.0.0000";
    public string name;
    public string version;

    public static JSONObject ToJson(ManifestBundle bundle)
    {
        var json = new JSONObject();
        json.Add("name", bundle.name);
        json.Add("version", bundle.version);
        return json;
    }

    public static JSONArray ToJsons(IEnumerable<ManifestBundle> bundles)
    {
        var jsons = new JSONArray();

        foreach (var bundle in bundles)
        {
            jsons.Add(ToJson(bundle));
        }

        return jsons;
    }

    public ManifestBundle(string name, string version)
    {
        this.name = name;
        this.version = version;
    }

    public bool IsSameWith(ManifestBundle bundle)
    {
        if (bundle == null)
        {
            return false;
        }

        // Both fields are compared as exact strings, so "1.0" and "1.00" count as different.
        return bundle.name == name && bundle.version == version;
    }

    public void Update(string version)
    {
        this.version = version;
    }
}

public class Manifest
{
    public const string FILENAME = "manifest.json";
    public string server { get; private set; }
    List<ManifestBundle> bundles;
    public bool loaded { get; private set; }
    public string remoteManifestUrl
    {
        get { return server + "/" + FILENAME; }
    }

    public ManifestBundle CreateBundle(string name, string version = ManifestBundle.DEFAULT_VERSION)
    {
        var bundle = new ManifestBundle(name, version);
        bundles.Add(bundle);
        return bundle;
    }

    public ManifestBundle GetBundle(string name, bool create = false)
    {
        // When several entries share a name, only the first is returned.
        var bundle = bundles.Find(b => b.name == name);

        if (bundle == null && create)
        {
            return CreateBundle(name);
        }

        return bundle;
    }

    public List<ManifestBundle> GetBundles()
    {
        return bundles;
    }

    public bool HaveBundle(string name, string version)
    {
        var bundle = GetBundle(name);

        if (bundle == null)
        {
            return false;
        }

        return bundle.version == version;
    }

    public bool HaveBundle(ManifestBundle bundle)
    {
        return HaveBundle(bundle.name, bundle.version);
    }

    public Manifest()
    {
        server = null;
        bundles = new List<ManifestBundle>();
        loaded = false;
    }

    /// <summary>
    /// A bundle goes to diffs when it is missing from other or has a different version there.
    /// Bundles that exist only in other are not reported. Both lists are appended to and never
    /// cleared.
    /// </summary>
    public void Compare(Manifest other, List<ManifestBundle> sames, List<ManifestBundle> diffs)
    {
        foreach (var bundle in bundles)
        {
            if (other.HaveBundle(bundle))
            {
                sames.Add(bundle);
                continue;
            }

            diffs.Add(bundle);
        }
    }

    public bool LoadByContent(string text)
    {
        // Reset first so that any parse error leaves loaded false. The exception itself is
        // swallowed.
        loaded = false;

        try
        {
            var json = JSON.Parse(text).AsObject;
            LoadServer(json["server"]);
            LoadBundles(json["bundles"].AsArray);
            loaded = true;
        }
        catch (Exception)
        {

        }

        return loaded;
    }

    public bool LoadByLocal()
    {
        return LoadByPath(Path.Combine(Application.persistentDataPath, FILENAME));
    }

    public bool LoadByPath(string path)
    {
        try
        {
            // A missing or unreadable file returns false, just as bad content does.
            return LoadByContent(File.ReadAllText(path, Encoding.UTF8));
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void LoadServer(JSONNode json)
    {
        server = json.Value;
    }

    public void LoadBundles(JSONArray json)
    {
        // The list is replaced, not merged.
        bundles.Clear();

        foreach (var node in json.Values)
        {
            bundles.Add(new ManifestBundle(node["name"].Value, node["version"].Value));
        }
    }

    public void Update(string name, string version)
    {
        // An unknown name is added with the default version and then updated. The file is
        // rewritten on every call.
        GetBundle(name, create: true).Update(version);
        Save();
    }

    public void Save()
    {
        try
        {
            // Write errors are swallowed, so memory and disk can differ afterwards.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FILENAME), ToJson().ToString());
        }
        catch (Exception)
        {

        }
    }

    public JSONObject ToJson()
    {
        var json = new JSONObject();
        json.Add("server", server);
        json.Add("bundles", ManifestBundle.ToJsons(bundles));
        return json;
    }
}
