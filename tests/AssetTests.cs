/*
 * Checks the two ways assets are found. EditorLauncher reads saved prefabs and resources straight
 * from the project folder. StreamingLauncher loads bundle files written into the streaming assets
 * folder. In these tests a bundle file is plain text naming one asset path a line, so WriteBundle,
 * Prefabs and Saved together decide what each bundle exposes. Each test calls World.Reset first
 * and loads level data before adding a launcher. Player.Frame or Player.Run then advances time so
 * launchers and queued bundle loads can finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AssetTests
{
    /// <summary>
    /// A one-stage level, passed to GameData.Load before either launcher is added.
    /// </summary>
    static GameData Level => World.Level(World.Stage(2, 1, "1", "0,1"));

    /// <summary>A stand-in bundle file: the asset paths it holds, one a line.</summary>
    static void WriteBundle(string name, IEnumerable<string> paths)
    {
        Directory.CreateDirectory(Application.streamingAssetsPath);
        File.WriteAllLines(Path.Combine(Application.streamingAssetsPath, name + ".unity3d"), paths);
    }

    /// <summary>
    /// Lists every file below World.Root/SceneAuthor.Root/folder, recursively, as a path relative
    /// to World.Root. Backslashes become forward slashes, so on any OS the entries match the form
    /// Prefabs builds and can go straight into a bundle listing.
    /// </summary>
    static IEnumerable<string> Saved(string folder) =>
        Directory.GetFiles(Path.Combine(World.Root, SceneAuthor.Root, folder), "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(World.Root, f).Replace('\\', '/'));

    /// <summary>
    /// Builds bundle entries: "Prefab/Game/Cell" becomes SceneAuthor.Root +
    /// "Prefab/Game/Cell.prefab".
    /// </summary>
    static string[] Prefabs(params string[] names) => names.Select(n => SceneAuthor.Root + n + ".prefab").ToArray();

    /// <summary>
    /// Saves three bare prefabs that the editor test later looks up by short name (GetPanel "Shop",
    /// GetConfirm "Quit", GetPanel3D "Map"). They are parented under a holder only while saving.
    /// </summary>
    static void SaveExtraPrefabs()
    {
        var builder = World.Holder("Builder");
        foreach (var path in new[] { "Prefab/Panel/ShopPanel", "Prefab/Confirm/QuitConfirm", "Prefab/Panel3D/MapPanel3D" })
        {
            // The last path segment, such as "ShopPanel", becomes the object name that the lookups
            // assert.
            var go = new GameObject(Path.GetFileName(path));
            go.transform.SetParent(builder.transform, false);
            SceneAuthor.Save(go, path);
        }
        // Destroying the holder also destroys its children, so only the saved prefab files remain
        // and the scene stays empty.
        UnityEngine.Object.DestroyImmediate(builder);
    }

    [Fact]
    public void EditorLauncherBuildsTheLayersAndEditorResourcesAreFound()
    {
        World.Reset();
        SaveExtraPrefabs();
        GameData.Load(Level);
        var launcher = new GameObject("Launcher").AddComponent<EditorLauncher>();
        Player.Frame();

        // A destroyed Unity object converts to false, so this checks that one frame was enough for
        // the launcher to build the layers and remove itself.
        Assert.False(launcher);
        Assert.NotNull(GameObject.Find("Panel3dLayer").GetComponent<Panel3DManager>());
        Assert.NotNull(GameObject.Find("BackgroundLayer").GetComponent<SceneManager>());
        Assert.NotNull(GameObject.Find("ForegroundLayer").GetComponent<LuaApp>());
        Assert.Equal(new Vector2(64, 64), AssetManager.GetSprite("Game/ui_icon_battle_001").rect.size);
        Assert.Equal(80, AssetManager.GetTexture2D("Game/ui_img_battle_002").width);
        Assert.Equal("good_audio", AssetManager.GetAudio("good_audio").name);
        Assert.StartsWith("-- Entry script", System.Text.Encoding.UTF8.GetString(AssetManager.GetLua("main")));
        // A missing Lua name yields null rather than an exception.
        Assert.Null(AssetManager.GetLua("missing"));
        Assert.NotNull(AssetManager.GetEffect("Hit").GetComponent<ParticleSystem>());
        Assert.NotNull(AssetManager.GetModel("Character/Character").GetComponent<Animator>());
        Assert.Equal("ShopPanel", AssetManager.GetPanel("Shop").name);
        Assert.NotNull(AssetManager.GetScene("Game").transform.Find("Board").GetComponent<Game>());
        Assert.Equal("MapPanel3D", AssetManager.GetPanel3D("Map").name);
        Assert.Equal("QuitConfirm", AssetManager.GetConfirm("Quit").name);
        Assert.Null(AssetManager.GetPanel("Missing"));
        // No errors may be logged during the whole sequence, including the two misses.
        Assert.Empty(Player.errors);
    }

    [Fact]
    public void StreamingLauncherLoadsEachBundleWhileTheBarGrowsThenBuildsTheLayers()
    {
        World.Reset();
        GameData.Load(Level);
        WriteBundle("game-layers", Prefabs("Prefab/Layer/Panel3DLayer", "Prefab/Layer/BackgroundLayer", "Prefab/Layer/ForegroundLayer"));
        // Besides prefabs, this bundle carries every saved texture and audio file, so GetTexture2D
        // later resolves through it.
        WriteBundle("game-scene", Prefabs("Prefab/Scene/GameScene", "Prefab/Game/Cell", "Prefab/Effects/HitEffect").Concat(Saved("Texture")).Concat(Saved("Audio")));
        WriteBundle("model-character", Prefabs("Model/Character/Character"));
        // Written before Saved("Lua") runs on the next line, so the new file is part of the
        // lua-main listing.
        File.WriteAllText(Path.Combine(World.Root, SceneAuthor.Root, "Lua/behaviour_probe.lua.txt"), "probe = 1");
        WriteBundle("lua-main", Saved("Lua"));
        var launcher = new GameObject("Launcher").AddComponent<StreamingLauncher>();
        launcher.bundles = new[] { "game-layers", "game-scene", "model-character", "lua-main" }
            .Select(n => new StreamingLauncher.BundleAssetInfo { name = n + ".unity3d", version = "1.0.0.0" }).ToArray();
        launcher.titleText = SceneAuthor.Add<Text>("Title", launcher.transform);
        launcher.phraseText = SceneAuthor.Add<Text>("Phrase", launcher.transform);
        launcher.progressText = SceneAuthor.Add<Text>("Progress", launcher.transform);
        // The bar starts 0 wide and 76 high; the launcher widens it as bundles finish.
        launcher.progressBar = SceneAuthor.UI("Bar", launcher.transform, 0, 76);
        var widths = new List<float>();
        // Records the bar width on each frame, but only while the launcher still exists.
        Player.onFrame += () => { if (launcher) widths.Add(launcher.progressBar.sizeDelta.x); };

        Player.Run(0.5f);

        Assert.False(launcher);
        // The distinct widths are the start plus three equal steps of 203.5, so each loaded bundle
        // adds the same width.
        Assert.Equal(new[] { 0f, 203.5f, 407f, 610.5f }, widths.Distinct());
        Assert.Equal("game", AssetManager.GetBundleAsset("game-scene").type);
        Assert.Equal(2, AssetManager.GetGameBundles().Length);
        // The test expects the file "Lua/behaviour_probe.lua.txt" to be reachable as
        // "behaviour/probe".
        Assert.Equal("probe = 1", System.Text.Encoding.UTF8.GetString(AssetManager.GetLua("behaviour/probe")));
        Assert.NotNull(GameObject.Find("Panel3dLayer"));
        Assert.NotNull(GameObject.Find("BackgroundLayer").transform.Find("Scenes/GameScene"));
        Assert.Equal(80, AssetManager.GetTexture2D("Game/ui_img_battle_003").width);
        Assert.NotNull(AssetManager.GetModel("Character/Character"));
        Assert.Empty(Player.errors);

        // BundleAsset.Load is expected to throw ArgumentException when given a null bundle.
        Assert.Throws<ArgumentException>(() => BundleAsset.Load("game-scene", "1.0.0.0", null));
        WriteBundle("game-copy", Prefabs("Prefab/Game/Cell"));
        BundleAsset.Load("game-copy", "1.0.0.0", AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "game-copy.unity3d")));
        // A second bundle that also holds Prefab/Game/Cell makes a lookup by path alone ambiguous,
        // and that is expected to throw.
        Assert.Throws<InvalidOperationException>(() => AssetManager.GetPrefab("Prefab/Game/Cell"));
    }

    [Fact]
    public void QueuedPrefabRequestsOfABundleStillLoadingEachGetTheirOwnPrefab()
    {
        World.Reset();
        AssetManager.Load(true);
        new GameObject("Panel3dLayer").AddComponent<Panel3DManager>();
        WriteBundle("terrain", Prefabs("Prefab/Effects/HitEffect", "Prefab/Effects/XianJieEffect"));
        var got = new List<string>();

        // Both requests target a bundle that has not loaded yet, so neither callback runs right
        // away.
        AssetManager.GetPrefab("terrain", "HitEffect", p => got.Add("first:" + (p ? p.name : "null")));
        AssetManager.GetPrefab("terrain", "XianJieEffect", p => got.Add("second:" + (p ? p.name : "null")));
        Assert.Empty(got);
        // Once the bundle has loaded, each queued callback gets the prefab it asked for, in
        // request order.
        Player.Run(0.1f);

        Assert.Equal(new[] { "first:HitEffect", "second:XianJieEffect" }, got);
        // With the bundle already loaded, the callback runs before GetPrefab returns.
        AssetManager.GetPrefab("terrain", "XianJieEffect", p => got.Add("third:" + p.name));
        Assert.Equal("third:XianJieEffect", got.Last());

        // A bundle not found gives null, and a request after it is written loads it.
        AssetManager.GetPrefab("later", "HitEffect", p => got.Add("missing:" + (p ? p.name : "null")));
        Player.Run(0.1f);
        // The bundle is written after the failed attempt, so the earlier miss must not be
        // remembered.
        WriteBundle("later", Prefabs("Prefab/Effects/HitEffect"));
        AssetManager.GetPrefab("later", "HitEffect", p => got.Add("found:" + (p ? p.name : "null")));
        Player.Run(0.1f);
        // Skip(3) drops the first, second and third entries.
        Assert.Equal(new[] { "missing:null", "found:HitEffect" }, got.Skip(3));
    }
}
