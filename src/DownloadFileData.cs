/*
 * Version manifest as JSON: file entries, version string and download path.
 */
using System;

[Serializable]
public class DownloadFileData
{
    public DownloadFileIndex[] files;
    public string version;
    public string downloadpath;
}
