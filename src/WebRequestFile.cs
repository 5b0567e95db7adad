/*
 * Decides whether the game must update and carries out the resource download. CheckFilesDownload
 * loads the local version record, preferring the persistent copy and falling back to the
 * streaming-assets copy, while a coroutine fetches the server manifest; CheckVersion acts once
 * both exist. A higher first version number ends in LargeVersion. A higher later number leads to a
 * per-file sha1 comparison, a download of the changed files, and a rewrite of the persistent
 * record. Every path ends in FinishDownload, which stops work and calls the callback with result
 * and the local record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class WebRequestFile
{
    /// <summary>
    /// The MonoBehaviour that hosts every coroutine started here.
    /// </summary>
    MonoBehaviour app;
    Coroutine downloadFilesCoroutine;
    Coroutine downloadVersionCoroutine;

    DownloadFiles downloadFiles;
    Action<EUpgradeResult, DownloadFileData> downloadCallBack;
    Action<ulong, ulong, float> progressCallBack;

    static WebRequestFile instance;

    /// <summary>
    /// configData is the server manifest. backupConfigData is the local record of installed files
    /// and is what the callback receives.
    /// </summary>
    DownloadFileData configData, backupConfigData;
    string localVersion;
    /// <summary>
    /// Stays Noupdate until a step fails or a download ends. Only Noupdate lets a finished fetch go
    /// on to CheckVersion.
    /// </summary>
    EUpgradeResult result;

    public WebRequestFile(MonoBehaviour app)
    {
        this.app = app;
    }

    #region firts start judge is download file needed
    public void CheckFilesDownload(Action<EUpgradeResult, DownloadFileData> downloadCallBack, Action<ulong, ulong, float> progressCallBack = null)
    {
        this.downloadCallBack = downloadCallBack;
        this.progressCallBack = progressCallBack;
        // A retry starts without the error and the server data of the last check.
        this.result = EUpgradeResult.Noupdate;
        this.configData = null;

        //优先备份下载文件，如果没有下载文件则备份本地文件
        if (!this.DownloadFilesBackup(AssetBundleUtilities.PersistentVersionInfoPath))
        {
            // This fetch runs alongside the server manifest fetch, and CheckVersion waits until
            // both records are loaded.
            app.StartCoroutine(DownloadStreamingFilesBackup());
        }

        downloadVersionCoroutine = app.StartCoroutine(DownloadVersionCoroutine());
    }


    /// <summary>
    /// Fetches the server manifest into configData. Transport and HTTP errors or other status codes
    /// give DownloadFileError, and bad JSON gives ParseFileError; any error finishes at once.
    /// </summary>
    public IEnumerator DownloadVersionCoroutine()
    {
        var fileUrl = AssetBundleUtilities.ServiceVersionInfoPath ;
        var request = UnityEngine.Networking.UnityWebRequest.Get(fileUrl);
        request.SendWebRequest();

        while (!request.isDone)
        {
            yield return null;
        }

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogFormat("Error while download files:{0} Error:{1}", fileUrl, request.error);
            result = EUpgradeResult.DownloadFileError;
        }
        else if (request.responseCode == 200)
        {
            if (!AssetBundleFileManager.Instance.ParseBytesToDownloadFileData(request.downloadHandler.data, ref configData) )
            {
                result = EUpgradeResult.ParseFileError;
            }
        }
        else
        {
            result = EUpgradeResult.DownloadFileError;
            Debug.LogFormat("Error while download files:{0} ResponseCode:{1}", fileUrl, request.responseCode);
        }
        request.Dispose();

        if (result == EUpgradeResult.Noupdate)
        {
            this.CheckVersion();
        }
        else
        {
            FinishDownload();
        }
    }

    /// <summary>
    /// Compares dotted versions part by part with uint.Parse. The loop skips part 0, which is
    /// checked alone: a larger server part 0 means LargeVersion. For later parts, the first that
    /// differs decides: 1.2.5 against local 1.2.3 sets refreshResource, while 1.2.1 against 1.3.0
    /// and equal versions do not.
    /// </summary>
    public void CheckVersion()
    {
        if (configData == null || backupConfigData == null)
            return;

        var newVersion = configData.version.Split('.');
        var localVersion = backupConfigData.version.Split('.');
        var refreshResource = false;
        for (int i = 0, len = newVersion.Length; i < len; i++)
        {
            if (i == 0)
                continue;

            if (uint.Parse(newVersion[i]) > uint.Parse(localVersion[i]))
            {
                refreshResource = true;
                break;
            }
            else if (uint.Parse(newVersion[i]) < uint.Parse(localVersion[i]))
            {
                refreshResource = false;
                break;
            }
        }

        // Kept for GetLocalVersion, which the launcher logs.
        this.localVersion = backupConfigData.version;

        if (uint.Parse(newVersion[0]) > uint.Parse(localVersion[0]))
        {
            result = EUpgradeResult.LargeVersion;
            FinishDownload();
        }
        else if (refreshResource)
        {
            // Null means nothing needs downloading or the server lists no files, so the flow
            // finishes with result still Noupdate.
            var downloadFilesInfo = FilesCompare();

            if (downloadFilesInfo != null)
                DownloadFiles(downloadFilesInfo);
            else
                FinishDownload();
        }
        else
        {
        	FinishDownload();
        }
    }

    /// <summary>
    /// Builds a download job from the server entries that do not match a local entry by both name
    /// and sha1. When every entry matches, the local record is saved with the server version and
    /// its own file list, and null is returned. A missing or empty server list also returns null.
    /// </summary>
    public DownloadFilesInfo FilesCompare()
    {
        if (configData == null)
            return null;
        var newFiles = this.configData.files;
        if (newFiles.Length == 0)
            return null;

        newFiles = CheckDownloadFile(newFiles);

        if (newFiles == null || newFiles.Length == 0)
        {
            WriteDownloadFilesBackup(AssetBundleUtilities.PersistentVersionInfoPath, new DownloadFilesInfo
            {
                files = this.backupConfigData.files,
                version = this.configData.version
            });
            return null;
        }

        return new DownloadFilesInfo
        {
            cdnAddress = AssetBundleUtilities.ServicePath,
            files = newFiles,
            totalSize = GetFilesTotalSize(newFiles),
            savePath = AssetBundleUtilities.DownloadPath,
            version = this.configData.version
        };
    }

    /// <summary>
    /// Sums the declared sizes; an empty array gives 0.
    /// </summary>
    public ulong GetFilesTotalSize(DownloadFileIndex[] data)
    {
        ulong total = 0;
        foreach (var file in data)
        {
            total += file.size;
        }
        return total;
    }

    public void DownloadFiles(DownloadFilesInfo downloadFilesInfo)
    {
        downloadFilesCoroutine = app.StartCoroutine(DownloadFilesCoroutine(downloadFilesInfo));
    }

    /// <summary>
    /// Polls the download job each frame, reporting progress, until isDown. On UpdateSucess the
    /// downloaded entries are merged into the persistent record. On any other result the file URLs
    /// are logged with an escaped timestamp query, and the record is left as it was.
    /// </summary>
    public IEnumerator DownloadFilesCoroutine(DownloadFilesInfo downloadFilesInfo)
    {
        downloadFiles = new DownloadFiles(downloadFilesInfo, this.app);
        while (!downloadFiles.isDown)
        {
            OnDownloadProgress(downloadFiles.downloadBytes, downloadFiles.totalBytes);
            yield return null;
        }

        this.result = downloadFiles.result;

        if (downloadFiles.result == EUpgradeResult.UpdateSucess)
        {
            WriteDownloadFilesBackup(AssetBundleUtilities.PersistentVersionInfoPath, downloadFilesInfo);
            FinishDownload();
        }
        else
        {
            string filelogs = "";
            foreach (var file in downloadFilesInfo.files)
            {
                var temp = file.fileName;
                temp = downloadFilesInfo.cdnAddress + "/" + temp + "?time=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(System.DateTime.Now.ToString()) + "|";
                filelogs += temp;
            }
            Debug.LogErrorFormat($"downloadFiles error! {filelogs}");
            FinishDownload();
        }
    }
    #endregion


    /// <summary>
    /// Parses the persistent record into backupConfigData. A missing, unreadable or unparsable file
    /// gives false, which makes CheckFilesDownload use the streaming copy.
    /// </summary>
    public bool DownloadFilesBackup(string downloadPath)
    {
        if (!File.Exists(downloadPath))
            return false;

        try
        {
            var bytes = File.ReadAllBytes(downloadPath);
            return AssetBundleFileManager.Instance.ParseBytesToDownloadFileData(bytes, ref this.backupConfigData);
        }
        catch (Exception e)
        {
            Debug.Log("No Persistent Files");
        }

        return false;
    }

    /// <summary>
    /// Handles the request like DownloadVersionCoroutine, but fills backupConfigData from the copy
    /// in streaming assets.
    /// </summary>
    public IEnumerator DownloadStreamingFilesBackup()
    {
        var fileUrl = AssetBundleUtilities.StreamingVersionInfoPath;
        var request = UnityEngine.Networking.UnityWebRequest.Get(fileUrl);
        request.SendWebRequest();

        while (!request.isDone)
        {
            yield return null;
        }

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogFormat("Error while download files:{0} Error:{1}", fileUrl, request.error);
            result = EUpgradeResult.DownloadFileError;
        }
        else if (request.responseCode == 200)
        {
            if (!AssetBundleFileManager.Instance.ParseBytesToDownloadFileData(request.downloadHandler.data, ref this.backupConfigData))
            {
                result = EUpgradeResult.ParseFileError;
            }
        }
        else
        {
            result = EUpgradeResult.DownloadFileError;
            Debug.LogFormat("Error while download files:{0} ResponseCode:{1}", fileUrl, request.responseCode);
        }
        request.Dispose();

        // The version download may have ended first and be waiting on this backup.
        if (result == EUpgradeResult.Noupdate)
        {
            this.CheckVersion();
        }
        else
        {
            FinishDownload();
        }
    }

    /// <summary>
    /// Keeps, in server order, the entries that have no local entry with the same name and sha1.
    /// Without a local record or file list, the server array itself is returned. Example: local
    /// a:x, b:y against server a:x, b:z, c:w leaves b and c.
    /// </summary>
    public DownloadFileIndex[] CheckDownloadFile(DownloadFileIndex[] newFiles)
    {
        if (this.backupConfigData == null || this.backupConfigData.files == null)
            return newFiles;

        var result = new List<DownloadFileIndex>();
        for (int i = 0; i < newFiles.Length; i++)
        {
            result.Add(newFiles[i]);
        }

        var localFiles = this.backupConfigData.files;
        for (int i = 0; i < newFiles.Length; i++)
        {
            if (Array.FindIndex(localFiles, v => v.fileName == newFiles[i].fileName && v.sha1 == newFiles[i].sha1) >= 0)
            {
                if(result.Contains(newFiles[i]))
                    result.Remove(newFiles[i]);
                continue;
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Merges entries into backupConfigData by file name and saves it as indented JSON. Known names
    /// keep their position and take the new sha1, size and preload; unknown names are appended.
    /// Local entries missing from the list remain. The version comes from the argument and
    /// downloadpath from the server manifest.
    /// </summary>
    public void WriteDownloadFilesBackup(string path, DownloadFilesInfo downloadFilesInfo)
    {
        if (this.backupConfigData == null)
        {
            this.backupConfigData = new DownloadFileData();
            this.backupConfigData.files = new DownloadFileIndex[0];
        }

        this.backupConfigData.version = downloadFilesInfo.version;
        this.backupConfigData.downloadpath = configData.downloadpath;

        var total = new List<DownloadFileIndex>();
        var localFiles = this.backupConfigData.files;
        var newFiles = downloadFilesInfo.files;

        for (int i = 0; i < localFiles.Length; i++)
        {
            total.Add(localFiles[i]);
        }

        for (int i = 0; i < newFiles.Length; i++)
        {
            var findIndex = false;
            for (int j = 0; j < localFiles.Length; j++)
            {
                if (localFiles[j].fileName == newFiles[i].fileName)
                {
                    // total[j] is the same object as localFiles[j], so these writes change the
                    // record's entries in place.
                    total[j].sha1 = newFiles[i].sha1;
                    total[j].size = newFiles[i].size;
                    total[j].preload = newFiles[i].preload;
                    findIndex = true;
                    break;
                }
            }
            if (!findIndex)
            {
                total.Add(newFiles[i]);
            }
        }

        this.backupConfigData.files = total.ToArray();

        try
        {
            var data = JsonUtility.ToJson(this.backupConfigData, true);
            AssetBundleFileManager.Instance.WriteDownloadFile(path, data);
        }
        catch (Exception e)
        {
            Debug.Log("No Persistent Files");
        }
    }

    private void OnDownloadProgress(ulong downloadBytes, ulong totalBytes)
    {
        float percent = 0;
        // A zero total leaves percent at 0 instead of dividing by zero; 512 of 2048 bytes gives
        // 0.25.
        if (totalBytes != 0)
            percent = downloadBytes / (float)totalBytes;

        if (this.progressCallBack != null)
        {
            progressCallBack(downloadBytes, totalBytes, percent);
        }
    }

    /// <summary>
    /// Stops any download job and both tracked coroutines, then calls the callback. Clearing the
    /// callbacks afterwards means later calls only stop work.
    /// </summary>
    public void FinishDownload()
    {
        if (downloadFiles != null)
            downloadFiles.StopDownloadFiles();

        if (downloadFilesCoroutine != null)
            app.StopCoroutine(downloadFilesCoroutine);

        downloadFilesCoroutine = null;

        if (downloadVersionCoroutine != null)
            app.StopCoroutine(downloadVersionCoroutine);

        downloadVersionCoroutine = null;

        if (downloadCallBack != null)
            downloadCallBack(result, this.backupConfigData);

        downloadCallBack = null;
        progressCallBack = null;
    }

    public string GetLocalVersion()
    {
        return this.localVersion;
    }

    public string GetWebVersion()
    {
        // Returns "no version" until a server manifest has been parsed.
        if (configData== null)
            return "no version";
        return configData.version;
    }

    /// <summary>
    /// Prefers the server manifest's download path, then the local record's, else an empty string.
    /// </summary>
    public string GetDownloadPath()
    {
        if (configData == null)
        {
            if (backupConfigData == null)
            {
                return "";
            }
            return backupConfigData.downloadpath;
        }
        return configData.downloadpath;
    }
}
