/*
 * Checks the item buttons: hint, bomb and shuffle, plus the automatic shuffle when no pair can
 * connect. Start builds a one-stage 4x2 level and lays out its 6x4 cells. Label reads the count
 * shown under Menu/<item>/Num, written as "X" followed by the remaining uses.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameItemTests
{
    static Game Start(params int[][] rows)
    {
        var game = World.Start(World.Level(World.Stage(4, 2, "1,2,3,4", "0,1,2,3,4,5,6,7")));
        World.Arrange(game.board, rows);
        return game;
    }

    static Text Label(string item) => GameObject.Find("BackgroundLayer").transform.Find("Scenes/GameScene/Menu/" + item + "/Num").GetComponent<Text>();

    [Fact]
    public void HintLightsAConnectablePairAndStopsAtZero()
    {
        var game = Start(
            new[] { 0, 0, 0, 0, 0, 0 },
            new[] { 0, 1, 2, 0, 0, 0 },
            new[] { 0, 3, 4, 2, 0, 0 },
            new[] { 0, 0, 0, 0, 0, 0 });
        Assert.Equal("X3", Label("Hint").text);

        game.HintOn();
        var lit = game.board.cells.Where(c => c.hintObject.activeSelf).Select(c => c.position).ToArray();
        // Positions are (x, y): (2,1) and (3,2) both hold 2 and form the lit pair.
        Assert.Equal(new[] { (2, 1), (3, 2) }, lit);
        Assert.Equal(2, game.hintCount);
        Assert.Equal("X2", Label("Hint").text);

        game.HintOn();
        game.HintOn();
        Assert.Equal("X0", Label("Hint").text);
        game.HintOff();
        // At zero hints, HintOn lights nothing and the count stays at 0.
        game.HintOn();
        Assert.Equal(0, game.hintCount);
        Assert.Equal("X0", Label("Hint").text);
        Assert.DoesNotContain(game.board.cells, c => c.hintObject.activeSelf);
    }

    [Fact]
    public void BombClearsARandomPairWhenItsRocketsLandScoredAsAMatch()
    {
        var game = World.Start(World.Level(World.Stage(4, 3, "1,2,3", "0,1,2,3,4,5,6,7,8,9,10,11")));
        World.Arrange(game.board,
            new[] { 0, 0, 0, 0, 0, 0 },
            new[] { 0, 1, 0, 0, 1, 0 },
            new[] { 0, 2, 0, 0, 2, 0 },
            new[] { 0, 3, 0, 0, 3, 0 },
            new[] { 0, 0, 0, 0, 0, 0 });

        game.onBoom();
        // The count drops at once, but the pair is cleared only when the rockets land 0.4 seconds
        // later.
        Assert.Equal("X1", Label("Boom").text);
        Assert.Equal(6, game.board.remain);
        Player.Run(0.4f);
        Assert.Equal(4, game.board.remain);
        Assert.Equal(200, game.score);
        // The remaining tiles must still form complete pairs.
        Assert.All(game.board.cells.Where(c => !c.empty).GroupBy(c => c.GetValue()), g => Assert.Equal(2, g.Count()));

        game.onBoom();
        Player.Run(0.4f);
        Assert.Equal(2, game.board.remain);
        // The second bomb adds 400, against 200 for the first.
        Assert.Equal(600, game.score);
        game.onBoom();
        Player.Run(0.4f);
        Assert.Equal(0, game.boomCount);
        Assert.Equal("X0", Label("Boom").text);
        // With no bombs left, a press clears nothing.
        Assert.Equal(2, game.board.remain);
    }

    [Fact]
    public void ShuffleRearrangesTheTilesAndStopsAtZero()
    {
        var game = Start(
            new[] { 0, 0, 0, 0, 0, 0 },
            new[] { 0, 1, 2, 1, 2, 0 },
            new[] { 0, 0, 0, 0, 0, 0 },
            new[] { 0, 0, 0, 0, 0, 0 });

        game.Shuffle();
        Player.Run(0.7f);
        Assert.Equal("X0", Label("Shuffle").text);
        var row = Enumerable.Range(1, 4).Select(x => game.board.GetCell((x, 1)).GetValue()).ToArray();
        // The shuffle keeps the same values, only reordered, and leaves at least one route.
        Assert.Equal(new[] { 1, 1, 2, 2 }, row.OrderBy(v => v));
        Assert.NotEmpty(game.board.routers);

        World.Arrange(game.board, new[] { 0, 0, 0, 0, 0, 0 }, new[] { 0, 1, 2, 1, 2, 0 });
        game.Shuffle();
        Player.Run(0.7f);
        Assert.Equal(0, game.shuffleCount);
        // With no shuffles left, the row keeps its order.
        Assert.Equal(new[] { 1, 2, 1, 2 }, Enumerable.Range(1, 4).Select(x => game.board.GetCell((x, 1)).GetValue()));
    }

    [Fact]
    public void WithNoConnectablePairTheToastShowsAndTheBoardShufflesItself()
    {
        var game = World.Start(World.Level(World.Stage(4, 1, "1,2", "0,1,2,3")));
        // Filling the border with 99 closes the outer path, so 1,2,1,2 has no route.
        World.Arrange(game.board,
            new[] { 99, 99, 99, 99, 99, 99 },
            new[] { 99, 1, 2, 1, 2, 99 },
            new[] { 99, 99, 99, 99, 99, 99 });
        Assert.Empty(game.board.routers);

        // The toast appears on the next frame.
        Player.Frame();
        var toast = GameObject.Find("ForegroundLayer").GetComponentsInChildren<Text>().Single(t => t.transform.parent.name == "Toast(Clone)");
        Assert.Equal("没有可连接的了", toast.text);
        Player.Run(1);
        Assert.NotEmpty(game.board.routers);
        // The automatic shuffle uses one shuffle charge, leaving 1.
        Assert.Equal(1, game.shuffleCount);
        Player.Run(1);
        // One more second and the toast object has been destroyed.
        Assert.False(toast);
    }
}
