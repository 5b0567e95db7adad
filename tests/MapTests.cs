/*
 * Opens the 3D mainland map the way the game's Lua does and checks how it is placed, dragged and
 * picked. Open swaps in loaders for three terrains of 9 levels, 27 levels in all, and a level
 * state that marks one level as playing. It writes text bundles for the map, terrains and land
 * models, shows the Mainland panel and lets it settle. The tests then read private panel fields
 * through World.Get for the camera angle and centre block. The last test builds a number label on
 * its own from the digit atlas.
 */
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;

public class MapTests
{
    static void Bundle(string name, params string[] paths)
    {
        Directory.CreateDirectory(Application.streamingAssetsPath);
        // Each bundle is a text file of prefab paths under the asset root.
        File.WriteAllLines(Path.Combine(Application.streamingAssetsPath, name + ".unity3d"), paths.Select(p => SceneAuthor.Root + p + ".prefab"));
    }

    /// <summary>Opens the map as the game's Lua would: loaders, bundles, Panel3dLayer, Show("Mainland").</summary>
    static MainlandPanel3D Open(int firstLocked)
    {
        World.Reset();
        MainlandData.modelDatasLoader = () => Enumerable.Range(1, 3).Select(i => new MainlandModelData
            { name = "Terrain" + i, capacity = 9, modelName = "Land" + i, bundleName = "terrain", bundleModel = "land" }).ToArray();
        MainlandData.levelDataCountLoader = () => 27;
        // For firstLocked 13, indices 0 to 11 get state 1, index 12 gets state 2 and every later
        // index gets 0.
        MainlandData.levelStateLoader = i => i < firstLocked - 1 ? 1 : i == firstLocked - 1 ? 2 : 0;
        // Only game-map is loaded by hand; terrain and land are found later when the blocks ask
        // for them.
        Bundle("game-map", "Prefab/Layer/Panel3DLayer", "Prefab/Panel3D/MainlandPanel3D", "Prefab/Mainland/Block", "Model/Mainland/prefabs/MainlandArrow");
        Bundle("terrain", "Model/Mainland/terrains/Terrain1", "Model/Mainland/terrains/Terrain2", "Model/Mainland/terrains/Terrain3");
        Bundle("land", "Model/Mainland/models/Land1", "Model/Mainland/models/Land2", "Model/Mainland/models/Land3");
        BundleAsset.Load("game-map", "1.0.0.0", AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, "game-map.unity3d")));
        AssetManager.Load(true);
        UnityEngine.Object.Instantiate(AssetManager.GetPrefab("Prefab/Layer/Panel3DLayer")).name = "Panel3dLayer";
        var panel = Panel3DManager.Show("Mainland", true).GetComponent<MainlandPanel3D>();
        panel.Show(0);
        Player.Run(0.2f);
        return panel;
    }

    static MainlandBlock Block(MainlandPanel3D panel, int i) => panel.container.transform.GetChild(i).GetComponent<MainlandBlock>();
    static float Angle(MainlandPanel3D panel) => World.Get<float>(panel, "currentAngles");
    static int CenterLevel(MainlandPanel3D panel) => Block(panel, World.Get<int>(panel, "centerIndex")).level;
    static int[] ArrowLevels(MainlandPanel3D panel) => panel.GetComponentsInChildren<Transform>().Where(t => t.name == "MainlandArrow(Clone)")
        .Select(t => t.parent.GetComponent<MainlandLevel>().level).ToArray();

    [Fact]
    public void OpeningTheMapLocatesTheFirstLockedLevel()
    {
        var panel = Open(13);
        // Each block starts at a multiple of 9: the centre block holds levels 9 to 17 on Terrain2
        // and the next holds 18 to 26 on Terrain3.
        Assert.Equal((9, 18), (Block(panel, 0).level, Block(panel, 1).level));
        Assert.True(Block(panel, 0).gameObject.activeSelf && Block(panel, 1).gameObject.activeSelf);
        var center = Block(panel, 0);
        Assert.Equal("Terrain2(Clone)", center.levels[0].GetComponentInParent<MainlandTerrain>().name);
        Assert.NotNull(center.levels[0].GetComponentInParent<MainlandTerrain>().modelContainer.transform.Find("Land2(Clone)"));
        Assert.False(center.defaultLand.activeSelf);
        Assert.NotNull(Block(panel, 1).GetComponentsInChildren<MainlandTerrain>().SingleOrDefault(t => t.name == "Terrain3(Clone)"));
        Assert.Equal(Enumerable.Range(9, 9), center.levels.Select(l => l.level));
        // Levels 9 to 11 count as played, 12 as playing and the rest as waiting, as the level
        // states give them.
        Assert.Equal(new[] { "played", "played", "played", "playing", "wait", "wait", "wait", "wait", "wait" },
            center.levels.Select(l => l.meshRenderer.sharedMaterial.name));
        Assert.Equal(new[] { 12 }, ArrowLevels(panel));
        Assert.Equal(8, center.levels[0].GetComponent<MeshFilter>().mesh.vertices.Length);

        // The target is level 12's angle, 12 / 9 * 44.8 - 2, about 57.73 degrees. After 0.2 s the
        // camera is still short of it, and after 2 s it has arrived.
        var target = 12 / 9f * 44.8f - 2;
        Assert.Equal(target, Angle(panel), 2);
        Assert.InRange(panel.cameraTransform.localEulerAngles.x, target - 2, target - 0.1f);
        Player.Run(2);
        Assert.Equal(target, panel.cameraTransform.localEulerAngles.x, 1);

        // With every level unlocked, the map locates the last one.
        panel = Open(28);
        Assert.Equal(26 / 9f * 44.8f - 2, Angle(panel), 2);
        Assert.Equal(new[] { 27 }, ArrowLevels(panel));
    }

    [Fact]
    public void DraggingFollowsWithinItsLimitsAndMovesTheCentreAfterAFullRegion()
    {
        var panel = Open(13);
        // A large drag stops at the upper limit 16 / 9 * 44.8 - 0.5, about 79.14 degrees.
        panel.Move(-1);
        Assert.Equal(16 / 9f * 44.8f - 0.5f, Angle(panel), 2);
        panel.MoveBySpeed(0.1f);
        // MoveBySpeed takes radians, so 0.1 lowers the angle by about 5.73 degrees.
        Assert.Equal(16 / 9f * 44.8f - 0.5f - 0.1f * Mathf.Rad2Deg, Angle(panel), 2);

        panel = Open(22);
        Assert.Equal(18, CenterLevel(panel));
        Assert.Equal(27, Block(panel, 1).level);
        // Once the limit is reached, a further upward drag leaves the angle unchanged.
        panel.Move(-0.3f);
        var top = Angle(panel);
        panel.Move(-0.01f);
        Assert.Equal(top, Angle(panel));

        while (Angle(panel) > 46) panel.Move(0.02f);
        // Below 46 degrees the blocks show levels 18 and 9, yet the centre block still holds level
        // 18.
        Assert.Equal((18, 9), (Block(panel, 0).level, Block(panel, 1).level));
        panel.Move(0.05f);
        // A little further the centre moves to level 9, and the blocks are refilled as 0 and 9.
        Assert.Equal(9, CenterLevel(panel));
        Assert.Equal((0, 9), (Block(panel, 0).level, Block(panel, 1).level));
        Player.Run(0.2f);
        // The new block's terrain is attached within 0.2 s.
        Assert.Equal("Terrain1(Clone)", Block(panel, 0).levels[0].GetComponentInParent<MainlandTerrain>().name);
        while (Angle(panel) > 10) panel.Move(0.02f);
        panel.Move(0.5f);
        // At the bottom the angle clamps at -0.5.
        Assert.Equal(-0.5f, Angle(panel), 3);
    }

    [Fact]
    public void SelectingFindsTheLevelTileUnderAScreenPoint()
    {
        var panel = Open(13);
        Player.Run(2);
        // Level 12's screen point lies inside the screen once the camera has settled.
        var point = Panel3DManager.GetLevelScreenPoint(12);
        Assert.InRange(point.x, 0, Screen.width);
        Assert.InRange(point.y, 0, Screen.height);

        // rayIndex is cleared first, so the 12 read afterwards must come from this Select.
        GameUtil_rayIndex(-1);
        var level = panel.Select(point);
        Assert.Equal(12, level.level);
        Assert.Equal(12, GameUtil_rayIndex());
        Assert.Equal(11, panel.Select(Panel3DManager.GetLevelScreenPoint(11)).level);
        // A corner point hits no level tile, and an unknown level has no screen point.
        Assert.Null(panel.Select(new Vector2(0, 0)));
        Assert.Equal(Vector2.zero, Panel3DManager.GetLevelScreenPoint(99));
    }

    static int GameUtil_rayIndex(int? set = null)
    {
        // GameUtil is looked up by name in the game assembly, and its static rayIndex is read or
        // set by reflection.
        var type = typeof(GameData).Assembly.GetType("GameUtil");
        if (set != null) World.SetStatic(type, "rayIndex", set.Value);
        return (int)World.GetStatic(type, "rayIndex");
    }

    [Fact]
    public void ALabelBuildsOneCentredQuadPerDigitFromTheAtlas()
    {
        World.Reset();
        var holder = World.Holder();
        var label = SceneAuthor.Node("Label", holder.transform, typeof(MeshFilter), typeof(MainlandLevelLabel)).GetComponent<MainlandLevelLabel>();
        label.atlasData = SceneAuthor.MapDigitWidths;
        label.atlasTexture = AssetDatabase.LoadAssetAtPath<Texture2D>(SceneAuthor.Root + "Texture/Mainland/number_atlas.png");
        holder.gameObject.SetActive(true);
        var mesh = label.GetComponent<MeshFilter>().mesh;

        label.Show(9);
        // Show(9) builds two quads side by side, 8 and 10 units wide, spanning -9 to 9 and so
        // centred on 0. Their u coordinates are digit widths over the 98-wide atlas.
        Assert.Equal(new[] { -9f, -1f, -9f, -1f, -1f, 9f, -1f, 9f }, mesh.vertices.Select(v => v.x));
        Assert.Equal(new[] { -16f, -16f, 16f, 16f }, mesh.vertices.Take(4).Select(v => v.z));
        Assert.Equal(new[] { 10 / 98f, 18 / 98f, 10 / 98f, 18 / 98f, 0, 10 / 98f, 0, 10 / 98f }, mesh.uv.Select(v => v.x));
        // Each quad uses the index pattern 0, 2, 3, 0, 3, 1, offset by 4 for the second quad.
        Assert.Equal(new[] { 0, 2, 3, 0, 3, 1, 4, 6, 7, 4, 7, 5 }, mesh.triangles);
        label.Show(-1);
        Assert.Equal(8, mesh.vertices.Length);
        label.Show(0);
        // Show(0) gives a single 8-wide quad centred on 0.
        Assert.Equal(new[] { -4f, 4f, -4f, 4f }, mesh.vertices.Select(v => v.x));
    }
}
