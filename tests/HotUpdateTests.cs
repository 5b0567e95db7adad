/*
 * Runs the hot-update launcher against a local HTTP server that stands in for the CDN, on an
 * emulated Android player. The constructor wipes the CDN, persistent and streaming folders and
 * writes bundles as text files that list asset paths. It also writes a local version 1.0.0 with
 * game-layers:a1 and lua-main:b1. Each test serves its own remote version with Serve, builds a
 * launcher and advances time. It then checks whether the launcher destroyed itself and started the
 * game, which files were downloaded, the saved version info, the launcher UI and the events
 * reported through the Java stub.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HotUpdateTests : IDisposable
{
    /// <summary>
    /// Served files live under cdn/Android, matching the platform set below.
    /// </summary>
    readonly string cdn = Path.Combine(World.Root, "cdn");
    readonly HotUpdateServer server;

    public HotUpdateTests()
    {
        World.Reset();
        Player.SetPlatform(RuntimePlatform.Android, false, true);
        foreach (var dir in new[] { cdn, Application.persistentDataPath, Application.streamingAssetsPath })
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(Path.Combine(cdn, "Android"));
        Directory.CreateDirectory(Application.streamingAssetsPath);
        // Stage data must be loaded so the game can start once the launcher hands over.
        GameData.Load(World.Level(World.Stage(2, 1, "1", "0,1")));
        var assets = new[] { "Prefab/Layer/Panel3DLayer", "Prefab/Layer/BackgroundLayer", "Prefab/Layer/ForegroundLayer", "Prefab/Scene/GameScene",
            "Prefab/Game/Cell", "Model/Character/Character" }.Select(p => SceneAuthor.Root + p + ".prefab")
            .Concat(Directory.GetFiles(Path.Combine(World.Root, SceneAuthor.Root, "Texture/Game")).Select(f => SceneAuthor.Root + "Texture/Game/" + Path.GetFileName(f)));
        // The local bundle lists the layer, scene, cell and character prefabs plus every game
        // texture, enough for the game scene to build without downloads.
        File.WriteAllLines(Path.Combine(Application.streamingAssetsPath, "game-layers.unity3d"), assets);
        File.WriteAllLines(Path.Combine(Application.streamingAssetsPath, "lua-main.unity3d"), new[] { SceneAuthor.Root + "Lua/main.lua.txt" });
        // This script exists only on disk; it becomes readable through AssetManager only if a
        // downloaded lua-main bundle lists it.
        File.WriteAllText(Path.Combine(World.Root, SceneAuthor.Root, "Lua/behaviour_new.lua.txt"), "new = true");
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, AssetBundleUtilities.VERSION_FILE_NAME), Version("1.0.0", ("game-layers", "a1"), ("lua-main", "b1")));
        server = new HotUpdateServer(cdn);
        AssetBundleUtilities.CDN_ADDRESS = server.address;
        // The stubbed channel call returns "store", which appears in the large-update link as
        // store.apk.
        AndroidJavaClass.returns[("com.welvelio.mmllk.GameSdk", "getChannel")] = "store";
    }

    public void Dispose() => server.Stop();

    /// <summary>
    /// Builds version JSON in which each file gets fileName name + ".unity3d", the given sha1, size
    /// 100 and preload set.
    /// </summary>
    static string Version(string version, params (string name, string sha1)[] files) => JsonUtility.ToJson(new DownloadFileData
    {
        version = version,
        downloadpath = "http://127.0.0.1/apk/",
        files = files.Select(f => new DownloadFileIndex { fileName = f.name + ".unity3d", sha1 = f.sha1, size = 100, preload = true }).ToArray()
    });

    /// <summary>
    /// Always writes the remote version file, but writes a bundle only when lines are given. A null
    /// entry is listed in the version yet has no file on the CDN, which the launcher either skips
    /// as unchanged or fails to download.
    /// </summary>
    void Serve(string version, params (string name, string sha1, string[] lines)[] files)
    {
        File.WriteAllText(Path.Combine(cdn, "Android", AssetBundleUtilities.VERSION_FILE_NAME), Version(version, files.Select(f => (f.name, f.sha1)).ToArray()));
        foreach (var f in files.Where(f => f.lines != null)) File.WriteAllLines(Path.Combine(cdn, "Android", f.name + ".unity3d"), f.lines);
    }

    static UpdateLauncher Launcher()
    {
        // The launcher's UI fields are assigned under the holder; it is then moved to the scene
        // root and the holder destroyed, so the launcher starts with its references in place.
        var holder = World.Holder();
        var launcher = SceneAuthor.Node("UpdateLauncher", holder.transform, typeof(UpdateLauncher)).GetComponent<UpdateLauncher>();
        launcher.phraseText = SceneAuthor.Add<Text>("Phrase", launcher.transform);
        launcher.progressBar = SceneAuthor.UI("Bar", launcher.transform, 0, 76);
        launcher.updateButton = SceneAuthor.Add<Button>("Update", launcher.transform);
        launcher.largeUpdateButton = SceneAuthor.Add<Button>("LargeUpdate", launcher.transform);
        launcher.updateButton.gameObject.SetActive(false);
        launcher.largeUpdateButton.gameObject.SetActive(false);
        launcher.transform.SetParent(null, false);
        UnityEngine.Object.DestroyImmediate(holder);
        return launcher;
    }

    static string Download(string name) => Path.Combine(AssetBundleUtilities.DownloadPath, name);
    /// <summary>
    /// The text of each reported event is the third argument of each Java "event" call.
    /// </summary>
    static string[] Events => AndroidJavaClass.calls.Where(c => c.method == "event").Select(c => (string)c.args[2]).ToArray();

    [Fact]
    public void SameVersionDownloadsNothingAndLaunches()
    {
        Serve("1.0.0", ("game-layers", "a1", null), ("lua-main", "b1", null));
        server.Start();
        var launcher = Launcher();
        Player.Run(1);
        // A destroyed launcher compares false, which is how a finished update shows.
        Assert.False(launcher);
        Assert.NotNull(GameObject.Find("ForegroundLayer"));
        Assert.NotNull(GameObject.Find("BackgroundLayer").transform.Find("Scenes/GameScene"));
        // With equal versions no download folder is ever created and no event is sent.
        Assert.False(Directory.Exists(AssetBundleUtilities.DownloadPath));
        Assert.Empty(Events);
    }

    [Fact]
    public void ANewerMinorVersionDownloadsTheChangedFilesAndLaunchesWithThem()
    {
        var lua = new[] { SceneAuthor.Root + "Lua/main.lua.txt", SceneAuthor.Root + "Lua/behaviour_new.lua.txt" };
        // lua-main changes sha1 from b1 to b2, game-extra is new and game-layers is unchanged, so
        // only the first two should be fetched.
        Serve("1.1.0", ("game-layers", "a1", null), ("lua-main", "b2", lua), ("game-extra", "c1", new[] { SceneAuthor.Root + "Prefab/Effects/HitEffect.prefab" }));
        server.Start();
        var launcher = Launcher();
        var bars = new List<float>();
        Player.onFrame += () => { if (launcher) bars.Add(launcher.progressBar.sizeDelta.x); };
        Player.Run(2);

        Assert.False(launcher);
        // Sampling the bar width every frame proves at least one partial width strictly between 0
        // and 814 was shown mid-download.
        Assert.Contains(bars, w => w > 0 && w < 814);
        Assert.True(File.Exists(Download("lua-main.unity3d")));
        Assert.True(File.Exists(Download("game-extra.unity3d")));
        Assert.False(File.Exists(Download("game-layers.unity3d")));
        // The patch folder is gone once downloads have been moved into place.
        Assert.False(Directory.Exists(AssetBundleUtilities.PatchPath));
        var saved = JsonUtility.FromJson<DownloadFileData>(File.ReadAllText(AssetBundleUtilities.PersistentVersionInfoPath));
        Assert.Equal("1.1.0", saved.version);
        // The saved version keeps the remote file order and hashes, including the unchanged
        // game-layers.
        Assert.Equal(new[] { "game-layers.unity3d:a1", "lua-main.unity3d:b2", "game-extra.unity3d:c1" }, saved.files.Select(f => f.fileName + ":" + f.sha1));
        // The Lua path "behaviour/new" resolves to behaviour_new.lua.txt from the downloaded
        // lua-main.
        Assert.Equal("new = true", System.Text.Encoding.UTF8.GetString(AssetManager.GetLua("behaviour/new")));
        Assert.Equal("1.1.0", AssetManager.GetBundleAsset("game-extra").version);
        Assert.NotNull(GameObject.Find("BackgroundLayer").transform.Find("Scenes/GameScene"));
        // One event records the move from app version 1.0.0 to 1.1.0 with result 1.
        Assert.Equal(new[] { "{\"app_version\":\"1.0.0\",\"to_version\":\"1.1.0\",\"source\":\"2\",\"result\":1}" }, Events);

        World.Reset();
        Player.SetPlatform(RuntimePlatform.Android, false, true);
        // A second launch with the same remote version must not rewrite the downloaded file, so
        // its write time must stay the same.
        var stamp = File.GetLastWriteTimeUtc(Download("lua-main.unity3d"));
        var again = Launcher();
        Player.Run(1);
        Assert.False(again);
        Assert.Equal(stamp, File.GetLastWriteTimeUtc(Download("lua-main.unity3d")));
        Assert.Empty(Events);
    }

    [Fact]
    public void ANewerMajorVersionOffersTheLargeUpdate()
    {
        // A new major version changes every hash, yet the launcher offers the large update and
        // downloads nothing.
        Serve("2.0.0", ("game-layers", "a9", null), ("lua-main", "b9", null));
        server.Start();
        var launcher = Launcher();
        Player.Run(1);

        Assert.True(launcher.largeUpdateButton.gameObject.activeSelf);
        Assert.False(launcher.updateButton.gameObject.activeSelf);
        Assert.Equal("发现新版本，请点击[前往下载]进行更新", launcher.phraseText.text);
        launcher.largeUpdateButton.onClick.Invoke();
        // The link is the version's downloadpath plus the channel name and ".apk".
        Assert.Equal(new[] { "http://127.0.0.1/apk/store.apk" }, Player.openedUrls);
        Assert.Contains("\"result\":0", Events.Single());
        Assert.Null(GameObject.Find("ForegroundLayer"));
    }

    [Fact]
    public void ADownServerOrMissingVersionShowsRetryWhichLaunchesOnceTheServerIsBack()
    {
        // No server is running, so fetching the version fails and the retry button appears.
        var launcher = Launcher();
        Player.Run(1);
        Assert.True(launcher.updateButton.gameObject.activeSelf);
        Assert.Equal("加载远程版本文件失败", launcher.phraseText.text);

        // The server is up, but no version file is served yet, so the retry fails the same way and
        // the launcher stays.
        server.Start();
        launcher.updateButton.onClick.Invoke();
        Player.Run(1);
        Assert.True(launcher);
        Assert.Equal("加载远程版本文件失败", launcher.phraseText.text);

        Serve("1.0.0", ("game-layers", "a1", null), ("lua-main", "b1", null));
        launcher.updateButton.onClick.Invoke();
        Player.Run(1);
        Assert.False(launcher);
        Assert.NotNull(GameObject.Find("ForegroundLayer"));
    }

    [Fact]
    public void AVersionFileThatIsNotJsonIsShownAsADownloadError()
    {
        // A reachable server returning HTML instead of JSON counts as the same version-file
        // failure and reports result 0.
        File.WriteAllText(Path.Combine(cdn, "Android", AssetBundleUtilities.VERSION_FILE_NAME), "<html>not json</html>");
        server.Start();
        var launcher = Launcher();
        Player.Run(1);
        Assert.True(launcher.updateButton.gameObject.activeSelf);
        Assert.Equal("加载远程版本文件失败", launcher.phraseText.text);
        Assert.Contains("\"result\":0", Events.Single());
    }

    [Theory]
    [InlineData("game-missing")]
    [InlineData("../escape")]
    public void AFailedDownloadMovesNothingAndShowsTheError(string bad)
    {
        // A file exists one folder above cdn/Android, so the name "../escape" would reach it if
        // the name were joined to the path as given.
        File.WriteAllText(Path.Combine(cdn, "escape.unity3d"), "x");
        // lua-main has a file, but the second entry either has no file or climbs out of the
        // platform folder, so the download fails as a whole.
        Serve("1.1.0", ("lua-main", "b2", new[] { SceneAuthor.Root + "Lua/main.lua.txt" }), (bad, "z1", null));
        server.Start();
        var launcher = Launcher();
        Player.Run(2);

        Assert.True(launcher);
        Assert.True(launcher.updateButton.gameObject.activeSelf);
        Assert.Equal("加载远程版本文件失败", launcher.phraseText.text);
        // Neither the good file nor the version info is kept when any download fails.
        Assert.False(File.Exists(Download("lua-main.unity3d")));
        Assert.False(File.Exists(AssetBundleUtilities.PersistentVersionInfoPath));
        Assert.False(File.Exists(Path.Combine(AssetBundleUtilities.DataPath, "escape.unity3d")));
        Assert.Null(GameObject.Find("ForegroundLayer"));

        // With the file on the CDN, a retry launches with it; an escaping name fails again.
        File.WriteAllLines(Path.Combine(cdn, "Android", bad + ".unity3d"), new[] { SceneAuthor.Root + "Prefab/Effects/HitEffect.prefab" });
        // Retrying rereads the version and downloads again.
        launcher.updateButton.onClick.Invoke();
        Player.Run(2);
        if (bad == "../escape")
        {
            Assert.True(launcher.updateButton.gameObject.activeSelf);
            Assert.False(File.Exists(Path.Combine(AssetBundleUtilities.DataPath, "escape.unity3d")));
            return;
        }
        Assert.False(launcher);
        Assert.Equal("1.1.0", AssetManager.GetBundleAsset(bad).version);
        Assert.NotNull(GameObject.Find("ForegroundLayer"));
        Assert.Contains("\"result\":1", Events.Last());
    }
}
