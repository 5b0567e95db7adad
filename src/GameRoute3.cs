/*
 * Searches for three-segment links between two cells, using one walker per direction. Each walker
 * moves a step index outward one line at a time. At each step, Run checks that the two bend cells
 * and the straight segment between them are empty, and on success fills the GameRouter with both
 * end positions and the two bends. Item1 of a position is passed as the column to
 * CheckEmptyColumn, and Item2 as the row to CheckEmptyRow. A step of -1 ends a walk.
 */
using UnityEngine;

/// <summary>
/// Shared endpoints for the walkers; the base Next and Run report nothing found.
/// </summary>
class GameRoute3Iterator {
    protected GameBoard board;
    protected GameCell from;
    protected GameCell to;

    public GameRoute3Iterator(GameBoard board, GameCell from, GameCell to) {
        this.board = board;
        this.from = from;
        this.to = to;
    }

    public virtual bool Next() {
        return false;
    }

    public virtual bool Run(GameRouter router) {
        return false;
    }

    /// <summary>
    /// Constructors call this to put the endpoints in the order their walk needs.
    /// </summary>
    public void Swap() {
        GameCell c = this.from;
        this.from = this.to;
        this.to = c;
    }

    public void Clear() {
        this.board = null;
        this.from = null;
        this.to = null;
    }
}

/// <summary>
/// Walks step downward from to.Item2: from is swapped to be the cell with the larger Item2, and the
/// walk starts only if from's column is empty down to to.Item2 - 1; Next lowers step until it is
/// negative, so starting at 2 it yields 1, 0 and -1 before returning false.
/// </summary>
class GameRoute3Iterator1 : GameRoute3Iterator {
    int step;

    public GameRoute3Iterator1(GameBoard board, GameCell from, GameCell to) : base(board, from, to) {
        if (from.position.Item2 < to.position.Item2) Swap();
        this.step = board.CheckEmptyColumn(this.from.position.Item1, this.from.position.Item2, this.to.position.Item2 - 1) ? this.to.position.Item2 : -1;
    }

    public override bool Next() {
        if (step < 0) return false;
        step--;
        return true;
    }

    /// <summary>
    /// A filled bend cell also blocks every later step, so it ends the walk with -1; a filled
    /// connecting row only skips this step.
    /// </summary>
    public override bool Run(GameRouter router) {
        if (!board.CheckEmptyCell((from.position.Item1, step))) {
            step = -1;
            return false;
        }
        if (!board.CheckEmptyCell((to.position.Item1, step))) {
            step = -1;
            return false;
        }
        if (!board.CheckEmptyRow(step, from.position.Item1, to.position.Item1))
            return false;

        router.from = from.position;
        router.to = to.position;
        // Bends are joined in path order, from's bend first and then to's.
        router.Join((from.position.Item1, step));
        router.Join((to.position.Item1, step));
        return true;
    }
}

/// <summary>
/// Same walk along the other axis: from has the smaller Item1, its row must be empty up to to.Item1
/// + 1, and step grows from to.Item1.
/// </summary>
class GameRoute3Iterator2 : GameRoute3Iterator {
    int step;

    public GameRoute3Iterator2(GameBoard board, GameCell from, GameCell to) : base(board, from, to) {
        if (from.position.Item1 > to.position.Item1) Swap();
        this.step = board.CheckEmptyRow(this.from.position.Item2, this.from.position.Item1, this.to.position.Item1 + 1) ? this.to.position.Item1 : -1;
    }

    public override bool Next() {
        if (step < 0) return false;
        step++;
        return true;
    }

    public override bool Run(GameRouter router) {
        if (!board.CheckEmptyCell((step, from.position.Item2))) {
            step = -1;
            return false;
        }
        if (!board.CheckEmptyCell((step, to.position.Item2))) {
            step = -1;
            return false;
        }
        if (!board.CheckEmptyColumn(step, from.position.Item2, to.position.Item2))
            return false;

        router.from = from.position;
        router.to = to.position;
        router.Join((step, from.position.Item2));
        router.Join((step, to.position.Item2));
        return true;
    }
}

/// <summary>
/// Like the first walker, but from has the smaller Item2 and step grows from to.Item2.
/// </summary>
class GameRoute3Iterator3 : GameRoute3Iterator {
    int step;

    public GameRoute3Iterator3(GameBoard board, GameCell from, GameCell to) : base(board, from, to) {
        if (from.position.Item2 > to.position.Item2) Swap();
        this.step = board.CheckEmptyColumn(this.from.position.Item1, this.from.position.Item2, this.to.position.Item2 + 1) ? this.to.position.Item2 : -1;
    }

    public override bool Next() {
        if (step < 0) return false;
        step++;
        return true;
    }

    public override bool Run(GameRouter router) {
        if (!board.CheckEmptyCell((from.position.Item1, step))) {
            step = -1;
            return false;
        }
        if (!board.CheckEmptyCell((to.position.Item1, step))) {
            step = -1;
            return false;
        }
        if (!board.CheckEmptyRow(step, from.position.Item1, to.position.Item1))
            return false;

        router.from = from.position;
        router.to = to.position;
        router.Join((from.position.Item1, step));
        router.Join((to.position.Item1, step));
        return true;
    }
}

/// <summary>
/// Like the second walker, but from has the larger Item1 and step falls from to.Item1.
/// </summary>
class GameRoute3Iterator4 : GameRoute3Iterator {
    int step;

    public GameRoute3Iterator4(GameBoard board, GameCell from, GameCell to) : base(board, from, to) {
        if (from.position.Item1 < to.position.Item1) Swap();
        this.step = board.CheckEmptyRow(this.from.position.Item2, this.from.position.Item1, this.to.position.Item1 - 1) ? this.to.position.Item1 : -1;
    }

    public override bool Next() {
        if (step < 0) return false;
        step--;
        return true;
    }

    public override bool Run(GameRouter router) {
        if (!board.CheckEmptyCell((step, from.position.Item2))) {
            step = -1;
            return false;
        }
        if (!board.CheckEmptyCell((step, to.position.Item2))) {
            step = -1;
            return false;
        }
        if (!board.CheckEmptyColumn(step, from.position.Item2, to.position.Item2))
            return false;

        router.from = from.position;
        router.to = to.position;
        router.Join((step, from.position.Item2));
        router.Join((step, to.position.Item2));
        return true;
    }
}
