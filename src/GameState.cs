/// <summary>
/// State of the current level; Unknown is the default before Show.
/// </summary>
public enum GameState
{
    Unknown,
    Playing,
    Resulted
}
