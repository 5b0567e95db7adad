using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The host: loads the level, authors the assets, starts EditorLauncher as the engine would, then
/// plays commands from standard input and prints the board after each.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var root = ProjectRoot();
        Start(root, args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(root, "level.json"));
        Console.WriteLine(Describe());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            Console.WriteLine(Execute(line.Trim()) ?? Describe());
        }
        return 0;
    }

    /// <summary>Loads the level, authors the assets below root and starts EditorLauncher as the engine would.</summary>
    public static void Start(string root, string level)
    {
        GameData.Load(JsonUtility.FromJson<GameData>(File.ReadAllText(level)));
        SceneAuthor.AuthorAll(root);
        new GameObject("Launcher").AddComponent<EditorLauncher>();
        Player.Run(3);
    }

    static string ProjectRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Example.csproj"))) dir = dir.Parent;
        return dir?.FullName ?? Directory.GetCurrentDirectory();
    }

    /// <summary>Runs one command and its frames; returns an error text for a command it does not know.</summary>
    public static string Execute(string command)
    {
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var game = Game.instance;
        switch (words[0])
        {
            case "hint": game.HintOn(); break;
            case "boom": game.onBoom(); break;
            case "shuffle": game.Shuffle(); break;
            case "wait": Player.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); return null;
            default:
                if (words.Length != 2 || !int.TryParse(words[0], out var x) || !int.TryParse(words[1], out var y)
                    || x < 0 || y < 0 || x >= game.board.width || y >= game.board.height)
                    return "commands: X Y | hint | boom | shuffle | wait S";
                Press(game.board.GetCell((x, y)));
                break;
        }
        Player.Run(1);
        return null;
    }

    /// <summary>A press and release as the event system delivers them: only to an active cell.</summary>
    public static void Press(GameCell cell)
    {
        if (!cell.gameObject.activeInHierarchy) return;
        var data = new PointerEventData(null) { position = cell.transform.position };
        cell.OnPointerDown(data);
        Player.Frame();
        if (cell.gameObject.activeInHierarchy) cell.OnPointerUp(data);
    }

    public static string Describe()
    {
        var game = Game.instance;
        var board = game.board;
        var text = new StringBuilder();
        for (int y = 0; y < board.height; y++)
        {
            for (int x = 0; x < board.width; x++)
            {
                var cell = board.GetCell((x, y));
                text.Append(cell.GetValue().ToString().PadLeft(3));
                text.Append(cell.GetLayer() > 0 ? "*" : cell.selecting ? "<" : cell.hintObject.activeSelf ? "!" : " ");
            }
            text.AppendLine();
        }
        text.AppendLine($"score {game.score}  combo {game.combo}  hint {game.hintCount}  boom {game.boomCount}  shuffle {game.shuffleCount}");
        text.Append($"remaining {board.remain}  state {game.state}");
        return text.ToString();
    }
}
