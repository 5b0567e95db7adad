/*
 * Checks the small device-facing pieces: AudioPlayer and MusicPlayer playback, SdkManager's bridge
 * to a Java class, SafeArea anchors, BackgroundResizer, GameParticle scaling, UIUtils.TimeFormat,
 * the Logger type and the IsNull extension. Player supplies the platform, screen size and safe
 * area. AndroidJavaClass records each Java call in calls and answers from returns. So each test
 * sets these up before acting. SafeArea.Sim is static and is set back to None at the end of its
 * test.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DeviceTests
{
    [Fact]
    public void AudioPlayerPlaysOneShotsAndMusicPlayerPlaysTracks()
    {
        World.Start(World.Level(World.Stage(2, 1, "1", "0,1")), 0.1f);
        // Writes an mp3 for the theme after the game has started; MusicPlayer is then expected to
        // find it as "theme_music".
        Placeholders.Write(System.IO.Path.Combine(World.Root, SceneAuthor.Root, "Audio/theme_music.mp3"), Placeholders.Mp3());
        var sfx = AudioPlayer.instance.GetComponent<AudioSource>();
        var music = MusicPlayer.instance.GetComponent<AudioSource>();

        AudioPlayer.instance.Play("great", 0.3f);
        Assert.Equal(("great_audio", 0.3f), (sfx.oneShots.Last().clip.name, sfx.oneShots.Last().volume));
        // An unknown name still records a one-shot, but with a null clip.
        AudioPlayer.instance.Play("nothing");
        Assert.Null(sfx.oneShots.Last().clip);

        MusicPlayer.instance.Play("theme", 0.7f);
        Assert.Equal("theme_music", music.clip.name);
        Assert.Equal(0.7f, music.volume);
        Assert.True(music.isPlaying);
        MusicPlayer.instance.Volume(0.2f);
        Assert.Equal(0.2f, music.volume);
        // PlayOnce stops the playing track and goes through a one-shot with its own volume.
        MusicPlayer.instance.PlayOnce("theme", 0.4f);
        Assert.False(music.isPlaying);
        Assert.Equal(("theme_music", 0.4f), (music.oneShots.Last().clip.name, music.oneShots.Last().volume));
        MusicPlayer.instance.Play("theme", 1);
        MusicPlayer.instance.Stop();
        Assert.False(music.isPlaying);
        // An unknown track leaves the music stopped.
        MusicPlayer.instance.Play("missing", 1);
        Assert.False(music.isPlaying);
    }

    [Fact]
    public void SdkManagerCallsTheJavaSdkOnlyOnAndroid()
    {
        World.Reset();
        // Off Android, every SDK call is expected to make no Java call and to return a default (""
        // and false).
        SdkManager.Event("code", "name", "{}");
        SdkManager.Guest();
        Assert.Equal("", SdkManager.GetChannel());
        Assert.False(SdkManager.IsEmulator());
        Assert.Empty(AndroidJavaClass.calls);
        // With no listener set, a callback must be dropped without an error.
        SdkManager.Callback("dropped");

        Player.SetPlatform(RuntimePlatform.Android, false, true);
        // Canned return values are keyed by class name and method name.
        AndroidJavaClass.returns[("com.welvelio.mmllk.GameSdk", "getChannel")] = "store";
        AndroidJavaClass.returns[("com.welvelio.mmllk.GameSdk", "isEmulator")] = true;
        SdkManager.Event("code", "name", "{}");
        SdkManager.Guest();
        SdkManager.Wechat();
        SdkManager.LoadAd("top");
        SdkManager.PollAd("top");
        Assert.Equal("store", SdkManager.GetChannel());
        // getDeviceInfo has no canned value, so it returns null even though the call is still
        // recorded.
        Assert.Null(SdkManager.GetDeviceInfo());
        Assert.True(SdkManager.IsEmulator());
        Assert.All(AndroidJavaClass.calls, c => Assert.Equal("com.welvelio.mmllk.GameSdk", c.className));
        Assert.Equal(new[] { "event", "guest", "wechat", "loadAd", "pollAd", "getChannel", "getDeviceInfo", "isEmulator" }, AndroidJavaClass.calls.Select(c => c.method));
        Assert.Equal(new object[] { "code", "name", "{}" }, AndroidJavaClass.calls[0].args);
        // Index 3 is the loadAd call, which carries the slot name.
        Assert.Equal(new object[] { "top" }, AndroidJavaClass.calls[3].args);

        string heard = null;
        SdkManager.listener = m => heard = m;
        SdkManager.Callback("login");
        Assert.Equal("login", heard);
    }

    [Fact]
    public void SafeAreaSetsAnchorsFromTheRealOrSimulatedArea()
    {
        World.Reset();
        // A 1000x2000 screen with safe rect y 100, height 1800 gives anchors y 100/2000 = 0.05 and
        // 1900/2000 = 0.95.
        Player.SetScreen(1000, 2000, new Rect(0, 100, 1000, 1800));
        var holder = World.Holder();
        var rect = SceneAuthor.UI("Safe", holder.transform, 100, 100, typeof(SafeArea));
        var both = SceneAuthor.UI("Both", holder.transform, 100, 100, typeof(SafeArea));
        // The second area turns ignoreX off, so it also takes the side insets that show up once
        // the screen is landscape.
        both.GetComponent<SafeArea>().ignoreX = false;
        holder.gameObject.SetActive(true);
        Assert.Equal(new Vector2(0, 0.05f), rect.anchorMin);
        Assert.Equal(new Vector2(1, 0.95f), rect.anchorMax);

        // Once a simulated device is set, its area replaces the real one on the next frame and
        // follows the screen orientation.
        SafeArea.Sim = SafeArea.SimDevice.iPhoneX;
        Player.Frame();
        Assert.Equal(new Vector2(1, 0.9458128f), rect.anchorMax);
        Player.SetScreen(2000, 1000);
        Player.Frame();
        Assert.Equal(new Vector2(0, 0.056f), rect.anchorMin);
        Assert.Equal(new Vector2(0.054187194f, 0.056f), both.anchorMin);
        SafeArea.Sim = SafeArea.SimDevice.iPhoneXsMax;
        Player.Frame();
        Assert.Equal(new Vector2(0.04910714f, 0.050724637f), both.anchorMin);
        // With ignoreY on as well, the first area spans the whole parent.
        rect.GetComponent<SafeArea>().ignoreY = true;
        Player.SetScreen(1000, 2000);
        Player.Frame();
        Assert.Equal(new Vector2(0, 0), rect.anchorMin);
        Assert.Equal(new Vector2(1, 1), rect.anchorMax);
        Assert.Equal(new Vector2(1, 0.95089287f), both.anchorMax);
        SafeArea.Sim = SafeArea.SimDevice.None;
    }

    [Fact]
    public void BackgroundResizerScalesToCoverItsParent()
    {
        World.Reset();
        var canvas = SceneAuthor.UI("Canvas", null, 800, 1200);
        // Against an 800x1200 canvas, 1000x1000 needs max(0.8, 1.2) = 1.2 to cover it, and
        // 400x2000 needs max(2, 0.6) = 2.
        var wide = SceneAuthor.UI("Wide", canvas, 1000, 1000, typeof(BackgroundResizer));
        var tall = SceneAuthor.UI("Tall", canvas, 400, 2000, typeof(BackgroundResizer));
        canvas.SetParent(null, false);
        Player.Frame();
        Assert.Equal(1.2f, wide.localScale.x, 4);
        Assert.Equal(2f, tall.localScale.y, 4);
    }

    [Fact]
    public void GameParticleScalesWidthsCapsAndSmoke()
    {
        World.Reset();
        var holder = World.Holder();
        var effect = SceneAuthor.Node("Effect", holder.transform, typeof(GameParticle));
        var systems = new[] { "glow_01_add", "smoke", "last" }.Select(n => SceneAuthor.Node(n, effect.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>()).ToArray();
        foreach (var p in systems)
        {
            var shape = p.shape;
            shape.scale = new Vector3(2, 3, 4);
            var main = p.main;
            main.maxParticles = 101;
            main.startColor = new Color(1, 1, 1, 0.8f);
        }
        holder.gameObject.SetActive(true);

        // At 0.5, maxParticles 101 becomes 50 (50.5 truncated) on the first two systems, while
        // "last" keeps 101. The glow shape's x halves and its z goes to 0. Smoke alpha halves from
        // 0.8 to 0.4.
        effect.GetComponent<GameParticle>().SetParticleCount(0.5f);
        Assert.Equal(new Vector3(1, 3, 0), systems[0].shape.scale);
        Assert.Equal(new Vector3(1, 3, 4), systems[1].shape.scale);
        Assert.Equal(new[] { 50, 50, 101 }, systems.Select(p => p.main.maxParticles));
        Assert.Equal(new[] { 0.8f, 0.4f, 0.8f }, systems.Select(p => p.main.startColor.color.a));
    }

    [Fact]
    public void TimeFormatLoggerAndIsNull()
    {
        World.Reset();
        // Seconds are split into zero-padded minutes and seconds: 65 gives 01:05 and 750 gives
        // 12:30.
        Assert.Equal("01:05", UIUtils.TimeFormat(65));
        Assert.Equal("12:30", UIUtils.TimeFormat(750));
        Assert.Equal("1分5秒", UIUtils.TimeFormat(65, true));

        // Logger is fetched by reflection from the game's assembly, so it is found by its plain
        // name.
        var logger = typeof(GameData).Assembly.GetType("Logger");
        logger.GetMethod("Info").Invoke(null, new object[] { "Game", "Show", "stage 1" });
        // With a null detail the " - " suffix is left off the message.
        logger.GetMethod("Error").Invoke(null, new object[] { "Game", "Load", null });
        Assert.Equal(new[] { "[INFO]Game: Show - stage 1", "[ERROR]Game: Load" }, Player.logs.Select(l => l.message));

        var go = new GameObject("Gone");
        Assert.False(go.IsNull());
        Object.DestroyImmediate(go);
        // IsNull is true for a destroyed object even though the reference itself is not null.
        Assert.True(go.IsNull());
        Assert.True(((Object)null).IsNull());
    }
}
