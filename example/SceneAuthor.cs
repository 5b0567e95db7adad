/*
 * Fills the asset folder below the project root and saves a set of prefabs assembled in code.
 * AuthorAll first copies the Lua scripts from the build output and writes placeholder sounds and
 * textures through Placeholders. It then makes an inactive Builder object that Node uses as the
 * default parent, and AuthorLayers, AuthorGame and AuthorMap build and save in turn. Save writes
 * each root as a .prefab under Root and destroys the scene copy, returning the asset that later
 * prefabs refer to. IconSprite and AuthorMap load textures written earlier, so the placeholder
 * writes must come first.
 */
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Authors the assets that the Unity editor would hold: prefabs built in code under an inactive
/// parent (so nothing runs while they are built) and saved as prefab assets, with blank placeholder
/// textures and sounds.
/// </summary>
public static class SceneAuthor
{
    /// <summary>
    /// This path is relative to the current directory, which AuthorAll sets to the project root.
    /// Every path is appended to it, so it keeps its trailing slash.
    /// </summary>
    public const string Root = "Assets/BundleResources/";

    /// <summary>
    /// Each name becomes Audio/&lt;name&gt;_audio.mp3 in AuthorAll.
    /// </summary>
    public static readonly string[] Sounds = { "buttonclick", "gamehint", "gameroute", "gameshuffle", "gameboom", "good", "cool", "great", "perfect" };

    /// <summary>
    /// This is the default parent for Node when none is given. It is set in AuthorAll, and is null
    /// before that, which puts new objects at the scene root.
    /// </summary>
    static Transform builder;

