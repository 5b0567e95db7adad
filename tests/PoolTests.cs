/*
 * Exercises the object pool and the manifest file through their public calls only. The pool test
 * turns names into tagged resource paths, parents new instances and hands back the most recently
 * released instance. It also covers release (deactivate, move under GameObjectPool, keep the local
 * transform), objects the pool does not own, pooled instances destroyed elsewhere, and Clear and
 * Shutdown. The manifest test loads from a path, from text and from the local file, rejects bad
 * input, and checks that Update writes the local file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class PoolTests
{
    [Fact]
    public void PoolCreatesTaggedInstancesAndReusesTheLastReleased()
    {
        // Reset nulls the pool singleton and clears the asset tables, so Instance below is a new
        // pool with nothing pooled yet.
        World.Reset();
        AssetManager.Load(false);
        var pool = GameObjectPool.Instance;
        var parent = new GameObject("Parent").transform;

        // The short name "Fly_" resolves to Prefab/Effects/Fly_Effect, and that path is stored on
        // the instance's GameObjectPoolData as its pooling key.
        var fly = pool.GetEffectPrefabToGame("Fly_", new Vector3(1, 2, 0), new Vector3(0, 0, 90), parent);
        var data = fly.GetComponent<GameObjectPoolData>();
        Assert.Equal("Prefab/Effects/Fly_Effect", data.resourcePath);
        Assert.Same(parent, fly.transform.parent);
        Assert.Equal(new Vector3(1, 2, 0), fly.transform.localPosition);
        var builder = World.Holder("Builder");
        // The prefab is built under an inactive holder so it runs nothing in the scene;
        // GetPrefabToMainland prefixes "Model/Mainland/" to the path it is given.
        SceneAuthor.Save(SceneAuthor.Node("Arrow", builder.transform), "Model/Mainland/prefabs/Arrow");
        var arrow = pool.GetPrefabToMainland("prefabs/Arrow", Vector3.zero, Vector3.zero, parent);
        Assert.Equal("Model/Mainland/prefabs/Arrow", arrow.GetComponent<GameObjectPoolData>().resourcePath);
        GameObject loaded = null;
        // The instance comes back through the callback, which has already run when GetPrefab
        // returns, so loaded can be read right after.
        pool.GetPrefab("character", "Model/Character/Character", Vector3.zero, Vector3.zero, parent, g => loaded = g);
        Assert.NotNull(loaded.GetComponent<Animator>());
        // A callback that releases another instance of the path leaves that one pooled.
        GameObject second = null, reused = null;
        pool.GetPrefab("character", "Model/Character/Character", Vector3.zero, Vector3.zero, parent, g => second = g);
        pool.ReleaseObject(loaded);
        // The loaded instance was released last, so it is reused here; second is only released
        // inside this callback, and the next call returns it.
        pool.GetPrefab("character", "Model/Character/Character", Vector3.zero, Vector3.zero, parent, g => { reused = g; pool.ReleaseObject(second); });
        Assert.Same(loaded, reused);
        pool.GetPrefab("character", "Model/Character/Character", Vector3.zero, Vector3.zero, parent, g => reused = g);
        Assert.Same(second, reused);

        // Release keeps the local position and the 90-degree z rotation even though the parent
        // changes to the pool's holder.
        pool.ReleaseObject(fly);
        Assert.False(fly.activeSelf);
        Assert.Equal("GameObjectPool", fly.transform.parent.name);
        Assert.Equal(new Vector3(1, 2, 0), fly.transform.localPosition);
        Assert.Equal(90, fly.transform.localEulerAngles.z, 3);
        // Asking by the full tagged path finds the same pooled instance, reactivates it and
        // applies the new position.
        var again = pool.GetPrefabToGame("Prefab/Effects/Fly_Effect", new Vector3(5, 5, 0), Vector3.zero, parent);
        Assert.Same(fly, again);
        Assert.True(again.activeSelf);
        Assert.Equal(new Vector3(5, 5, 0), again.transform.localPosition);

        var plain = new GameObject("Plain");
        // An object without GameObjectPoolData is not pooled; it is destroyed, which Unity's bool
        // conversion shows one frame later.
        pool.ReleaseObject(plain);
        Player.Frame();
        Assert.False(plain);

        pool.ReleaseObject(again);
        // The pooled entry now points at a destroyed object, so the next request builds a fresh
        // instance instead of returning it.
        Object.DestroyImmediate(again);
        var fresh = pool.GetPrefabToGame("Prefab/Effects/Fly_Effect", Vector3.zero, Vector3.zero, parent);
        Assert.NotSame(again, fresh);

        pool.ReleaseObject(fresh);
        pool.Clear();
        Player.Frame();
        Assert.False(fresh);
        pool.ReleaseObject(loaded);
        // Shutdown destroys both the pooled objects and the GameObjectPool holder; afterwards
        // requests still work, but released objects are destroyed instead of pooled.
        pool.Shutdown();
        Player.Frame();
        Assert.False(loaded);
        Assert.Null(GameObject.Find("GameObjectPool"));
        var after = pool.GetPrefabToGame("Prefab/Effects/Fly_Effect", Vector3.zero, Vector3.zero, parent);
        pool.ReleaseObject(after);
        Player.Frame();
        Assert.False(after);
    }
}

public class ManifestFileTests
{
    const string Text = "{\"server\":\"http://127.0.0.1:9\",\"bundles\":[{\"name\":\"game-ui\",\"version\":\"1.0.0.1\"}]}";

    [Fact]
    public void ManifestLoadsFromTextPathAndLocalAndSavesItsUpdates()
    {
        World.Reset();
        Directory.CreateDirectory(Application.persistentDataPath);
        var path = Path.Combine(World.Root, "remote.json");
        File.WriteAllText(path, Text);
        var manifest = new Manifest();
        Assert.True(manifest.LoadByPath(path));
        // The remote manifest URL is the server value with "/manifest.json" appended.
        Assert.Equal("http://127.0.0.1:9/manifest.json", manifest.remoteManifestUrl);
        Assert.True(manifest.HaveBundle("game-ui", "1.0.0.1"));

        // Malformed JSON, a JSON array instead of an object and a missing file each make loading
        // return false instead of throwing.
        Assert.False(new Manifest().LoadByContent("{\"server\": oops"));
        Assert.False(new Manifest().LoadByContent("[1, 2]"));
        Assert.False(new Manifest().LoadByPath(Path.Combine(World.Root, "missing.json")));
        File.Delete(Path.Combine(Application.persistentDataPath, Manifest.FILENAME));
        Assert.False(new Manifest().LoadByLocal());

        // Update changes an existing bundle's version, adds an unknown bundle, and saves the
        // manifest with its server to the local file that the new Manifest reads.
        manifest.Update("game-ui", "1.0.0.2");
        manifest.Update("lua-main", "2.0.0.0");
        var local = new Manifest();
        Assert.True(local.LoadByLocal());
        Assert.True(local.HaveBundle("game-ui", "1.0.0.2"));
        Assert.True(local.HaveBundle("lua-main", "2.0.0.0"));
        Assert.Equal("http://127.0.0.1:9", local.server);
        Assert.Equal(manifest.ToJson().ToString(), local.ToJson().ToString());
        // With create set, an unknown bundle is added at DEFAULT_VERSION; without it, an unknown
        // name gives null.
        Assert.Equal(ManifestBundle.DEFAULT_VERSION, local.GetBundle("new", create: true).version);
        Assert.Null(local.GetBundle("other"));
    }
}
