/*
 * Plays levels forward in simulated time: a timed flip that refills empty cells, a two-stage level
 * played only through presses, character motion reactions, and idle variations. World.Arrange sets
 * cell values row by row. A stage of width w and height h is laid out as (w+2) columns by (h+2)
 * rows, with a border ring around it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameFlowTests
{
    [Fact]
    public void RandomFlipsFillTwoEmptyInnerCellsWithTheBatchElement()
    {
        var game = World.Start(World.Level(World.Stage(4, 2, "6,2", "0,1,2,3,4,5,6,7", flips: 1)));
        World.Arrange(game.board,
            new[] { 0, 0, 0, 0, 0, 0 },
            new[] { 0, 2, 3, 3, 2, 0 },
            new[] { 0, 4, 0, 0, 4, 0 },
            new[] { 0, 0, 0, 0, 0, 0 });

        // After 25 seconds nothing has flipped yet; by 28 the two empty inner cells hold 6 and
        // form a connectable pair, so remain goes from 6 to 8.
        Player.Run(25);
        Assert.Equal(6, game.board.remain);
        Player.Run(3);
        Assert.Equal(6, game.board.GetCell((2, 2)).GetValue());
        Assert.Equal(6, game.board.GetCell((3, 2)).GetValue());
        Assert.NotNull(game.board.TryRoute((2, 2), (3, 2)));
        Assert.Equal(8, game.board.remain);
        // With flips set to 1, no further refill comes in the next 30 seconds.
        Player.Run(30);
        Assert.Equal(8, game.board.remain);
    }

    [Fact]
    public void ALevelIsPlayedToTheEndThroughPressesAlone()
    {
        // A fixed seed makes tile placement, and so each chosen route, repeat between runs.
        World.Seed(7);
        var game = World.Start(World.Level(
            World.Stage(4, 3, "1,2,3", "0,1,2,3,4,6,7,8,9,10", blocks: "5", layers: "9", layerValues: "1", masks: 1, gravity: "3"),
            World.Stage(2, 2, "4,5", "0,1,2,3")));
        var label = GameObject.Find("BackgroundLayer").transform.Find("Scenes/GameScene/Layer/Label").GetComponent<Text>();
        Assert.Equal("0/2", label.text);

        for (int presses = 0; game.state == GameState.Playing && presses < 40; presses++)
        {
            var width = game.board.width;
            var router = game.board.routers.Values.First();
            World.Press(game.board, router.from.Item1, router.from.Item2);
            World.Press(game.board, router.to.Item1, router.to.Item2);
            Player.Run(1.5f);
            // A width change means the second stage's board has replaced the first, and the label
            // then reads 1/2.
            if (game.board.width != width) Assert.Equal("1/2", label.text);
        }

        Assert.Equal(GameState.Resulted, game.state);
        Assert.True(game.isShowSettlement);
        Assert.Equal(2, GameData.instance.curStageIndex);
        // The 2x2 second stage gives a 4x4 board once its border is added.
        Assert.Equal((4, 4), game.board.size);
        Assert.True(game.score > 0);
    }

    [Fact]
    public void ACharacterMotionShowsItsBubbleAndSoundThenIdlesAgain()
    {
        var game = World.Start(World.Level(World.Stage(2, 1, "1", "0,1")), 1);
        var model = GameModel.instance;
        var animator = model.GetComponentInChildren<Animator>();
        var word = model.transform.Find("Bubble/Word").GetComponent<Image>();
        var sprites = model.GetComponent<UISprite>().sprites;
        var sounds = GameObject.Find("BackgroundLayer").GetComponentInChildren<AudioPlayer>().GetComponent<AudioSource>().oneShots;
        // Each motion id is paired with its sound prefix, and index i also picks the bubble
        // sprite.
        var motions = new[] { (11, "good"), (5, "cool"), (18, "great"), (28, "perfect") };

        for (int i = 0; i < motions.Length; i++)
        {
            model.SetMotion(motions[i].Item1);
            Assert.Equal(motions[i].Item1, animator.GetInteger("animation"));
            Assert.Same(sprites[i], word.sprite);
            Assert.Equal(motions[i].Item2 + "_audio", sounds.Last().clip.name);
        }
        Player.Run(1.5f);
        // After 1.5 seconds the animator is back at 1.
        Assert.Equal(1, animator.GetInteger("animation"));
    }

    [Fact]
    public void IdleVariationPlaysAtSixSecondsAndIdleReturnsAtNine()
    {
        World.Start(World.Level(World.Stage(2, 1, "1", "0,1")), 0.1f);
        var result = new GameObject("Result").AddComponent<GameModelResult>();
        Player.Frame();
        foreach (var animator in new[] { GameModel.instance.GetComponentInChildren<Animator>(), result.GetComponentInChildren<Animator>() })
        {
            Assert.Equal(1, animator.GetInteger("animation"));
        }
        Player.Run(6.1f);
        // Both the game model and the result model switch to variation 27 at 6 seconds and return
        // to 1 three seconds later.
        Assert.Equal(27, result.GetComponentInChildren<Animator>().GetInteger("animation"));
        Assert.Equal(27, GameModel.instance.GetComponentInChildren<Animator>().GetInteger("animation"));
        Player.Run(3);
        Assert.Equal(1, result.GetComponentInChildren<Animator>().GetInteger("animation"));
        Assert.Equal(1, GameModel.instance.GetComponentInChildren<Animator>().GetInteger("animation"));
    }
}
