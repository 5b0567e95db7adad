/*
 * Drives the tile-matching game end to end through the World and Player helpers. Each test builds
 * one stage and starts it, may overwrite the board with World.Arrange, then presses cells and
 * advances time. It checks cell values, layers, masks, routers, score text and the scene objects
 * the game spawns. Boards carry a one-cell border around the stage, so a 4-by-3 stage becomes a
 * 6-by-5 board addressed as (x, y). Scene looks up the GameScene under BackgroundLayer, which
 * exists only once a game has been started.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Wraps a single stage string into level data, so each test plays exactly one stage.
    /// </summary>
    static GameData OneStage(string stage) => World.Level(stage);

    static Transform Scene => GameObject.Find("BackgroundLayer").transform.Find("Scenes/GameScene");

    [Fact]
    public void StageLayoutPlacesBlocksPairsLayersAndMasks()
    {
        // Stage positions are row-major indices into the inner 4-by-3 grid; the listed tiles, the
        // block at 5 and the layer at 9 are all placed by that index.
        var game = World.Start(OneStage(World.Stage(4, 3, "1,2,3", "0,1,2,3,4,6,7,8,9,10", blocks: "5", layers: "9", layerValues: "2", masks: 1)));
        var board = game.board;

        Assert.Equal((6, 5), board.size);
        Assert.Equal(30, board.cells.Count);
        // Index 5 in a 4-wide grid is row 1, column 1; adding the border gives board cell (2, 2),
        // which holds the block value 99.
        Assert.Equal(99, board.GetCell((2, 2)).GetValue());
        // Index 9 is row 2, column 1, i.e. (2, 3), which carries the layer value 2 both in data
        // and in its label.
        Assert.Equal(2, board.GetCell((2, 3)).GetLayer());
        Assert.Equal("2", board.GetCell((2, 3)).layerText.text);
        Assert.Equal(10, board.remain);
        // Index 11 appears in neither the tile list nor the block list, so its cell (4, 3) stays
        // empty at 0.
        Assert.Equal(0, board.GetCell((4, 3)).GetValue());
        var tiles = board.cells.Where(c => c.clickable).ToList();
        Assert.Equal(10, tiles.Count);
        // Every tile value occurs an even number of times, so the generated board can be cleared
        // in pairs.
        Assert.All(tiles.GroupBy(c => c.GetValue()), g => Assert.Equal(0, g.Count() % 2));
        Assert.Equal(1, board.cells.Count(c => c.maskImage.gameObject.activeSelf));
        Assert.NotEmpty(board.routers);
        // Every router links two cells holding the same value.
        Assert.All(board.routers.Values, r => Assert.Equal(board.GetCell(r.from).GetValue(), board.GetCell(r.to).GetValue()));
    }

    [Fact]
    public void MatchScoresShowsLightningLowersLayersAndCountsCombos()
    {
        var game = World.Start(OneStage(World.Stage(4, 2, "1,2,3,4", "0,1,2,3,4,5,6,7")));
        var board = game.board;
        // Arrange takes rows from top to bottom, with row n becoming y = n, so (1, 1) and (2, 1)
        // are the adjacent pair of 1s.
        World.Arrange(board,
            new[] { 0, 0, 0, 0, 0, 0 },
            new[] { 0, 1, 1, 2, 2, 0 },
            new[] { 0, 5, 3, 3, 4, 0 },
            new[] { 0, 0, 0, 0, 4, 0 });
        // The layered cell (1, 2) sits directly under the first pair, so clearing that pair should
        // strip its one layer.
        board.GetCell((1, 2)).SetLayer(1);

        World.Press(board, 1, 1);
        World.Press(board, 2, 1);
        Assert.Equal(0, board.GetCell((1, 1)).GetValue());
        Assert.Equal(0, board.GetCell((2, 1)).GetValue());
        Assert.Equal("200", game.scoreText.text);
        Assert.Equal(0, board.GetCell((1, 2)).GetLayer());
        Assert.NotNull(board.GetCell((1, 2)).transform.Find("Dissolve_Effect(Clone)"));
        // The match draws one line in the router container, and it is gone again after 0.5 s.
        Assert.Equal(1, game.routerContainer.transform.childCount);
        // The floating "+200" label is the Text whose parent is the spawned AddScore clone.
        var flow = Scene.GetComponentsInChildren<Text>().Single(t => t.transform.parent.name == "AddScore(Clone)");
        Assert.Equal("+200", flow.text);
        Player.Run(0.5f);
        Assert.Equal(0, game.routerContainer.transform.childCount);

        // combo is 1 before a first match, so the label ("combo - 2") shows from the second quick one.
        World.Press(board, 3, 1);
        // Score goes 200, then +400 for this quick second match, then +800 for the third, as the
        // totals 600 and 1400 show.
        World.Press(board, 4, 1);
        // Enabling the container again clears a line whose countdown stopped, and its hit effects.
        game.routerContainer.gameObject.SetActive(false);
        // Combo/Num reads 1 after the second match and 2 after the third, and the sound changes
        // from good_audio to cool_audio; the route sound is skipped when picking the last clip.
        game.routerContainer.gameObject.SetActive(true);
        Assert.Equal("600", game.scoreText.text);
        Assert.True(Scene.Find("Combo").gameObject.activeSelf);
        Assert.Equal("1", Scene.Find("Combo/Num").GetComponent<Text>().text);
        Assert.True(Scene.Find("Model/Bubble").gameObject.activeSelf);
        var sounds = GameObject.Find("BackgroundLayer").GetComponentInChildren<AudioPlayer>().GetComponent<AudioSource>().oneShots;
        Assert.Equal("good_audio", sounds.Last(s => s.clip.name != "gameroute_audio").clip.name);
        World.Press(board, 2, 2);
        World.Press(board, 3, 2);
        Assert.Equal("1400", game.scoreText.text);
        Assert.Equal("2", Scene.Find("Combo/Num").GetComponent<Text>().text);
        Assert.Equal("cool_audio", sounds.Last(s => s.clip.name != "gameroute_audio").clip.name);

        // After 3.5 s with no match the hit effects are gone, and the next match adds only the
        // base 200 (1400 to 1600).
        Player.Run(3.5f);
        Assert.DoesNotContain(Scene.GetComponentsInChildren<Transform>(true), t => t.name == "HitEffect(Clone)");
        World.Press(board, 4, 2);
        World.Press(board, 4, 3);
        Assert.Equal("1600", game.scoreText.text);
    }

    [Fact]
    public void UnequalOrUnconnectablePressesMoveTheSelectionAndLayeredCellsIgnorePresses()
    {
        var game = World.Start(OneStage(World.Stage(4, 2, "1,2,3,4", "0,1,2,3,4,5,6,7")));
        var board = game.board;
        // Value-99 cells wall off the whole border, so no connecting line can run around the edge
        // of the board.
        World.Arrange(board,
            new[] { 99, 99, 99, 99, 99, 99 },
            new[] { 99, 1, 2, 1, 3, 99 },
            new[] { 99, 4, 3, 2, 4, 99 },
            new[] { 99, 99, 99, 99, 99, 99 });
        board.GetCell((4, 2)).SetLayer(1);
        var before = World.Values(board);

        // (1, 1) holds 1 and (2, 1) holds 2; unequal values move the selection to the second cell
        // instead of matching.
        World.Press(board, 1, 1);
        World.Press(board, 2, 1);
        Assert.False(board.GetCell((1, 1)).selecting);
        Assert.True(board.GetCell((2, 1)).selecting);
        // Both cells hold 1, but the 2 between them and the walled border leave no path, so the
        // selection moves to (3, 1).
        World.Press(board, 1, 1);
        World.Press(board, 3, 1);
        Assert.True(board.GetCell((3, 1)).selecting);
        // Both cells hold 4, but (4, 2) is layered, so the press is ignored and (1, 2) keeps the
        // selection.
        World.Press(board, 1, 2);
        World.Press(board, 4, 2);
        Assert.True(board.GetCell((1, 2)).selecting);
        Assert.False(board.GetCell((4, 2)).selecting);
        // Nothing was removed and no score was given for any of these presses.
        Assert.Equal(before, World.Values(board));
        Assert.Equal(0, game.score);
    }
}
