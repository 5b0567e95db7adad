/*
 * Drives the UI components by invoking each Button's onClick directly, after starting the game on
 * a one-stage level. Prefab creates an empty UI prefab at a resource path, named after the file.
 * Button builds a component under an inactive holder, applies the optional setup, and only then
 * moves it to the scene root, so its lifecycle runs with the setup already in place. The tests
 * cover panel and scene switching, 3D panels, the click sound and its scale pulse, the toast's
 * rise and fade, and the broadcast banners scrolling in.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests
{
    /// <summary>
    /// Shared across the tests; the check below builds it again once the object has been destroyed,
    /// since destroyed objects convert to false.
    /// </summary>
    static Transform builder;

    static GameObject Prefab(string path, params Type[] components)
    {
        if (!builder) builder = World.Holder("Builder");
        // The last segment of the path names the object, so "Prefab/Panel/ShopPanel" yields
        // ShopPanel, 100 by 100.
        var go = SceneAuthor.UI(System.IO.Path.GetFileName(path), builder.transform, 100, 100, components).gameObject;
        return SceneAuthor.Save(go, path);
    }

    static T Button<T>(string name, Action<T> set = null) where T : Component
    {
        var holder = World.Holder();
        var button = SceneAuthor.UI(name, holder.transform, 100, 40, typeof(Button), typeof(T)).GetComponent<T>();
        set?.Invoke(button);
        // Leaving the inactive holder for the scene root makes the button active in the hierarchy,
        // so it first wakes up here, after set has assigned its fields.
        button.transform.SetParent(null, false);
        return button;
    }

    static void Click(Component c) => c.GetComponent<Button>().onClick.Invoke();

    /// <summary>
    /// Looked up again on every access, since each test starts a new world with new layers.
    /// </summary>
    static Transform Panels => GameObject.Find("ForegroundLayer").transform.Find("Panels");

    static void StartLayers()
    {
        World.Start(World.Level(World.Stage(2, 1, "1", "0,1")), 0.1f);
    }

    [Fact]
    public void PanelButtonsShowReuseAndCloseTheirPanels()
    {
        StartLayers();
        Prefab("Prefab/Panel/ShopPanel");
        Prefab("Prefab/Panel/BagPanel");
        int closed = 0;
        PanelManager.onClose = () => closed++;
        // No target is set, yet clicking opens ShopPanel, so the button's name stands in for the
        // target.
        var shop = Button<PanelButton>("Shop");
        var bag = Button<PanelButton>("Other", b => b.target = "Bag");
        var none = Button<PanelButton>("None", b => b.target = "Nope");

        Click(shop);
        var shopPanel = Panels.Find("ShopPanel");
        Assert.True(shopPanel.gameObject.activeSelf);
        Click(bag);
        Assert.False(shopPanel.gameObject.activeSelf);
        Assert.True(Panels.Find("BagPanel").gameObject.activeSelf);
        // Reopening reuses the existing ShopPanel instance; only the two panels ever opened are
        // children.
        Click(shop);
        Assert.Same(shopPanel, Panels.Find("ShopPanel"));
        Assert.True(shopPanel.gameObject.activeSelf);
        Assert.Equal(2, Panels.childCount);
        // No prefab exists for "Nope", so the click adds nothing.
        Click(none);
        Assert.Equal(2, Panels.childCount);

        // PanelClose hides every panel and invokes onClose exactly once.
        Click(Button<PanelClose>("Close"));
        Assert.All(Panels.Cast<Transform>(), p => Assert.False(p.gameObject.activeSelf));
        Assert.Equal(1, closed);
        // onClose is static, so it is cleared to keep this counter from affecting other tests.
        PanelManager.onClose = null;
    }

    [Fact]
    public void SceneButtonsAndPanel3DManagerShowTheirPrefabs()
    {
        StartLayers();
        Prefab("Prefab/Scene/MenuScene");
        Prefab("Prefab/Panel3D/WorldPanel3D");
        var scenes = GameObject.Find("BackgroundLayer").transform.Find("Scenes");

        Click(Button<SceneButton>("Menu"));
        Assert.False(scenes.Find("GameScene").gameObject.activeSelf);
        Assert.True(scenes.Find("MenuScene").gameObject.activeSelf);
        Click(Button<SceneButton>("Back", b => b.target = "Game"));
        Assert.True(scenes.Find("GameScene").gameObject.activeSelf);
        Assert.False(scenes.Find("MenuScene").gameObject.activeSelf);

        // Show creates WorldPanel3D under Panel3dLayer on the first call and returns the same
        // object on the next; an unknown name gives null.
        var panel = Panel3DManager.Show("World", true);
        Assert.Equal("WorldPanel3D", panel.name);
        Assert.Same(GameObject.Find("Panel3dLayer").transform, panel.transform.parent);
        Assert.Same(panel, Panel3DManager.Show("World", true));
        Assert.Null(Panel3DManager.Show("Nope", false));
        Assert.Equal(Vector2.zero, Panel3DManager.GetLevelScreenPoint(3));
        Panel3DManager.Clear();
        // Clear deactivates the shown 3D panel.
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void ButtonClickPlaysTheSoundAndPulsesOnce()
    {
        StartLayers();
        AudioPlayer.instance.Volume(0.5f);
        // Records each one-shot the player's AudioSource plays, with clip and volume.
        var sounds = AudioPlayer.instance.GetComponent<AudioSource>().oneShots;
        var button = Button<ButtonClick>("Play");
        var quiet = Button<ButtonClick>("Quiet", b => b.animate = false);

        float peak = 0;
        // Samples the scale every frame so the pulse's peak can be checked afterwards.
        Player.onFrame += () => peak = Math.Max(peak, button.transform.localScale.x);
        Click(button);
        Assert.Equal(("buttonclick_audio", 0.5f), (sounds.Last().clip.name, sounds.Last().volume));
        Player.Run(0.05f);
        // A click during a running pulse plays the sound again but starts no second pulse: after
        // the first pulse ends, the scale stays at 1.
        Click(button);
        Assert.Equal(2, sounds.Count(s => s.clip.name == "buttonclick_audio"));
        Player.Run(0.12f);
        Assert.InRange(peak, 1.18f, 1.2f);
        Assert.Equal(1f, button.transform.localScale.x, 3);
        peak = 0;
        Player.Run(0.1f);
        Assert.Equal(1f, peak, 3);
        // With animate off the sound still plays but the scale never changes.
        Click(quiet);
        Player.Run(0.05f);
        Assert.Equal(1f, quiet.transform.localScale.x);
        Assert.Equal(3, sounds.Count(s => s.clip.name == "buttonclick_audio"));
    }

    [Fact]
    public void ToastRisesFadesAndIsDestroyed()
    {
        StartLayers();
        ToastManager.Show("hello");
        var toast = GameObject.Find("ForegroundLayer").transform.Find("Toast(Clone)");
        Assert.Equal("hello", toast.GetComponentInChildren<Text>().text);
        Player.Run(0.3f);
        // The toast rises to y 600 by 0.3 s and to 700 by 1.7 s while fading, and it has been
        // destroyed by 1.9 s.
        Assert.Equal(600, ((RectTransform)toast).anchoredPosition.y, 1);
        Player.Run(1.4f);
        Assert.Equal(700, ((RectTransform)toast).anchoredPosition.y, 1);
        Assert.True(toast.GetComponent<Image>().color.a < 1);
        Player.Run(0.2f);
        Assert.False(toast);
    }

    [Fact]
    public void BroadcastScrollsItsBannersInAndCallsBackOnce()
    {
        StartLayers();
        var item = SceneAuthor.UI("Broadcast", null, 10, 40);
        var message = SceneAuthor.UI("messageText", item, 10, 40, typeof(Text), typeof(ContentSizeFitter));
        message.GetComponent<Text>().fontSize = 20;
        item.SetParent(null, false);
        item.gameObject.SetActive(false);
        AssetStoreSave(item.gameObject, "Prefab/Common/Broadcast");

        var foreground = SceneAuthor.UI("Foreground", null, 1000, 100);
        var strip = SceneAuthor.UI("Strip", foreground, 500, 40);
        var background = SceneAuthor.UI("Background", foreground, 1000, 40);
        var broadcast = foreground.gameObject.AddComponent<Broadcast>();
        broadcast.foregroundLayer = foreground;
        broadcast.target = strip;
        broadcast.bgImage = background.gameObject;
        background.gameObject.SetActive(false);
        int calls = 0;

        // The callback runs once after all messages have scrolled, not once per message.
        Broadcast.Show(new[] { "hi", "a longer message" }, () => calls++);
        Player.Frame();
        Player.Frame();
        Player.Frame();
        var banners = strip.Cast<Transform>().Select(t => (RectTransform)t).ToArray();
        // Each banner's width follows its text, so the shorter message gets the narrower banner.
        Assert.Equal(new[] { 30f, 170f }, banners.Select(b => b.sizeDelta.x));
        Assert.True(background.gameObject.activeSelf);
        var start = strip.anchoredPosition.x;
        Player.Frame(0.1f);
        // One 0.1-second frame moves the strip 15 units left, which is 150 units per second.
        Assert.Equal(start - 15, strip.anchoredPosition.x, 2);
        Player.Run(20, 0.1f);
        Assert.Equal(1, calls);
        Assert.False(background.gameObject.activeSelf);
        Assert.All(banners, b => Assert.False(b.gameObject.activeSelf));
        // The banners are deactivated and moved out of the strip, and the background is hidden
        // again.
        Assert.Equal(0, strip.childCount);
    }

    /// <summary>
    /// The root is activated under an inactive holder so the saved prefab is active while nothing
    /// runs in the scene; destroying the holder removes the built copy too.
    /// </summary>
    static void AssetStoreSave(GameObject root, string path)
    {
        var holder = World.Holder();
        root.transform.SetParent(holder.transform, false);
        root.SetActive(true);
        SceneAuthor.Save(root, path);
        UnityEngine.Object.DestroyImmediate(holder);
    }
}
