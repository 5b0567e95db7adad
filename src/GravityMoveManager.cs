/*
 * Slides board pieces under gravity as stepwise animations. MoveKinds reads the stage's gravity
 * array, splits the cells into quadrants or halves when the gravity calls for it, and starts one
 * SingleMove per group through StartMove. Each SingleMove sorts its cells along the current
 * direction, slides every piece one cell wherever the target is empty, off the border and inside
 * its zone, and reschedules itself through board.StartNextMove until a step moves nothing; then it
 * takes its next direction. After its last direction it resets the board's rotation and runs
 * board.Routes, and isMoving stays true while any group is still running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System;

public class GravityMoveManager
{
    // 单例
    static GravityMoveManager instance;
    /// <summary>
    /// Created lazily on first access; board and game stay null until MoveKinds first sets them.
    /// </summary>
    public static GravityMoveManager Instance
    { 
        get 
        {
            if (instance == null)
            {
                instance = new GravityMoveManager();
            }
            return instance;
        }
    }
    /// <summary>
    /// Delay in seconds between steps, passed to board.StartNextMove; it equals the 0.15 s slide
    /// tween that DoMove uses.
    /// </summary>
    const float OneStepTime = 0.15f;

    //是否正在移动
    public bool isMoving 
    { 
        get 
        {
            // Only groups from the latest MoveKinds count, since that call clears movingList; an
            // empty list reads as not moving.
            for (int i = 0; i < movingList.Count; i++) 
            {
                if (movingList[i].isMoving) 
                {
                    return true;
                }
            }
            return false;
        } 
    }
    List<SingleMove> movingList = new List<SingleMove>();

    public GameBoard board;
    public Game game;

    //按区域筛选cell ,0~width+1,列数的编号,从左上开始
    public List<GameCell> GetZoneCells(int width, int height,List<GameCell> allCells , Zone zoneIndex) 
    {

        // Indices run row by row over a (width+2)×(height+2) grid that has a one-cell border, so
        // index % (width+2) is the column. Columns up to (width+1)/2 are left, and rows below
        // (height+3)/2 are up. Example: width 6 and height 5 give 8 columns and 7 rows: columns
        // 0–3 are left and 4–7 right; (5+3)/2 = 4, so indices below 4×8 = 32 (rows 0–3) are up and
        // rows 4–6 are down.
        List<GameCell> re = new List<GameCell>();

        // Sorts the caller's list in place by index.
        allCells.Sort((a, b) => a.index.CompareTo(b.index));


        // Every cell falls on one side of each split, so the four quadrants never overlap, and
        // neither do the two halves of a pair; a zone without a case here returns an empty list.
        switch (zoneIndex) 
        {
               case Zone.LeftUp:
                for (int i = 0; i < allCells.Count; i++) {

                    if ((allCells[i].index % (width + 2)) <= Mathf.Floor((width+2-1)/2) && allCells[i].index < Mathf.Floor((height+2 + 1) / 2) * (width + 2))
                    {
                        re.Add(allCells[i]);
                    }

                    
                }
                break;
            case Zone.RightUp:
                for (int i = 0; i < allCells.Count; i++)
                {

                    if ((allCells[i].index % (width + 2)) > Mathf.Floor((width + 2 - 1) / 2) && allCells[i].index < Mathf.Floor((height + 2 + 1) / 2) * (width + 2))
                    {
                        re.Add(allCells[i]);
                    }
                }
                break;
            case Zone.LeftDown:
                for (int i = 0; i < allCells.Count; i++)
                {

                    if ((allCells[i].index % (width + 2)) <= Mathf.Floor((width + 2 - 1) / 2) && allCells[i].index >= Mathf.Floor((height + 2 + 1) / 2) * (width + 2))
                    {
                        re.Add(allCells[i]);
                    }
                }
                break;
            case Zone.RightDown:
                for (int i = 0; i < allCells.Count; i++)
                {

                    if ((allCells[i].index % (width + 2)) > Mathf.Floor((width + 2 - 1) / 2) && allCells[i].index >= Mathf.Floor((height + 2 + 1) / 2) * (width + 2))
                    {
                        re.Add(allCells[i]);
                    }
                }
                break;
            case Zone.Left:
                for (int i = 0; i < allCells.Count; i++)
                {

                    if ((allCells[i].index % (width + 2)) <= Mathf.Floor((width + 2 - 1) / 2))
                    {
                        re.Add(allCells[i]);
                    }
                }
                break;
            case Zone.Right:
                for (int i = 0; i < allCells.Count; i++)
                {

                    if ((allCells[i].index % (width + 2)) > Mathf.Floor((width+2-1)/2) )
                    {
                        re.Add(allCells[i]);
                    }
                }
                break;
            case Zone.Up:
                for (int i = 0; i < allCells.Count; i++)
                {

                    if (allCells[i].index < Mathf.Floor((height+2 + 1) / 2) * (width + 2))
                    {
                        re.Add(allCells[i]);
                    }
                }
                break;
            case Zone.Down:
                for (int i = 0; i < allCells.Count; i++)
                {

                    if ( allCells[i].index >= Mathf.Floor((height + 2 + 1) / 2) * (width + 2))
                    {
                        re.Add(allCells[i]);
                    }
                }
                break;

        }

        return re;
    }



    //移动棋盘
    public void MoveKinds(List<GameCell> allCells, GameBoard Board, Game Game)
    {
        board = Board;
        game = Game;

        // Dropping the previous groups keeps isMoving tied to this call's moves only.
        movingList.Clear(); 

        
         var width = GameData.instance.stage.width;
         var height = GameData.instance.stage.height;
         int[] gravity = GameData.instance.stage.gravity;

        

        // Any gravity entry calls SelectOff(true), even for the counts and pairs below that start
        // no move.
        if (gravity.Count() > 0)
        {
            game.SelectOff(true);
        }

        if (gravity.Count() == 1)
        {
            // A single 0 gives each quadrant its own two-direction sequence and passes its zone,
            // so isCenterBoard keeps every piece inside its quadrant.
            if (gravity[0] == 0)
            {
                //按1-3分区域单向移动
                var  allCellsLeftUp = GetZoneCells(width, height, allCells, Zone.LeftUp);
                    StartMove(allCellsLeftUp, new int[] { 2, 3 }, board, Zone.LeftUp);

                var allCellsRightUp = GetZoneCells(width, height, allCells, Zone.RightUp);
                StartMove(allCellsRightUp, new int[] { 4, 3 }, board, Zone.RightUp);

                var allCellsLeftDown = GetZoneCells(width, height, allCells, Zone.LeftDown);
                 StartMove(allCellsLeftDown, new int[] { 2, 1 }, board, Zone.LeftDown);

                var allCellsRightDown = GetZoneCells(width, height, allCells, Zone.RightDown);
                 StartMove(allCellsRightDown, new int[] { 4, 1 }, board, Zone.RightDown);
            }
            else
            {
                // Any other single value moves the whole board in one direction; SingleMove.Move
                // casts it straight to Orientation.
                StartMove(allCells, gravity, board, Zone.Default);
            }
            
        }
        else if (gravity.Count() == 2)
        {
            // Opposite pairs split the board into halves that move in opposite directions; the
            // order within the pair does not matter, and with Zone.Default a piece may cross the
            // halfway line.
            if ((gravity[0] == 3 && gravity[1] == 1) || (gravity[0] == 1 && gravity[1] == 3))
            {
                var allCellsUp = GetZoneCells(width, height, allCells, Zone.Up);
                StartMove(allCellsUp, new int[] { 1 }, board,Zone.Default);

                var allCellsDown = GetZoneCells(width, height, allCells, Zone.Down);
                StartMove(allCellsDown, new int[] { 3 }, board, Zone.Default);
            }
            else if ((gravity[0] == 4 && gravity[1] == 2) || (gravity[0] == 2 && gravity[1] == 4))
            {
                var allCellsLeft = GetZoneCells(width, height, allCells, Zone.Left);
                StartMove(allCellsLeft, new int[] { 4 }, board,Zone.Default);

                var allCellsRight = GetZoneCells(width, height, allCells, Zone.Right);
                StartMove(allCellsRight, new int[] { 2 }, board, Zone.Default);
      
            }
            else if ((gravity[0] == 1 && gravity[1] == 4) || (gravity[0] == 4 && gravity[1] == 1))
            {
                // Adjacent pairs move the whole board through a fixed two-step sequence, the same
                // whichever order the stage lists the pair in.
                StartMove(allCells, new int[] { 4, 1 }, board,Zone.Default);
            }
            else if ((gravity[0] == 1 && gravity[1] == 2) || (gravity[0] == 2 && gravity[1] == 1))
            {
                StartMove(allCells, new int[] { 2, 1 }, board, Zone.Default);
            }
            else if ((gravity[0] == 3 && gravity[1] == 2) || (gravity[0] == 2 && gravity[1] == 3))
            {
                StartMove(allCells, new int[] { 2, 3 }, board, Zone.Default);
            }
            else if ((gravity[0] == 3 && gravity[1] == 4) || (gravity[0] == 4 && gravity[1] == 3))
            {
                StartMove(allCells, new int[] { 4, 3 }, board, Zone.Default);
            }

        }

        else if (gravity.Count() == 4)
        {
            // Four entries split the board into quadrants whatever their values are; unlike the
            // single-0 case the zone is Default, so pieces are not held inside their quadrant.
            // Three entries, more than four, or an unlisted pair start no move.
            var allCellsLeftUp = GetZoneCells(width, height, allCells, Zone.LeftUp);
            StartMove(allCellsLeftUp, new int[] { 4,  1}, board,Zone.Default);

            var allCellsRightUp = GetZoneCells(width, height, allCells, Zone.RightUp);
            StartMove(allCellsRightUp, new int[] { 2,  1 }, board, Zone.Default);

            var allCellsLeftDown = GetZoneCells(width, height, allCells, Zone.LeftDown);
            StartMove(allCellsLeftDown, new int[] { 4,  3 }, board, Zone.Default);

            var allCellsRightDown = GetZoneCells(width, height, allCells, Zone.RightDown);
            StartMove(allCellsRightDown, new int[] { 2,  3 }, board, Zone.Default);
        }
    }


    public void StartMove(List<GameCell> list, int[] moveOrient, GameBoard board, Zone zone = Zone.Default)
    {
        // Move runs the first step before the group is listed, but isMoving is set inside Move and
        // only a finished rotation tween clears it, so the group still counts as moving.
        SingleMove singleMove = new SingleMove();  
        singleMove.Move(list, moveOrient, board,zone);
        movingList.Add(singleMove);
    }


    public class SingleMove
    {
        public Orientation[] orientations;
        public bool isMoving;
        /// <summary>
        /// Position in orientations of the current direction; it advances only when a whole step
        /// moves nothing.
        /// </summary>
        int index;
        GameBoard board;
        Zone zone;
        public void Move(List<GameCell> cellList, int[] orients,GameBoard Board,Zone Zone = global::Zone.Default) 
        {
            board = Board;

            zone = Zone;

            isMoving = true;

            index = 0;

            // orients must hold at least one value, since the first step reads orientations[0].
            orientations = new Orientation[orients.Count()];
            for (int i = 0; i < orients.Count(); i++) 
            {
                orientations[i] = (Orientation)orients[i];
            }

            //第一次移动   
            CellMove(ref cellList, orientations[index]);

        }

        /// <summary>
        /// Runs one step: it sorts the tracked pieces, tries to move each one cell in the given
        /// direction, then either repeats the same direction or moves on to the next.
        /// </summary>
        void CellMove(ref List<GameCell> cellList,Orientation orientation) 
        {

            //重力 排方向排序
            SortList(ref cellList, orientation);

            // Matches the sorted list entry for entry: each slot holds the cell that now holds
            // that piece, the same cell if it stayed, or null for Center, for orientations without
            // a case, or for a piece of value 99; the next sort drops the nulls.
            List<GameCell> newList = new List<GameCell>();



            bool moveResult = false;
            //不可移动的cell带偏移  border,静止格子

            //每一个格子移动,在排序数组中移动
            for (int i = 0; i < cellList.Count; i++)
            {
                GameCell newCell = null;
                if (cellList[i] != null)//有格子时
                {
                    switch (orientation)
                    {
                        case Orientation.Center:
                            
                            break;
                        // board.IndexToPosition gives (x, y); Up targets y − 1, Down y + 1, Right
                        // x + 1 and Left x − 1.
                        case Orientation.Up:
                            //带偏移的下一格位置 ( 2 , 3 )
                           var  toPosUp = (board.IndexToPosition(cellList[i].index).Item1,
                               board.IndexToPosition(cellList[i].index).Item2 -1 );

                            if (DoMove(cellList[i], toPosUp, ref newCell))
                            {
                                moveResult = true;
                            }
                            break;
                        case Orientation.Right:
                           var  toPosRight = (board.IndexToPosition(cellList[i].index).Item1 + 1,
                               board.IndexToPosition(cellList[i].index).Item2);

                            if (DoMove(cellList[i], toPosRight, ref newCell))
                            {
                                moveResult = true;
                            }
                            break;
                        case Orientation.Down:
                           var toPosDown = (board.IndexToPosition(cellList[i].index).Item1,
                                board.IndexToPosition(cellList[i].index).Item2 + 1);
                            if (DoMove(cellList[i], toPosDown, ref newCell))
                            {
                                moveResult = true;
                            }
                            break;
                        case Orientation.Left:
                           var toPosLeft = (board.IndexToPosition(cellList[i].index).Item1 - 1,
                                board.IndexToPosition(cellList[i].index).Item2);
                            if (DoMove(cellList[i], toPosLeft, ref newCell))
                            {
                                moveResult = true;
                            }
                            break;
                        default:
                            break;
                    }

                }
                newList.Add(newCell);
            }

            // The tracked list now follows the pieces to their new cells, so the next step starts
            // from where they landed.
            cellList = newList;

            // A step that moved anything repeats the same direction. Example: a piece three empty
            // cells from a blocker takes three moving steps plus one still step before the next
            // direction starts.
            if (moveResult)
            {
                WaitMove(cellList, orientation);
            }
            else 
            {
                index++;
                if (index >= orientations.Count())
                {

                    // After the last direction the board's rotation eases back to zero over 0.16
                    // s; isMoving clears and Routes runs only when that tween completes.
                    this.board.transform.DORotate(Vector3.zero, 0.16f, RotateMode.Fast).OnComplete(()=>
                    {
                        isMoving = false;
                        this.board.Routes();
                    });

                    
                }
                else
                {
                    // The next direction is also scheduled through WaitMove, so it starts one
                    // OneStepTime later with the pieces where the last step left them.
                    WaitMove(cellList, orientations[index]);

                }
            }
            
        }

        //将cell排序，重力方向小的在最前面
        void SortList(ref List<GameCell> cellList, Orientation orientation)
        {
            // Entries that are null or destroyed are dropped.
            List<GameCell> sortCellList = new List<GameCell>();
            // Pieces nearest the gravity side come first, so within one step a leading piece frees
            // its cell before the piece behind it checks that cell. Example: moving Down with
            // pieces in rows 3 and 4 over an empty row 5, the row 4 piece moves first, and the row
            // 3 piece can then take row 4 in the same step.
            switch (orientation)
            {
                // Up takes the top row first, whatever order an earlier step left.
                case Orientation.Up:
                    cellList = cellList.Where(c => c).OrderBy(c => c.index).ToList();
                    return;
                case Orientation.Right:

                    // Right scans columns from width+1 down to 0 and keeps the list order within
                    // each column.
                    for (int i = GameData.instance.stage.width + 2 - 1; i >= 0; i--)
                    {
                        for (int j = 0; j < cellList.Count; j++)
                        {
                            if (cellList[j] && (cellList[j].index % (GameData.instance.stage.width + 2) ) == i)
                            {

                                sortCellList.Add(cellList[j]);
                            }
                        }
                    }
                    break;
                case Orientation.Down:
                    // Down takes the bottom row first, whatever order an earlier step left.
                    cellList = cellList.Where(c => c).OrderByDescending(c => c.index).ToList();
                    return;
                case Orientation.Left:

                    // Left scans columns from 0 upward and keeps the list order within each
                    // column.
                    for (int i = 0; i < GameData.instance.stage.width + 2 - 1; i++)
                    {
                        for (int j = 0; j < cellList.Count; j++)
                        {
                            if (cellList[j] && (cellList[j].index % (GameData.instance.stage.width + 2) ) == i)
                            {

                                sortCellList.Add(cellList[j]);
                            }
                        }
                    }
                    break;
                // Center and orientations without a case keep nothing, so that step moves no piece
                // and the sequence goes on to the next direction.
                default:
                    break;
            }
            cellList = sortCellList;
        }


        bool DoMove(GameCell cell, (int x,int y) toPos, ref GameCell newCell)
        {
            // A piece whose value is 99 never moves; returning before newCell is set leaves its
            // entry null.
            if(cell.GetValue() == 99)
            {
                return false;
            }

            GameCell toCell = board.GetCell(board.PositionToIndex(toPos));
            // A move needs an empty target that is not on the border ring and, for a quadrant
            // group, lies inside that quadrant.
            if (toCell.empty && !isBorder(toCell) && !isCenterBoard(toCell))
            {
                // The GameCell objects stay where they are and only values move: the source takes
                // the target's value, the target shows the moving value, and the target's
                // transform is placed at the source and tweened back to its own position over 0.15
                // s, so the piece appears to slide.
                int fromValue = cell.GetValue();
                Vector3 currentCellPos = toCell.transform.position;
                cell.SetValue(toCell.GetValue());
                toCell.Show(board,toCell.index, fromValue);
                toCell.transform.position = cell.transform.position;
                toCell.transform.DOMove(currentCellPos, 0.15f);
                newCell = toCell;
                return true;
            }


            // A blocked piece stays tracked under its own cell, so later steps try it again.
            newCell = cell;
            return false;
        }

        bool isBorder(GameCell cell) 
        {
            var width = GameData.instance.stage.width;
            var height = GameData.instance.stage.height;
            // Border cells are in column 0 or column width+1, have an index up to width+2, or
            // start at (width+2)×(height+1). Example: width 6 and height 5 mark columns 0 and 7,
            // indices 0–8 and indices from 48.
            if (cell.index % (width + 2) == 0 || cell.index % (width+2) == width + 2-1 || cell.index <= (width + 2) || cell.index >= (width + 2) * (height + 2 - 1)) {
                return true;
            }
            return  false;
        }

        bool isCenterBoard(GameCell cell)
        {
            var width = GameData.instance.stage.width;
            var height = GameData.instance.stage.height;

            // For a quadrant group this returns true when the target lies outside that quadrant,
            // using the same split as GetZoneCells; any other zone never blocks.
            if (zone != Zone.Default)
            //不是全方位移动
            {
                switch (zone)
                {
                    case Zone.LeftUp:
                        if ((cell.index % (width + 2)) >Mathf.Floor((width+2-1)/2) || cell.index >= Mathf.Floor((height+2 + 1) / 2) * (width + 2) )
                        {
                            return true;
                        }
                        break;
                    case Zone.RightUp:
                        if ((cell.index % (width + 2)) <= Mathf.Floor((width + 2 - 1) / 2) || cell.index >= Mathf.Floor((height + 2 + 1) / 2) * (width + 2) )
                        {
                            return true;
                        }
                        break;
                    case Zone.LeftDown:
                        if ((cell.index % (width + 2)) > Mathf.Floor((width + 2 - 1) / 2) || (cell.index < Mathf.Floor((height + 2 + 1) / 2) * (width + 2) ))
                        {
                            return true;
                        }
                        break;
                    case Zone.RightDown:
                        if ((cell.index % (width + 2)) <= Mathf.Floor((width + 2 - 1) / 2) || cell.index < Mathf.Floor((height + 2 + 1) / 2) * (width + 2))
                        {
                            return true;
                        }
                        break;

                }
            }
            

            return false;
        }


        void WaitMove(List<GameCell> cellList, Orientation orientation , float time = GravityMoveManager.OneStepTime)
        {

            // The delay and callback go to board.StartNextMove; the closure carries the tracked
            // list into the next CellMove, whose ref parameter updates the captured copy.
            board.StartNextMove(time, new Action(() =>
            {
                CellMove(ref cellList, orientation);
            }));
        }
    }
}
