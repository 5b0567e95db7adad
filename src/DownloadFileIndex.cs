/*
 * Per-file entry: sha1 decides re-download, preload decides launch loading.
 */
using System;

[Serializable]
public class DownloadFileIndex
{
    public string fileName;
    public string sha1;
    public ulong size;
    public bool preload = false;
}
