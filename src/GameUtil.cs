/*
 * Grid and random helpers for the board. Positions are (column, row) tuples, and an index runs row
 * by row, so the size argument is the row width. The shared Random serves Shuffle and
 * RandomCollection.
 */
using System;
using System.Collections.Generic;

static class GameUtil {

    public static System.Random Random = new System.Random();

    /// <summary>
    /// Shuffles in place and returns the same array; each step swaps slot i with a slot from i to
    /// the end. Empty and one-item arrays are unchanged.
    /// </summary>
    public static T[] Shuffle<T>(T[] arr) {
        for (int i = 0; i < arr.Length - 1; i++) {
            int random = i + Random.Next(arr.Length - i);
            T temp = arr[random];
            arr[random] = arr[i];
            arr[i] = temp;
        }
        return arr;
    }

    /// <summary>
    /// Neighbors come in up, right, down, left order, with off-board ones skipped; a corner has
    /// two.
    /// </summary>
    public static List<(int, int)> NeighborPositions(int width, int height, (int, int) position) {
        List<(int, int)> result = new List<(int, int)>();
        if (position.Item2 - 1 >= 0) {
            result.Add((position.Item1, position.Item2 - 1));
        }

        if (position.Item1 + 1 < width) {
            result.Add((position.Item1 + 1, position.Item2));
        }

        if (position.Item2 + 1 < height) {
            result.Add((position.Item1, position.Item2 + 1));
        }

        if (position.Item1 - 1 >= 0) {
            result.Add((position.Item1 - 1, position.Item2));
        }

        return result;
    }

    /// <summary>
    /// Example with size 5: index 12 gives (2, 2), and PositionToIndex turns (2, 2) back into 2 +
    /// 2*5 = 12.
    /// </summary>
    public static (int, int) IndexToPosition(int size, int index) {
        return (index % size, index / size);
    }

    // 1-up 2-right 3-down 4-left
    public static int PositionDirection((int, int) p1, (int, int) p2) {
        // Rows are tested first, so a diagonal move up reports 1; equal positions fall through to
        // 4.
        if (p2.Item2 < p1.Item2) {
            return 1;
        }
        else if (p2.Item1 > p1.Item1) {
            return 2;
        }
        else if (p2.Item2 > p1.Item2) {
            return 3;
        }
        else {
            return 4;
        }
    }

    public static int PositionDistance((int, int) p1, (int, int) p2) {
        return Math.Abs(p1.Item1 - p2.Item1) + Math.Abs(p1.Item2 - p2.Item2);
    }

    public static int PositionToIndex(int size, (int, int) position) {
        return position.Item1 + position.Item2 * size;
    }

    /// <summary>
    /// The two sorts leave the pair ordered by row, with ties ordered by column, so either argument
    /// order gives the same key. Example: (1,2),(3,1) and (3,1),(1,2) both give "[3,1]-[1,2]".
    /// </summary>
    public static string PositionsToStringForKey((int, int) p1, (int, int) p2) {
        GameUtil.SortPosition(ref p1, ref p2);
        return string.Format("[{0},{1}]-[{2},{3}]", p1.Item1, p1.Item2, p2.Item1, p2.Item2);
    }

    public static void SortPosition(ref (int, int) p1, ref (int, int) p2) {
        GameUtil.SortPositionX(ref p1, ref p2);
        GameUtil.SortPositionY(ref p1, ref p2);
    }

    public static void SortPositionX(ref (int, int) p1, ref (int, int) p2) {
        if (p1.Item1 > p2.Item1) {
            GameUtil.SwapPositions(ref p1, ref p2);
        }
    }

    public static void SortPositionY(ref (int, int) p1, ref (int, int) p2) {
        if (p1.Item2 > p2.Item2) {
            GameUtil.SwapPositions(ref p1, ref p2);
        }
    }

    public static void SwapPositions(ref (int, int) p1, ref (int, int) p2) {
        (int, int) temp = p1;
        p1.Item1 = p2.Item1;
        p1.Item2 = p2.Item2;
        p2.Item1 = temp.Item1;
        p2.Item2 = temp.Item2;
    }

    /// <summary>
    /// An empty collection returns default; otherwise the items are copied to an array and one is
    /// picked at random.
    /// </summary>
    public static T RandomCollection<T>(ICollection<T> collection) {
        if (collection.Count == 0) {
            return default;
        }
        T[] tArray = new T[collection.Count];
        collection.CopyTo(tArray, 0);

        return tArray[Random.Next(0, tArray.Length)];
    }

    public static int rayIndex = -1;
}
