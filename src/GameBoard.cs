/*
 * Maintains a pair-matching tile grid padded with a one-cell empty ring, places each stage's tiles
 * and precomputes every legal link between same-valued tiles. Show builds the grid, then calls
 * Layout, PlayAnim and Routes in that order. Connect and the shuffle methods rely on routers being
 * rebuilt by Routes after each change to cell values. Route1 and Route2 look for paths made of two
 * parallel legs joined by one crossing segment, and Route3 falls back to four iterator objects.
 * Taps on cells are forwarded to the board's handler, and all stage data is read from
 * GameData.instance.stage.
 */
using System;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameBoard : MonoBehaviour
{
    public const int BORDER = 1;
    public GameObject cellPrefab;
    public int cellWidth;
    public int cellHeight;
    /// <summary>
    /// Gap in layout units between neighbouring cells; CreateCell steps cells by cellWidth +
    /// cellSpan horizontally and by cellHeight + cellSpan vertically.
    /// </summary>
    public int cellSpan;

    /// <summary>
    /// Padded grid width, which is the stage width plus the two ring columns. It is also the row
    /// stride for every index and position conversion.
    /// </summary>
    public int width { get; private set; }

    public int height { get; private set; }

    public (int, int) size
    {
        get { return (width, height); }
    }


    /// <summary>
    /// Stage size without the ring.
    /// </summary>
    public int contentWidth { get; private set; }
    
    public int contentHeight { get; private set; }
    
    public (int, int) contentSize
    {
        get { return (contentWidth, contentHeight); }
    }

    /// <summary>
    /// Count of non-empty cells written through SetCell. Blocks set directly with SetValue in
    /// LayoutBlocks are not counted, and Layout resets this to zero first.
    /// </summary>
    public int remain { get; private set; }

    public List<GameCell> cells { get; private set; }

    /// <summary>
    /// Every currently legal link, keyed by the router's ToStringForKey string. Routes rebuilds it
    /// from scratch; TryRoute, GetGuideCells and LogDebug only read it.
    /// </summary>
    public Dictionary<string, GameRouter> routers { get; private set; }

    /// <summary>
    /// Receives every tap forwarded by OnCell; while it is null, taps are ignored.
    /// </summary>
    public Action<GameCell> handler { get; set; }
    
    /// <summary>
    /// Cells queued for the pop-in animation. SetCell appends any cell given a non-zero value, and
    /// PlayAnim replaces the contents with all non-empty cells grouped by value.
    /// </summary>
    [HideInInspector]
    public List<GameCell> showCellList = new List<GameCell>();
    
    public (int, int) IndexToPosition(int index)
    {
        return GameUtil.IndexToPosition(width, index);
    }

    public int PositionToIndex((int, int) position)
    {
        return GameUtil.PositionToIndex(width, position);
    }
    
    /// <summary>
    /// Index of column index in row. With the default 0 it is the row's first cell, which
    /// CheckEmptyRow then offsets by the column.
    /// </summary>
    public int RowToIndex(int row, int index = 0)
    {
        return PositionToIndex((index, row));
    }

    public int ColumnToIndex(int column, int index = 0)
    {
        return PositionToIndex((column, index));
    }
    
    public GameCell CreateCell(int index, int value = 0)
    {
        return CreateCell(IndexToPosition(index), value);
    }
    
    /// <summary>
    /// The x formula centres the grid: cellWidth 100, cellSpan 10 and width 5 put column 0 at 0 -
    /// 110*4/2 = -220 and column 4 at 440 - 220 = 220. The y value runs downward from cellHeight/2
    /// - 20. Insert at index acts as an append because Show creates cells in ascending index order.
    /// The cell's handler is wired to OnCell so its taps reach the board.
    /// </summary>
    public GameCell CreateCell((int, int) position, int value = 0)
    {
        var index = PositionToIndex(position);
        var cellObj = Instantiate(cellPrefab);    
        var cell = cellObj.GetComponent<GameCell>();
        cell.GetComponent<RectTransform>().SetParent(transform, false);
        cell.GetComponent<RectTransform>().anchoredPosition = new Vector3((cellWidth + cellSpan) * position.Item1 - (cellWidth + cellSpan) * (width - 1) / 2, 
            -(cellHeight + cellSpan) * position.Item2 + (cellHeight) / 2 - 20, 0);
        cell.Show(this, index, value);
        cells.Insert(index, cell);
        cell.handler = OnCell;
        return cell;
    }
    /// <summary>
    /// Keeps cells whose column is neither 0 nor width-1 and whose row is neither 0 nor height-1,
    /// that is, everything inside the padding ring.
    /// </summary>
    public List<GameCell> GetNotBoarderCells()
    {
        List<GameCell> temp = new List<GameCell>();
        for (int i = 0; i < cells.Count; i++)
        {
            if (cells[i].index % width != 0 && cells[i].index % width != width - 1
                && cells[i].index / width != 0 && cells[i].index / width != height - 1)
            {
                temp.Add(cells[i]);
            }
        }

        return temp;
    }
    /// <summary>
    /// Collects every non-empty cell in GroupCells order and collapses each one to scale zero, so
    /// none is visible before its turn. It then starts the staggered pop-in.
    /// </summary>
    public void PlayAnim(bool isNextPhase = false)
    {
        showCellList.Clear();
        foreach (var cellPair in this.GroupCells())
        {
            for (int i = 0; i < cellPair.Value.Count; i++)
            {
                showCellList.Add(cellPair.Value[i]);
            }
        }

        for (int i = 0; i < showCellList.Count; i++)
        {
            showCellList[i].transform.localScale = Vector3.zero;
        }

        StartCoroutine(GraduallyPlay(isNextPhase));
    }

    /// <summary>
    /// Skips the 1.2 s lead-in when a later stage is shown. It waits 0.02 s before cells 0, 3, 6…,
    /// 0.04 s before cells 1, 4, 7… and not at all before cells 2, 5, 8…. So each third cell starts
    /// together with the one before it, and every three cells take 0.06 s.
    /// </summary>
    public IEnumerator GraduallyPlay(bool isNextPhase = false)
    {
        if (!isNextPhase)
        {
            yield return new WaitForSeconds(1.2f);
        }

        for (int i = 0; i < showCellList.Count; i++)
        {
            if (i % 3 == 0)
            {
                yield return new WaitForSeconds(0.02f);
            }
            else if (i % 3 == 1)
            {
                yield return new WaitForSeconds(0.04f);
            }

            PlayCellTween(showCellList[i]);
        }
    }
    public void PlayCellTween(GameCell cell)
    {
        StartCoroutine(PlayCell(cell));
    }
    /// <summary>
    /// Kills tweens still running on the transform, then scales to 0.5 in 0.1 s, overshoots to 1.1
    /// in 0.3 s and settles at 1.0 in 0.2 s. Each wait matches the previous tween's duration, so
    /// every step begins as the last one ends.
    /// </summary>
    private IEnumerator PlayCell(GameCell cell)
    {
        cell.transform.DOKill(false);
        cell.transform.DOScale(0.5f, 0.1f);
        yield return new WaitForSeconds(0.1f);
        cell.transform.DOScale(1.1f, 0.3f);
        yield return new WaitForSeconds(0.3f);
        cell.transform.DOScale(1.0f, 0.2f);
    }
    public GameCell GetCell(int index)
    {
        return cells[index];
    }

    public GameCell GetCell((int, int) position)
    {
        return GetCell(PositionToIndex(position));
    }

    private int GroupCellsCount()
    {
        int count = 0;
        foreach (var v in GroupCells())
        {
            count += v.Value.Count;
        }

        return count;
    }
    /// <summary>
    /// Maps each non-empty value to its cells in ascending index order, creating the list when the
    /// first cell of that value is met. Blocks and other non-clickable values are grouped too;
    /// Routes filters them out.
    /// </summary>
    public Dictionary<int, List<GameCell>> GroupCells()
    {
        Dictionary<int, List<GameCell>> groups = new Dictionary<int, List<GameCell>>();
        for (var i = 0; i < cells.Count; ++i)
        {
            var cell = GetCell(i);
            if (cell.empty)
            {
                continue;
            }
            
            groups[cell.GetValue()] = groups.ContainsKey(cell.GetValue()) ? groups[cell.GetValue()] : new List<GameCell>();
            groups[cell.GetValue()].Add(cell);
        }

        return groups;
    }

    public List<GameCell> NeighborCells(GameCell cell)
    {
        return NeighborCells(cell.position);
    }

    public List<GameCell> NeighborCells(int index)
    {
        return NeighborCells(IndexToPosition(index));
    }

    /// <summary>
    /// Wraps the positions that GameUtil.NeighborPositions returns for this board size into their
    /// cells.
    /// </summary>
    public List<GameCell> NeighborCells((int, int) position)
    {
        return new List<GameCell>(GameUtil.NeighborPositions(width, height, position).Select(p => GetCell(p)));
    }

    public void OnCell(GameCell cell)
    {
        if (handler == null)
        {
            return;
        }
        handler(cell);
    }

    /// <summary>
    /// Keeps remain in step: one is subtracted if the cell held a value and one is added if it
    /// holds one afterwards. So 5→0 lowers remain by one, 0→5 raises it, and 5→7 leaves it
    /// unchanged. Returns the value the cell held before.
    /// </summary>
    public int SetCell(int index, int value)
    {
        var cell = GetCell(index);

        // remain
        remain -= (cell.empty ? 0 : 1);
        var temp = cell.SetValue(value);
        remain += (cell.empty ? 0 : 1);
        if (value != 0)
        {
            showCellList.Add(cell);
        }
        return temp;
    }

    public int SetCell((int, int) position, int value)
    {
        return SetCell(PositionToIndex(position), value);
    }

    /// <summary>
    /// The inner SetValue writes to's value into from and returns from's old value, which the outer
    /// call then writes into to. remain is not touched because the two values are only exchanged.
    /// </summary>
    public void SwapCell(int from, int to)
    {
        var fromCell = GetCell(from);
        var toCell = GetCell(to);
        toCell.SetValue(fromCell.SetValue(toCell.GetValue()));
    }

    public void SwapCell((int, int) from, (int, int) to)
    {
        SwapCell(PositionToIndex(from), PositionToIndex(to));
    }

    public GameRouter Connect(int from, int to)
    {
        return Connect(IndexToPosition(from), IndexToPosition(to));
    }
    
    /// <summary>
    /// Only pairs already found by the last Routes call can connect. On success both endpoints are
    /// emptied through SetCell, so remain drops by two, and all routes are rebuilt because emptied
    /// cells change which paths exist.
    /// </summary>
    public GameRouter Connect((int, int) from, (int, int) to)
    {
        var router = TryRoute(from, to);
        if (router == null)
        {
            return null;
        }

        SetCell(from, 0);
        SetCell(to, 0);

        Routes();
        return router;
    }
    
    /// <summary>
    /// True when every cell strictly between two positions on one row or one column is empty. The
    /// endpoints themselves are not checked, and positions that share neither row nor column give
    /// false.
    /// </summary>
    public bool CheckEmpty((int, int) from, (int, int) to)
    {
        if (from.Item2 == to.Item2)
        {
            return CheckEmptyRow(from.Item2, from.Item1, to.Item1);
        }
        else if (from.Item1 == to.Item1)
        {
            return CheckEmptyColumn(from.Item1, from.Item2, to.Item2);
        }

        return false;
    }
    
    public bool CheckEmptyCell(int index)
    {
        return GetCell(index).empty;
    }

    public bool CheckEmptyCell((int, int) position)
    {
        return GetCell(position).empty;
    }
    
    /// <summary>
    /// Orders the bounds and scans exclusive of both, stepping by 1 from the row's first index, so
    /// it relies on row-major indices. For example, row 2 with from 5 and to 1 swaps to 1..5 and
    /// checks columns 2, 3 and 4. Equal or adjacent columns return true without scanning.
    /// </summary>
    public bool CheckEmptyRow(int row, int from, int to)
    {
        if (from == to)
        {
            return true;
        }

        if (from > to)
        {
            var temp = from;
            from = to;
            to = temp;
        }
        var index = RowToIndex(row, 0);
        for (var i = from + 1; i < to; ++i) 
        {
            if (!cells[index + i].empty)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same as CheckEmptyRow, but it steps width indices per row down the column.
    /// </summary>
    public bool CheckEmptyColumn(int column,int from, int to)
    {
        if (from == to)
        {
            return true;
        }

        if (from > to)
        {
            var temp = from;
            from = to;
            to = temp;
        }
        var index = ColumnToIndex(column, 0);
        for (var i = from + 1; i < to; ++i) 
        {
            if (!cells[index + i * width].empty)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Places blocks first, then tile pairs, then layer counts, then masks. LayoutMask reads layers
    /// to avoid layered cells, so it must follow LayoutLayers. The arrays are cloned so the
    /// shuffles work on copies rather than on the stage data.
    /// </summary>
    public void Layout()
    {
        remain = 0;
        LayoutBlocks();
        Layout((int[])GameData.instance.stage.elements.Clone(), GameUtil.Shuffle((int[])GameData.instance.stage.shapePositions.Clone()));
        LayoutLayers();
        LayoutMask();
    }

    /// <summary>
    /// Writes each element into two consecutive shuffled shape positions, making a matching pair.
    /// If the elements run out before the shape is full, it reshuffles them and recurses from the
    /// current index. For example, elements [a,b] and 6 positions: a,a,b,b fill four, then the next
    /// call fills the last two with whichever element is now first and returns.
    /// </summary>
    private void Layout(int[] elements, int[] shape, int index = 0)
    {
        GameUtil.Shuffle(elements);
        foreach (var v in elements)
        {
            var value = v;
            SetCell(shape[index++], value);
            SetCell(shape[index++], value);
            if (index >= shape.Length)
            {
                return;
            }
        }

        Layout(elements, shape, index);
    }

    private void LayoutBlocks()
    {
        foreach (var block in GameData.instance.stage.blockPositions)
        {
            GetCell(block).SetValue(GameData.instance.stage.blockType);
        }
    }

    /// <summary>
    /// layerPositions and layerValues are parallel arrays: entry i sets the layer count on the cell
    /// at layerPositions[i].
    /// </summary>
    private void LayoutLayers()
    {
        for (int i = 0; i < GameData.instance.stage.layerPositions.Length; i++)
        {
            GetCell(GameData.instance.stage.layerPositions[i]).SetLayer(GameData.instance.stage.layerValues[i]);
        }
    }

    /// <summary>
    /// array holds the chosen indices, with 0 meaning "not yet chosen". That works because loaded
    /// shape positions sit inside the ring and are never index 0.
    /// </summary>
    private void LayoutMask()
    {
        int[] array = new int[GameData.instance.stage.maskCount];
        for (int i = 0; i < GameData.instance.stage.maskCount; i++)
        {
            ShowMask(i, array);
        }
    }

    /// <summary>
    /// Draws a random shape position and masks it only if it was not already chosen and has no
    /// layer. Otherwise slot k stays 0 and the method draws again recursively until a pick
    /// succeeds.
    /// </summary>
    private void ShowMask(int k, int[] array)
    {
        var randomShape = GetRandomNumber(GameData.instance.stage.shapePositions);
        var cell = GetCell(randomShape);
        if (!array.Contains(randomShape) && cell.GetLayer() == 0)
        {
            array[k] = randomShape;
            cell.SetMask(true);
        }

        if (array[k] == 0)
        {
            ShowMask(k, array);
        }
    }

    private int GetRandomNumber(int[] arry)
    {
        // The shared generator: new ones made within one clock tick would repeat the same pick.
        int number = GameUtil.Random.Next(arry.Length);
        return arry[number];
    }

    /// <summary>
    /// Tries the shapes in order and stops at the first success, so Route3 runs only when Route1
    /// and Route2 both fail. A null result means no link.
    /// </summary>
    public GameRouter Route(GameCell from, GameCell to)
    {
        GameRouter router = new GameRouter(from.position, to.position);
        if (!Route1(router, from, to) && !Route2(router, from, to) && !Route3(router, from, to))
        {
            return null;
        }

        return router;
    }

    /// <summary>
    /// Looks for a path down from's column, across one row, then along to's column. After ordering
    /// so that from has the smaller row, fromList holds from's row plus the empty rows below it in
    /// its column up to to's row. toList holds to's row plus the empty rows above it in to's
    /// column, reversed so both lists ascend. For example, from (1,2) and to (3,4) with column 1
    /// empty at rows 3–4 give [2,3,4], and column 3 empty at row 3 gives [3,4].
    /// </summary>
    private bool Route1(GameRouter router, GameCell from, GameCell to)
    {
        if (from.position.Item2 > to.position.Item2)
        {
            var temp = from;
            from = to;
            to = temp;
        }

        List<int> fromList = new List<int>();
        List<int> toList = new List<int>();

        fromList.Add(from.position.Item2);
        toList.Add(to.position.Item2);
        for (var i = from.position.Item2 + 1; i <= to.position.Item2; ++i)
        {
            if (!CheckEmptyCell((from.position.Item1, i)))
            {
                break;
            }
            fromList.Add(i);
        }
        for (var i = to.position.Item2 - 1; i >= from.position.Item2; --i)
        {
            if (!CheckEmptyCell((to.position.Item1, i)))
            {
                break;
            }
            toList.Add(i);
        }
        toList.Reverse();

        // 逆向回溯求相交点
        while (fromList.Count > 0 && toList.Count > 0)
        {
            // Both lists ascend, so advancing whichever head is smaller visits common rows from
            // the smallest up, like a merge of sorted lists. In the example, 2 is dropped and the
            // lists meet at row 3.
            if (fromList[0] < toList[0])
            {
                fromList.RemoveAt(0);
                continue;
            }

            if (fromList[0] > toList[0])
            {
                toList.RemoveAt(0);
                continue;
            }

            // A common row whose crossing segment is blocked is removed from both lists before the
            // next candidate is tried.
            if (!CheckEmptyRow(fromList[0], from.position.Item1, to.position.Item1)) //fromList[0] == toList[0]
            {
                fromList.RemoveAt(0);
                toList.RemoveAt(0);
                continue;
            }

            // The two joins are the turning points; in the example they are (1,3) and (3,3). When
            // the common row is an endpoint's own row, the join coincides with that endpoint.
            router.from = from.position;
            router.to = to.position;
            router.Join((from.position.Item1, fromList[0]));
            router.Join((to.position.Item1, fromList[0]));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Mirror of Route1 with rows and columns swapped. The legs run along from's and to's rows,
    /// ordered so that from has the smaller column, and they are joined by an empty stretch of one
    /// column.
    /// </summary>
    private bool Route2(GameRouter router, GameCell from, GameCell to)
    {
        if (from.position.Item1 > to.position.Item1)
        {
            var temp = from;
            from = to;
            to = temp;
        }

        List<int> fromList = new List<int>();
        List<int> toList = new List<int>();

        // same row
        fromList.Add(from.position.Item1);
        toList.Add(to.position.Item1);
        for (var i = from.position.Item1 + 1; i <= to.position.Item1; ++i)
        {
            if (!CheckEmptyCell((i, from.position.Item2)))
            {
                break;
            }
            fromList.Add(i);
        }
        for (var i = to.position.Item1 - 1; i >= from.position.Item1; --i)
        {
            if (!CheckEmptyCell((i, to.position.Item2)))
            {
                break;
            }
            toList.Add(i);
        }
        toList.Reverse();

        // 逆向回溯求相交点
        while (fromList.Count > 0 && toList.Count > 0)
        {
            if (fromList[0] < toList[0])
            {
                fromList.RemoveAt(0);
                continue;
            }

            if (fromList[0] > toList[0])
            {
                toList.RemoveAt(0);
                continue;
            }

            if (!CheckEmptyColumn(fromList[0], from.position.Item2, to.position.Item2)) // fromList[0] == toList[0]
            {
                fromList.RemoveAt(0);
                toList.RemoveAt(0);
                continue;
            }

            router.from = from.position;
            router.to = to.position;
            router.Join((fromList[0], from.position.Item2));
            router.Join((fromList[0], to.position.Item2));
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Works through four iterators in turn, each turn advancing one of them by Next. An exhausted
    /// iterator is cleared and dropped, a candidate that Run accepts ends the search, and otherwise
    /// the iterator goes to the back of the queue. The search fails only after all four are
    /// exhausted.
    /// </summary>
    private bool Route3(GameRouter router, GameCell from, GameCell to)
    {
        var iterators = new Queue<GameRoute3Iterator>();
        iterators.Enqueue(new GameRoute3Iterator1(this, from, to));
        iterators.Enqueue(new GameRoute3Iterator2(this, from, to));
        iterators.Enqueue(new GameRoute3Iterator3(this, from, to));
        iterators.Enqueue(new GameRoute3Iterator4(this, from, to));
        while (iterators.Count > 0)
        {
            var iterator = iterators.Dequeue();
            if (!iterator.Next())
            {
                iterator.Clear();
                continue;
            }

            if (iterator.Run(router))
            {
                return true;
            }
            
            iterators.Enqueue(iterator);
        }

        return false;
    }

    /// <summary>
    /// Rebuilds routers from the current values, routing every unordered pair once within each
    /// group whose value is clickable. Layered cells are skipped unless at most two non-empty cells
    /// remain on the board, blocks included; in that case layers are ignored. The elapsed time is
    /// logged in milliseconds.
    /// </summary>
    public void Routes()
    {
        routers.Clear();
        var now = DateTime.Now;

        int count = GroupCellsCount();
        foreach (var cellPair in GroupCells())
        {
            if (cellPair.Value[0].clickable)
            {
                for (var from = 0; from < cellPair.Value.Count - 1; ++from)
                {
                    for (var to = from + 1; to < cellPair.Value.Count; ++to)
                    {
                        if (cellPair.Value[from].GetLayer() <= 0 && cellPair.Value[to].GetLayer() <= 0 || count <= 2)
                        {
                            var router = Route(cellPair.Value[from], cellPair.Value[to]);
                            if (router != null)
                            {
                                routers.Add(router.ToStringForKey(), router);
                            }
                        }
                    }
                }
            }
        }

        var span = DateTime.Now - now;
        Debug.Log($"Routes {span.TotalMilliseconds}ms");
    }

    /// <summary>
    /// Performs no path search and only reads routers, so it returns stale results if cells changed
    /// since the last Routes call.
    /// </summary>
    public GameRouter TryRoute((int, int) from, (int, int) to)
    {
        var key = GameUtil.PositionsToStringForKey(from, to);
        if (!routers.ContainsKey(key))
        {
            return null;
        }

        return routers[key];
    }

    /// <summary>
    /// Rotates values among the occupied shape positions by swapping the first occupied position
    /// with each later one. For example, values a,b,c become c,a,b. An index of 0 marks "not found
    /// yet", which works because loaded shape positions are never 0. If no route exists afterwards,
    /// ShuffleOnceAgain rotates once more and then hands over to ShuffleRecursion.
    /// </summary>
    public void Shuffle()
    {
        {
            // swap exists cell with every other
            int index = 0;
            foreach (var v in GameData.instance.stage.shapePositions)
            {
                if (!GetCell(v).empty)
                {
                    if (index == 0)
                    {
                        index = v;
                    }
                    SwapCell(index, v);
                }
            }

            Routes();
            ShuffleOnceAgain();
        }
    }

    private void ShuffleOnceAgain()
    {
        if (routers.Count == 0)
        {
            int index = 0;
            foreach (var v in GameData.instance.stage.shapePositions)
            {
                if (!GetCell(v).empty)
                {
                    if (index == 0)
                    {
                        index = v;
                    }
                    SwapCell(index, v);
                }
            }
            Routes();
            ShuffleRecursion();
        }
    }
    
    /// <summary>
    /// Swaps each occupied shape position with a random shape position, which may be empty. Routes
    /// are recomputed after each full pass, and passes repeat until at least one route exists.
    /// </summary>
    private void ShuffleRecursion()
    {
        if (routers.Count == 0)
        {
            foreach (var v in GameData.instance.stage.shapePositions)
            {
                if (!GetCell(v).empty)
                {
                    SwapCell(v, GameData.instance.stage.shapePositions[GameUtil.Random.Next(0, GameData.instance.stage.shapePositions.Length)]);
                }
            }
            Routes();
            ShuffleRecursion();
        }
    }

    /// <summary>
    /// Rebuilds the board for the current stage. It discards the old cells, creates width*height
    /// empty, inactive cells in index order, lays out the stage, plays the entry animation and
    /// computes routes. isNextPhase is true for any stage after the first in a multi-stage level,
    /// and it skips the animation's 1.2 s wait.
    /// </summary>
    public void Show(bool shuffle = true)
    {
        Clear();

        width = GameData.instance.stage.width + 2;
        height = GameData.instance.stage.height + 2;
        contentWidth = GameData.instance.stage.width;
        contentHeight = GameData.instance.stage.height;

        cells = new List<GameCell>();
        routers = new Dictionary<string, GameRouter>();

        for (var index = 0; index < width * height; ++index)
        {
            CreateCell(index);
        }
        Layout();
        var isNextPhase = GameData.instance.stages.Count() > 1 && GameData.instance.curStageIndex > 0;
        PlayAnim(isNextPhase);
        Routes();
    }

    public void Clear()
    {
        ClearCells();
        ClearRouters();
    }

    /// <summary>
    /// Destroys each cell's GameObject and drops the list. Until Show runs again, methods that read
    /// cells or routers throw on the null reference.
    /// </summary>
    private void ClearCells()
    {
        if (cells == null)
        {
            return;
        }

        foreach (var cell in cells)
        {
            cell.Clear();
        }
        cells.Clear();
        cells = null;
    }

    private void ClearRouters()
    {
        routers = null;
    }

    /// <summary>
    /// Prints the cell values, one board row per line, followed by every router key.
    /// </summary>
    public void LogDebug()
    {
        var builder = new System.Text.StringBuilder($"cells:");
        for (var i = 0; i < cells.Count; ++i)
        {
            if (i % width == 0)
            {
                builder.Append($"\n-");
            }

            builder.Append($"{cells[i].GetValue()}");
        }
        builder.Append($"\n routers:\n");
        foreach (var v in routers)
        {
            builder.Append($"-{v.Value.ToStringForKey()}\n");
        }
        Debug.Log(builder);
    }
    /// <summary>
    /// Runs callback after time seconds in a coroutine on this component; a null callback is
    /// skipped.
    /// </summary>
    public void StartNextMove(float time, System.Action callback)
    {
        StartCoroutine(WaitMove(time, callback));
    }
    public IEnumerator WaitMove(float time, System.Action callback)
    {
        yield return new WaitForSeconds(time);
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Returns the two endpoints of the router at position index in the dictionary's enumeration
    /// order, giving a pair of cells that can connect. index must be below routers.Count.
    /// </summary>
    public List<GameCell> GetGuideCells(int index)
    {
        var router = routers.Values.ToArray()[index];
        return new List<GameCell>
        {
            GetCell(router.from),
            GetCell(router.to)
        };
    }
}
