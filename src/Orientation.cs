/// <summary>
/// Gravity direction; a stage's gravity values are cast to it: 1 up, 2 right, 3 down, 4 left.
/// </summary>
public enum Orientation
{
    Center = 0,
    Up = 1,
    Right = 2,
    Down = 3,
    Left = 4
}
