/// <summary>
/// Plain record of a mainland level's index and name, as returned by MainlandData's level loader.
/// </summary>
public class MainlandLevelData
{
    public int index;
    public string name;
}
