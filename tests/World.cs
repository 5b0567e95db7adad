using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Test helper: a fresh stand-in world with the example's assets, and the game's own static state
/// cleared, as a new start of the player would have it.
/// </summary>
static class World
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    public static void Reset()
    {
        Player.Reset();
        Directory.CreateDirectory(Root);
        Player.SetPaths(Path.Combine(Root, "Assets"), Path.Combine(Root, "persistent"), Path.Combine(Root, "streaming"));
        SetStatic(typeof(GameObjectPool), "instance", null);
        SetStatic(typeof(GravityMoveManager), "instance", null);
        foreach (var name in new[] { "bundleNames", "bundleTypes" }) ((IDictionary)GetStatic(typeof(AssetManager), name)).Clear();
        SetStatic(typeof(AssetManager), "getter", null);
        SdkManager.listener = null;
        SceneAuthor.AuthorAll(Root);
    }

    /// <summary>An inactive parent: what is built under it runs no lifecycle until it is moved out.</summary>
    public static Transform Holder(string name = "Holder")
    {
        var holder = new GameObject(name);
        holder.SetActive(false);
        return holder.transform;
    }

    public static object GetStatic(Type type, string name) =>
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);

    public static void SetStatic(Type type, string name, object value) =>
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

    public static T Get<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    /// <summary>Seeds the game's shared random source so layouts repeat.</summary>
    public static void Seed(int seed) =>
        SetStatic(typeof(GameData).Assembly.GetType("GameUtil"), "Random", new System.Random(seed));

    public static GameData Level(params string[] stages) =>
        JsonUtility.FromJson<GameData>("{\"id\":\"t\",\"time\":60,\"scoreBase\":100,\"scoreRate\":2,\"comboBase\":3,\"comboRate\":1,\"stages\":[" + string.Join(",", stages) + "]}");

    public static string Stage(int width, int height, string elements, string shape, string blocks = "", string layers = "",
        string layerValues = "", int masks = 0, int flips = 0, string gravity = "") =>
        $"{{\"width\":{width},\"height\":{height},\"elements\":[{elements}],\"shapePositions\":[{shape}],\"blockPositions\":[{blocks}]," +
        $"\"blockType\":99,\"layerPositions\":[{layers}],\"layerValues\":[{layerValues}],\"maskCount\":{masks},\"flipCount\":{flips},\"gravity\":[{gravity}]}}";

    /// <summary>Starts the game as the example does: the level, then EditorLauncher through LuaApp's main.</summary>
    public static Game Start(GameData level, float seconds = 3)
    {
        Reset();
        GameData.Load(level);
        new GameObject("Launcher").AddComponent<EditorLauncher>();
        Player.Run(seconds);
        return Game.instance;
    }

    /// <summary>Sets the board's values by rows of the frame-included grid, then rebuilds the routes.</summary>
    public static void Arrange(GameBoard board, params int[][] rows)
    {
        for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < rows[y].Length; x++)
                board.SetCell((x, y), rows[y][x]);
        board.Routes();
    }

    public static void Press(GameBoard board, int x, int y) => Program.Press(board.GetCell((x, y)));

    public static int[] Values(GameBoard board) => board.cells.Select(c => c.GetValue()).ToArray();
}
