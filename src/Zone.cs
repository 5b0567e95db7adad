/// <summary>
/// Part of the board a gravity move is kept inside; Default means the whole board.
/// </summary>
public enum Zone
{
    Default,
    LeftUp,
    RightUp,
    LeftDown,
    RightDown,
    Left,
    Right,
    Up,
    Down
}
