/// <summary>
/// Outcome of a hot-update check; Noupdate is the default and means no error so far.
/// </summary>
public enum EUpgradeResult
{
    Noupdate,
    UpdateSucess,
    LargeVersion,
    DownloadFileError,
    ParseFileError,
    WriteFileError
}
