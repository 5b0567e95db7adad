/// <summary>
/// Holds a private item id and count and exposes neither.
/// </summary>
public class GameItemData
{
    int id;
    int count;
}
