/// <summary>
/// Where UpdateLauncher stands; the error states pick the button and text OnError shows.
/// </summary>
public enum LaunchState
{
    Launch,
    LoadFileError,
    DownloadFileError,
    LargeVersion
}