    public static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the local position, rotation and scale as set, rather
        // than adjusting them for the parent's transform.
        go.transform.SetParent(parent ?? builder, false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    public static RectTransform UI(string name, Transform parent, float width, float height, params Type[] components)
    {
        var go = Node(name, parent);
        // The RectTransform is added before the listed components, so any of them that needs one
        // finds it already there.
        var rect = go.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(width, height);
        foreach (var type in components) go.AddComponent(type);
        return rect;
    }

    /// <summary>
    /// This is a shorthand for one UI node carrying a single component T, and returns that
    /// component. The default size is 100 by 100.
    /// </summary>
    public static T Add<T>(string name, Transform parent, float width = 100, float height = 100) where T : Component =>
        UI(name, parent, width, height, typeof(T)).GetComponent<T>();

    public static GameObject Save(GameObject root, string path)
    {
        // The path is relative to Root and has no extension; for example "Prefab/Game/Cell"
        // becomes Assets/BundleResources/Prefab/Game/Cell.prefab.
        var asset = PrefabUtility.SaveAsPrefabAsset(root, Root + path + ".prefab");
        // The scene copy is destroyed at once, so callers must keep the returned asset and not
        // root.
        UnityEngine.Object.DestroyImmediate(root);
        return asset;
    }

    /// <summary>Writes the placeholder files and saves every prefab below projectRoot, the current directory.</summary>
    public static void AuthorAll(string projectRoot)
    {
        // This changes the process working directory, so from here on Root's relative paths and
        // the asset database resolve under projectRoot.
        Directory.SetCurrentDirectory(projectRoot);
        // The source is the Lua folder next to the built program. GetFiles without a search option
        // is not recursive, so subfolders are not copied.
        var lua = Path.Combine(AppContext.BaseDirectory, Root, "Lua");
        Directory.CreateDirectory(Root + "Lua");
        // The copy overwrites, so the Lua files are refreshed on every run, unlike the
        // placeholders, which Write leaves alone once they exist.
        foreach (var file in Directory.GetFiles(lua)) File.Copy(file, Path.Combine(projectRoot, Root, "Lua", Path.GetFileName(file)), true);
        foreach (var sound in Sounds) Placeholders.Write(Root + "Audio/" + sound + "_audio.mp3", Placeholders.Mp3());
        Placeholders.Write(Root + "Texture/Game/ui_img_battle_002.png", Placeholders.Png(80, 80));
        Placeholders.Write(Root + "Texture/Game/ui_img_battle_003.png", Placeholders.Png(80, 80));
        // i runs from 1 to 99 and is formatted to three digits, for example
        // ui_icon_battle_007.png. IconSprite later loads the first four of these.
        for (int i = 1; i < 100; i++) Placeholders.Write(Root + $"Texture/Game/ui_icon_battle_{i:000}.png", Placeholders.Png(64, 64));
        // The atlas width is the sum of the digit widths, 10+8+10+10+11+10+10+9+10+10 = 98 pixels,
        // and it is 32 pixels high.
        Placeholders.Write(Root + "Texture/Mainland/number_atlas.png", Placeholders.Png(MapDigitWidths.Sum(), 32));

        var builderObject = new GameObject("Builder");
        // Builder is deactivated before anything is parented to it, so every object built below it
        // starts inactive in the hierarchy.
        builderObject.SetActive(false);
        builder = builderObject.transform;
        AuthorLayers();
        AuthorGame();
        AuthorMap();
        // Every root built below was already destroyed by Save, so this removes only the empty
        // Builder.
        UnityEngine.Object.DestroyImmediate(builderObject);
    }

    static void AuthorLayers()
    {
        var panel3D = Node("Panel3DLayer", null, typeof(Panel3DManager));
        Save(panel3D, "Prefab/Layer/Panel3DLayer");

        var background = UI("BackgroundLayer", null, 1080, 1920, typeof(SceneManager));
        // Scenes is a child of background, so it is saved inside the same prefab and target still
        // points into it.
        background.GetComponent<SceneManager>().target = UI("Scenes", background, 1080, 1920);
        Node("Audio", background, typeof(AudioSource), typeof(AudioPlayer));
        Node("Music", background, typeof(AudioSource), typeof(MusicPlayer));
        Save(background.gameObject, "Prefab/Layer/BackgroundLayer");

        var toast = Add<Image>("Toast", null, 600, 100);
        Add<Text>("Text", toast.transform, 600, 100);
        // Toast is saved as its own prefab first, so ToastManager below can hold the asset rather
        // than a scene object.
        var toastPrefab = Save(toast.gameObject, "Prefab/Common/Toast");

        // Three managers share one root: PanelManager gets the Panels child and ToastManager gets
        // the Toast asset, while LuaApp is given nothing here.
        var foreground = UI("ForegroundLayer", null, 1080, 1920, typeof(PanelManager), typeof(ToastManager), typeof(LuaApp));
        foreground.GetComponent<PanelManager>().target = UI("Panels", foreground, 1080, 1920);
        foreground.GetComponent<ToastManager>().prefab = toastPrefab;
        Save(foreground.gameObject, "Prefab/Layer/ForegroundLayer");
    }

    static GameObject Effect(string name)
    {
        // Each effect is a 100 by 100 UI node with a ParticleSystem, saved as
        // Prefab/Effects/<name>Effect; for example, Rocket01_ becomes Rocket01_Effect.
        var effect = UI(name + "Effect", null, 100, 100, typeof(ParticleSystem));
        return Save(effect.gameObject, "Prefab/Effects/" + name + "Effect");
    }

    static void AuthorGame()
    {
        foreach (var name in new[] { "Hit", "XianJie", "Lighting", "Rocket01_", "Rocket02_", "Dissolve_" }) Effect(name);
        var fly = UI("Fly_Effect", null, 100, 100);
        var flyRenderer = Node("RocketEffect_01_rocket_01_ab", fly, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        // The material is built from a null shader and is only given the name Fly.
        flyRenderer.sharedMaterial = new Material((Shader)null) { name = "Fly" };
        Save(fly.gameObject, "Prefab/Effects/Fly_Effect");

        var character = Node("Character", null, typeof(Animator));
        Save(character, "Model/Character/Character");

        // Every GameCell reference points into this hierarchy: the root Image serves as the
        // background, and the Content, Hint, Layer, Select and Mask children supply the rest.
        var cell = UI("Cell", null, 80, 80, typeof(Image), typeof(GameCell));
        var gameCell = cell.GetComponent<GameCell>();
        gameCell.backgroundImage = cell.GetComponent<Image>();
        gameCell.contentImage = Add<Image>("Content", cell, 64, 64);
        gameCell.hintObject = UI("Hint", cell, 80, 80, typeof(Image)).gameObject;
        // Hint and Select start hidden. Program's Describe reads hintObject.activeSelf to mark a
        // hinted cell with "!".
        gameCell.hintObject.SetActive(false);
        gameCell.layerText = Add<Text>("Layer", cell, 80, 80);
        gameCell.selectObject = UI("Select", cell, 80, 80, typeof(Image)).gameObject;
        gameCell.selectObject.SetActive(false);
        // The Animation sits on the Select child, so selectAnim plays there and not on the cell
        // root.
        gameCell.selectAnim = gameCell.selectObject.AddComponent<Animation>();
        gameCell.maskImage = Add<Image>("Mask", cell, 80, 80);
        var cellPrefab = Save(cell.gameObject, "Prefab/Game/Cell");

        var segment = UI("Segment", null, 30, 100, typeof(GameRouterSegment));
        // Segment is saved before Line so that the Line prefab refers to the Segment asset, and
        // Line is saved before the scene so that the router container can hold it.
        var segmentPrefab = Save(segment.gameObject, "Prefab/Game/Segment");
        var line = UI("Line", null, 100, 100, typeof(GameRouterLine));
        line.GetComponent<GameRouterLine>().segmentPrefab = segmentPrefab;
        var linePrefab = Save(line.gameObject, "Prefab/Game/Line");

        var scene = UI("GameScene", null, 1080, 1920);
        var score = Add<Text>("Score", scene, 300, 80);
        var combo = UI("Combo", scene, 200, 80);
        Add<Text>("Num", combo, 200, 80);
        // Combo, like AddScore and Bubble below, is saved inactive.
        combo.gameObject.SetActive(false);
        var layer = UI("Layer", scene, 200, 80);
        Add<Text>("Label", layer, 200, 80);
        var menu = UI("Menu", scene, 1080, 160);
        foreach (var item in new[] { "Hint", "Boom", "Shuffle" })
        {
            // Hint, Boom and Shuffle each become a button with an Image and a Num text child. No
            // listener or Game field is set for them here.
            var button = UI(item, menu, 160, 160, typeof(Image), typeof(Button));
            Add<Text>("Num", button, 80, 40);
        }
        var addScore = UI("AddScore", scene, 200, 80);
        Add<Text>("Num", addScore, 200, 80);
        addScore.gameObject.SetActive(false);

        var board = UI("Board", scene, 1000, 1200, typeof(GameBoard), typeof(RandomFlipPlay), typeof(Game));
        var gameBoard = board.GetComponent<GameBoard>();
        gameBoard.cellPrefab = cellPrefab;
        gameBoard.cellWidth = 80;
        gameBoard.cellHeight = 80;
        // The 80 by 80 cell size matches the Cell prefab's root.
        gameBoard.cellSpan = 4;
        var game = board.GetComponent<Game>();
        game.scoreText = score;
        var routers = UI("Routers", scene, 1000, 1200, typeof(GameRouterContainer));
        var container = routers.GetComponent<GameRouterContainer>();
        container.game = game;
        container.gameRouterLinePrefab = linePrefab;
        // Game and the router container point at each other, through container.game and
        // game.routerContainer.
        game.routerContainer = container;

        var model = UI("Model", scene, 300, 300, typeof(UISprite), typeof(GameModel));
        var sprites = model.GetComponent<UISprite>();
        sprites.sprites = new Sprite[4];
        // The four sprites come from icons 1 to 4, ui_icon_battle_001 to 004, which were written
        // in AuthorAll.
        for (int i = 0; i < 4; i++) sprites.sprites[i] = IconSprite(i + 1);
        var bubble = Add<Image>("Bubble", model, 200, 100);
        Add<Image>("Word", bubble.transform, 200, 100);
        bubble.gameObject.SetActive(false);
        UI("Shadow", model, 200, 40, typeof(Image));
        Save(scene.gameObject, "Prefab/Scene/GameScene");
    }

    /// <summary>Widths of the digits 0 to 9 in the map's number atlas.</summary>
    public static readonly int[] MapDigitWidths = { 10, 8, 10, 10, 11, 10, 10, 9, 10, 10 };
    /// <summary>Distance of the level tiles from the ring's centre, where the map camera stands.</summary>
    public const float MapRadius = 10;

    /// <summary>
    /// The world map: the panel with its container, camera and block prefab; three terrains of nine
    /// level tiles each on a ring of MapRadius, spanning one block's 44.8 degrees; three land models
    /// and the arrow.
    /// </summary>
    static void AuthorMap()
    {
        // This loads the atlas written in AuthorAll, and the same texture is shared by every level
        // label.
        var atlas = AssetDatabase.LoadAssetAtPath<Texture2D>(Root + "Texture/Mainland/number_atlas.png");
        // The three materials are made once and shared by all 27 tiles: index 0 is wait, 1 is
        // played and 2 is playing.
        var materials = new[] { "wait", "played", "playing" }.Select(n => new Material((Shader)null) { name = n }).ToArray();
        for (int t = 1; t <= 3; t++)
        {
            var terrain = Node("Terrain" + t, null, typeof(MainlandTerrain));
            var mainlandTerrain = terrain.GetComponent<MainlandTerrain>();
            mainlandTerrain.modelContainer = Node("Models", terrain.transform);
            mainlandTerrain.levelContianer = Node("Levels", terrain.transform);
            for (int i = 0; i < 9; i++)
            {
                // Nine tiles are spread over 44.8 degrees at 44.8/9 ≈ 4.98 degrees apart, so the
                // last one, i = 8, sits at about 39.8 degrees, not 44.8.
                var angle = i * 44.8f / 9 * Mathf.Deg2Rad;
                var slot = Node("L" + i, mainlandTerrain.levelContianer.transform);
                // Tiles alternate x between -0.5 and 0.5 and lie on a circle of radius MapRadius
                // in the y-z plane; i = 0 gives (-0.5, 10, 0) and i = 1 gives (0.5, about 9.96,
                // about 0.87).
                slot.transform.localPosition = new Vector3(i % 2 == 0 ? -0.5f : 0.5f, MapRadius * (float)Math.Cos(angle), MapRadius * (float)Math.Sin(angle));
                var tile = Node("MainlandLevel", slot.transform, typeof(BoxCollider), typeof(MeshFilter), typeof(MeshRenderer), typeof(MainlandLevelLabel), typeof(MainlandLevel));
                tile.GetComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.8f);
                var label = tile.GetComponent<MainlandLevelLabel>();
                // The label uses the same digit widths that set the atlas width, so it can locate
                // each digit's strip in the 98-pixel texture.
                label.atlasData = MapDigitWidths;
                label.atlasTexture = atlas;
                label.scale = 0.01f;
                var level = tile.GetComponent<MainlandLevel>();
                level.waitTexture = materials[0];
                level.playedTexture = materials[1];
                level.playingTexture = materials[2];
                level.label = label;
                level.meshRenderer = tile.GetComponent<MeshRenderer>();
            }
            Save(terrain, "Model/Mainland/terrains/Terrain" + t);
            // Each Land model is only a named object with a MeshRenderer.
            Save(Node("Land" + t, null, typeof(MeshRenderer)), "Model/Mainland/models/Land" + t);
        }
        Save(Node("MainlandArrow", null, typeof(MeshRenderer)), "Model/Mainland/prefabs/MainlandArrow");

        var block = Node("Block", null, typeof(MainlandBlock));
        // DefaultLand is a child of block, so it is saved inside the Block prefab and the
        // reference survives the save.
        block.GetComponent<MainlandBlock>().defaultLand = Node("DefaultLand", block.transform, typeof(MeshRenderer));
        var blockPrefab = Save(block, "Prefab/Mainland/Block");

        var panel = Node("MainlandPanel3D", null, typeof(MainlandPanel3D));
        var mainland = panel.GetComponent<MainlandPanel3D>();
        mainland.container = Node("Container", panel.transform);
        var camera = Node("Camera", panel.transform, typeof(Camera));
        mainland.cameraTransform = camera.transform;
        mainland.mainlandCamera = camera.GetComponent<Camera>();
        // Block was saved above, so prefab holds the asset and not a scene copy.
        mainland.prefab = blockPrefab;
        Save(panel, "Prefab/Panel3D/MainlandPanel3D");
    }

    static Sprite IconSprite(int index)
    {
        // This needs the icon file that AuthorAll wrote before the prefabs were built.
        var texture = AssetDatabase.LoadAssetAtPath<Texture2D>(Root + $"Texture/Game/ui_icon_battle_{index:000}.png");
        // The rect covers the whole texture with the pivot at its centre; for the 64 by 64 icons
        // that is Rect(0, 0, 64, 64) with pivot (0.5, 0.5).
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
