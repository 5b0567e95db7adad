using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System;

public class RandomFlipPlay : MonoBehaviour
{
    private GameBoard board;
    private bool isFlipping;
    private float intervalTime;
    private int curIndex;
    // 浮点增量
    private float countTime;
    // 专属容器array
    private List<int> cellIndexList = new List<int>();
    // 空闲容器list
    private List<GameCell> emptyCellList = new List<GameCell>();

    public void Show(GameBoard gameBoard)
    {
        // Stages with no flips never start the timer.
        if (GameData.instance.stage.flipCount <= 0) return;
        board = gameBoard;
        isFlipping = true;
        // Batches are spread evenly over the stage time. Example: time 60 and flipCount 3 give 15
        // s, with batches at 15, 30 and 45 s.
        intervalTime = (float)GameData.instance.time / ((float)GameData.instance.stage.flipCount + 1);
        curIndex = 1;
        countTime = 0;
    }

    /// <summary>
    /// 结束
    /// </summary>
    public void Result()
    {
        isFlipping = false;
    }

    void Update()
    {
        if (isFlipping)
        {
            countTime += Time.deltaTime;
            // Thresholds count from the start, so one long frame fires one batch and later frames
            // catch up.
            if (countTime >= intervalTime * curIndex)
            {
                ShowFlipCells(curIndex - 1);
                curIndex += 1;
            }
        }
    }

    /// <summary>
    /// 每间隔关卡指定时间刷新特定批次
    /// </summary>
    private void ShowFlipCells(int curIndex)
    {
        // Stops once flipCount batches have been shown.
        if (curIndex >= GameData.instance.stage.flipCount)
        {
            isFlipping = false;
            return;
        }
        cellIndexList.Clear();
        bool isFormer = false;
        // 最多五次重试生成个数
        for (int i = 0; i < 5; i++)
        {
            isFormer = !isFormer;
            int[] arr1 = GetEmptyCellIndexArray(isFormer);
            if (arr1.Length == 0)
            {
                break;
            }
            int index0 = GetRandomIndex(arr1);

            // index 有重合则重新选择
            if (!IsContainIndex(index0))
            {
                GameCell cell = emptyCellList.Find((GameCell x) => {
                    return x.index == index0;

                });
                // 假如图钉数已经大于flip数组长度，那么取最后一个数字
                int len = GameData.instance.stage.elements.Length;
                // The batch index selects the element value, and batches past the end of elements
                // reuse the last one.
                int value = len > curIndex ? GameData.instance.stage.elements[curIndex] : GameData.instance.stage.elements[len - 1];
                board.SetCell(index0, value);
                cell.Show(board, index0, value);
                board.PlayCellTween(cell);

            }
            // 假如大于两个，则能执行消除、
            if (cellIndexList.Count >= 2)
            {
                // Routes runs once both cells of the batch are filled; with fewer than two empty
                // cells the batch fills none.
                board.Routes();
                break;
            }

        }

    }



    private bool IsContainIndex(int index)
    {
        for (int i = 0; i < cellIndexList.Count; i++)
        {
            if(index!=0 && cellIndexList[i] == index)
            {
                return true;
            }
        }
        // A new index is recorded as soon as it is checked.
        cellIndexList.Add(index);
        return false;
    }

    // isFormer true 首部分数组 false 尾部分数组
    private int[] GetEmptyCellIndexArray(bool isFormer)
    {
        var boardCells = board.GetNotBoarderCells();
        int sum = 0;
        List<int> list = new List<int>();
        // 刷新空闲数组
        emptyCellList.Clear();
        for (int i = 0; i < boardCells.Count; i++)
        {
            // Cells this batch has already picked still count, so the halves stay the same.
            if (boardCells[i].empty || cellIndexList.Contains(boardCells[i].index))
            {
                sum++;
                list.Add(boardCells[i].index);
                emptyCellList.Add(boardCells[i]);
            }
        }
        // Halves round down. Example: 5 cells give indices 0–1 for the first half and 2–3
        // for the second, so the fifth is never chosen. Fewer than 2 cells give an empty
        // array.
        int[] arr = new int[sum / 2];

        int start = isFormer ? 0 : sum / 2;
        for (int i = start; i < list.Count / 2 + start; i++)
        {
            arr[i - start] = (list[i]);
        }
        return arr;
    }

    /// <summary>
    /// 随机下标
    /// </summary>
    private int GetRandomIndex(int[] arry)
    {
        int temp = new System.Random().Next(arry.Length); ;
        return arry[temp];
    }
}
