/*
 * Download job: server base, files, total size, destination, target version.
 */
using System;

[Serializable]
public class DownloadFilesInfo
{
    public string cdnAddress;
    public DownloadFileIndex[] files;
    public ulong totalSize;
    public string savePath;
    public string version;
}
