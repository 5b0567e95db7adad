/*
 * Checks that tiles slide by the stage's gravity rule after a match until blocks or other tiles
 * stop them, and that routes are rebuilt afterwards. In each case clearing a pair of 1s sets the
 * slide off, and then time is advanced with Player.Run. The first theory checks final positions
 * across several rules, and the second times how far one column moves per step.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GravityTests
{
    [Theory]
    [InlineData("3", "5@1,3 5@4,3 9@2,4 7@1,4 7@4,4")]
    [InlineData("1", "5@1,1 5@4,1 9@2,1 7@1,2 7@4,2")]
    [InlineData("0", "5@2,2 5@3,2 9@2,3 7@2,4 7@4,3")]
    [InlineData("1,3", "5@1,1 5@4,1 9@2,4 7@1,4 7@4,4")]
    [InlineData("4,1", "5@1,1 5@2,1 9@1,2 7@1,3 7@4,1")]
    [InlineData("1,2,3,4", "5@1,1 5@4,1 9@1,3 7@1,4 7@4,4")]
    public void TilesSlideByTheStageRuleUntilBlockedAndRoutesAreRebuilt(string gravity, string expected)
    {
        // A full 4-by-4 stage whose tile set and gravity rule come from the test case.
        var game = World.Start(World.Level(World.Stage(4, 4, "1,5,6,7,8,9", "0,1,2,3,4,5,6,7,8,9,10,11,12,13,14,15", gravity: gravity)));
        var board = game.board;
        // The 1s at (1, 1) and (4, 1) connect along the empty top row. The 99 at (3, 4) is a fixed
        // block that must never move.
        World.Arrange(board,
            new[] { 0, 0, 0, 0, 0, 0 },
            new[] { 0, 1, 0, 0, 1, 0 },
            new[] { 0, 5, 0, 0, 5, 0 },
            new[] { 0, 0, 9, 0, 0, 0 },
            new[] { 0, 7, 0, 99, 7, 0 },
            new[] { 0, 0, 0, 0, 0, 0 });

        World.Press(board, 1, 1);
        World.Press(board, 4, 1);
        Player.Run(3);

        Assert.False(GravityMoveManager.Instance.isMoving);
        foreach (var place in expected.Split(' '))
        {
            // Each expected entry "value@x,y" splits on '@' and ',' into value, x and y, e.g.
            // "5@1,3" means a 5 at (1, 3).
            var parts = place.Split('@', ',');
            Assert.Equal(int.Parse(parts[0]), board.GetCell((int.Parse(parts[1]), int.Parse(parts[2]))).GetValue());
        }
        Assert.Equal(99, board.GetCell((3, 4)).GetValue());
        // Eight tiles minus the cleared pair leaves 6.
        Assert.Equal(6, board.remain);
        Assert.All(board.routers.Values, r => Assert.Equal(board.GetCell(r.from).GetValue(), board.GetCell(r.to).GetValue()));
    }

    [Theory]
    [InlineData("3", "5,7,5,0", 0.1f, "0,5,7,5")]
    [InlineData("1", "0,5,7,5", 0.1f, "5,7,5,0")]
    [InlineData("4,1", "0,5,7,5", 0.2f, "5,7,5,0")]
    public void EachStepMovesEveryTileOfAColumnOneCell(string gravity, string column, float seconds, string expected)
    {
        // In these cases rule "3" shifts the column toward larger y, rule "1" toward smaller y,
        // and the two-rule stage "4,1" needs 0.2 s for the same one-cell shift.
        var game = World.Start(World.Level(World.Stage(4, 4, "1,5,7", "0,1,2,3,4,5,6,7,8,9,10,11,12,13,14,15", gravity: gravity)));
        var board = game.board;
        var values = column.Split(',').Select(int.Parse).ToArray();
        World.Arrange(board,
            new[] { 0, 0, 0, 0, 0, 0 },
            new[] { 0, values[0], 0, 0, 0, 0 },
            new[] { 0, values[1], 0, 1, 1, 0 },
            new[] { 0, values[2], 0, 0, 0, 0 },
            new[] { 0, values[3], 0, 0, 0, 0 },
            new[] { 0, 0, 0, 0, 0, 0 });

        // Clearing the 1s at (3, 2) and (4, 2) starts gravity without touching column 1.
        World.Press(board, 3, 2);
        World.Press(board, 4, 2);
        Player.Run(seconds);

        // Column 1 is read as y = 1..4, e.g. "5,7,5,0" under rule "3" becomes "0,5,7,5" after one
        // step.
        Assert.Equal(expected, string.Join(",", Enumerable.Range(1, 4).Select(y => board.GetCell((1, y)).GetValue())));
    }
}
