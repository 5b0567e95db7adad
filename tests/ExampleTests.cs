/*
 * Plays a whole session through Program's text commands. Start loads level.json from the test
 * output folder. Execute takes "x y" presses, "shuffle" and "wait n". Describe prints the state,
 * and the loop plays each offered route until the game reaches Resulted.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class ExampleTests
{
    [Fact]
    public void ATypedSessionPlaysTheExampleLevelToResulted()
    {
        World.Reset();
        Program.Start(World.Root, Path.Combine(AppContext.BaseDirectory, "level.json"));
        var game = Game.instance;
        var board = game.board;
        Assert.Contains("state Playing", Program.Describe());
        // Splits on newline and expects five lines that start with a digit.
        Assert.Equal(5, Program.Describe().Split((char)10).Count(l => l.Trim().Length > 0 && char.IsDigit(l.Trim()[0])));

        var before = World.Values(board);
        var layered = board.cells.Single(c => c.GetLayer() > 0);
        // Pressing a covered cell returns null and does not select it.
        Assert.Null(Program.Execute($"{layered.position.Item1} {layered.position.Item2}"));
        Assert.False(layered.selecting);
        var a = board.cells.First(c => c.clickable && c.GetLayer() == 0);
        var b = board.cells.First(c => c.clickable && c.GetLayer() == 0 && c.GetValue() != a.GetValue());
        Program.Execute($"{a.position.Item1} {a.position.Item2}");
        Program.Execute($"{b.position.Item1} {b.position.Item2}");
        Assert.True(b.selecting);
        // Two different values selected in turn leave every value in place.
        Assert.Equal(before, World.Values(board));
        Program.Execute("shuffle");
        Assert.Equal(0, game.shuffleCount);
        var shuffled = World.Values(board);
        // The single shuffle is spent, so a second one changes nothing.
        Program.Execute("shuffle");
        Assert.Equal(shuffled, World.Values(board));
        Assert.Equal(0, game.score);

        for (int i = 0; i < 40 && game.state == GameState.Playing; i++)
        {
            var router = board.routers.Values.FirstOrDefault();
            // With no route yet, waiting one second lets the board settle.
            if (router == null) { Program.Execute("wait 1"); continue; }
            Program.Execute($"{router.from.Item1} {router.from.Item2}");
            Program.Execute($"{router.to.Item1} {router.to.Item2}");
            // Refetched because a finished stage can replace the board.
            board = game.board;
        }
        Assert.Contains("state Resulted", Program.Describe());
        Assert.StartsWith("commands:", Program.Execute("9 9 9"));
    }
}
