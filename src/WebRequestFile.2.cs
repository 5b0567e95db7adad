using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System;
using LogServer;
using LogservULua;
using XLua;

public partial class WebRequestFile
{
    //下载区Url前坠
    public static readonly string kDownloadFilePath = SystemInfo.operatingSystem.Contains("Mac") ? DownloadTipConst.KIosDownloadUrl : DownloadTipConst.KAndroidDownloadUrl;

    //当前协程环境
    private MonoBehaviour _mono;

    //服务器版本信息
    private string webVersion;
    //本地版本，初始为查找的Res目录下的版本
    private string localVersion;


    //是否有新的资源更新
    private bool hasNewVersion;

    public WebRequestFile(MonoBehaviour monoObj)
    {
        _mono = monoObj;
        localVersion = LoadDiskStreamingVersion();
        hasNewVersion = false;
    }

    private static string LoadDiskStreamingVersion()
    {
        string streamingVersionPath = PathUtility.MakeFileLoadPath(DownloadTipConst.kVersionBinFileName).PathToUrl();
        UnityWebRequest www = UnityWebRequest.Get(streamingVersionPath);
        www.timeout = 60;
        UnityWebRequestAsyncOperation operation = www.SendWebRequest();
        bool isSuccess = WaitForOperation(operation);
        return isSuccess ? www.downloadHandler.text : "v1.0.0";
    }

    private static bool WaitForOperation(UnityWebRequestAsyncOperation operation)
    {
        while (!operation.isDone)
            continue;

        return operation.webRequest.result == UnityWebRequest.Result.Success;
    }

    #region 检查更新接口
    /// <summary>
    /// 检查资源是否更新
    /// </summary>
    public void CheckFilesDownload(Action<EUpgradeResult, DownloadFileData> callback, Action<ulong, ulong, float> progressCallback = null)
    {
        _mono.StartCoroutine(CheckFilesDownloadCoroutine(callback, progressCallback));
    }
    #endregion


    #region 下载资源数据


    /// <summary>
    /// 发送查询版本信息请求，获取服务器版本
    /// </summary>
    public IEnumerator DownloadVersionCoroutine()
    {
        string serverVersionPath = Constant.kAppenUrlPath + DownloadTipConst.KServerVersionFileName;
        UnityWebRequest www = UnityWebRequest.Get(serverVersionPath);
        www.timeout = Constant.kWebRequestTimeOut;

        yield return www.SendWebRequest();
        //下载出错
        if (www.result == UnityWebRequest.Result.ProtocolError || www.result == UnityWebRequest.Result.ConnectionError)
        {
            Debug.LogError("CheckVersion error : " + www.error);
            Web_Report.WriteReport(DownloadTipConst.KCheckUpDataError + serverVersionPath + www.error);
            yield return EUpgradeResult.NoInternetUpgradeResult;
        }

        if (string.IsNullOrEmpty(www.downloadHandler.text))
        {
            ReportStartUpError(DownloadTipConst.KCheckUpDataError + "[Web Version] " + www.downloadHandler.text);
        }
        webVersion = www.downloadHandler.text;
        Debug.Log("Web version = " + webVersion + "===localVersion=" + localVersion);
        yield return EUpgradeResult.SugUpgradeResult;
    }


    private IEnumerator CheckFilesDownloadCoroutine(Action<EUpgradeResult, DownloadFileData> callback, Action<ulong, ulong, float> progressCallback = null)
    {
        DownloadFileData downloadFileData = new DownloadFileData();
        yield return _mono.StartCoroutine(DownloadVersionCoroutine());

        //检查版本文件是否相同
        CheckVersion();

        //根据服务器版本下载不同文件
        FilesData localFilesData = WebLoadXMLFile.LoadLocalXmlFileData(localVersion);
        FilesData serverFilesData = WebLoadXMLFile.LoadServerXmlFileData(webVersion);
        if (hasNewVersion)
        {
            DownloadFilesInfo difValue = FilesCompare(serverFilesData, localFilesData);
            //此地方控制XML文件差异化逻辑
            //当发现XML文件有差异化则执行下面代码删掉本地Data文件
            if (difValue != null)
                yield return DownloadFilesCoroutine(difValue, progressCallback);
            if (difValue != null)
            {
                downloadFileData.DownloadFilesInfo = difValue;
                downloadFileData.ServerFilesData = serverFilesData;
                callback(EUpgradeResult.NeedDownLoadResult, downloadFileData);
            }
            else
            {
                callback(EUpgradeResult.NoneUpgradeResult, downloadFileData);
            }
        }
        else
        {
            downloadFileData.ServerFilesData = serverFilesData;
            callback(EUpgradeResult.NeedDownLoadResult, downloadFileData);
        }
    }

    /// <summary>
    /// 检查版本文件是否相同
    /// 如果相同则检查是否需要控制大版本更新
    /// </summary>
    public void CheckVersion()
    {
        if(string.IsNullOrEmpty(webVersion))
        {
            webVersion = localVersion;
        }
        hasNewVersion = localVersion != webVersion;
    }
    #endregion

    #region  比较差异文件
    /// <summary>
    /// 比较服务器文件与本地文件
    /// </summary>
    public DownloadFilesInfo FilesCompare()
    {
        FilesData localFilesData = WebLoadXMLFile.LoadLocalXmlFileData(localVersion);
        FilesData serverFilesData = WebLoadXMLFile.LoadServerXmlFileData(webVersion);

        DownloadFilesInfo difValue = FilesCompare(serverFilesData, localFilesData);
        return difValue;
    }

    /// <summary>
    /// 比较服务器端和本地需要更新文件的差异（内容不同或者不存在）
    /// </summary>
    /// <param name="serverData">服务器文件信息</param>
    /// <param name="localData">本地文件信息</param>
    /// <returns>差异文件数据，可能为null</returns>
    private DownloadFilesInfo FilesCompare(FilesData serverData, FilesData localData)
    {
        if (serverData == null || serverData.DowloadFiles == null || serverData.DowloadFiles.Count <= 0)
        {
            return null;
        }

        //本地文件信息如果为null则返回服务器资源文件信息
        if (localData == null || localData.DowloadFiles == null || localData.DowloadFiles.Count <= 0)
        {
            DownloadFilesInfo downloads = new DownloadFilesInfo();
            int serverDatNum = serverData.DowloadFiles.Count;
            downloads.Num = serverDatNum;
            downloads.DowloadFiles = new DownloadFileIndex[serverDatNum];
            for (int i = 0; i < serverDatNum; i++)
            {
                downloads.DowloadFiles[i] = new DownloadFileIndex();
                downloads.DowloadFiles[i].FileName = serverData.DowloadFiles[i].FileName;
                downloads.DowloadFiles[i].FileSize = serverData.DowloadFiles[i].FileSize;
            }
            return downloads;
        }

        //对文件大小和文件名字进行比较，找出差异

        // local file data list
        List<DownloadFileIndex> localFiles = new List<DownloadFileIndex>();
        for (int i = 0, len = localData.DowloadFiles.Count; i < len; i++)
        {
            localFiles.Add(localData.DowloadFiles[i]);
        }

        // different file list
        List<DownloadFileIndex> differentFiles = new List<DownloadFileIndex>();
        for (int i = 0, len = serverData.DowloadFiles.Count; i < len; i++)
        {
            bool exist = false;
            foreach (DownloadFileIndex localFile in localFiles)
            {
                if (localFile.IsEqual(serverData.DowloadFiles[i]))
                {
                    exist = true;
                    break;
                }
            }
            if (exist == false)
            {
                differentFiles.Add(serverData.DowloadFiles[i]);
            }
        }


        DownloadFilesInfo downloadFiles = null;
        if (differentFiles != null && differentFiles.Count > 0)
        {
            //有差异文件
            downloadFiles = new DownloadFilesInfo();
            int differentNum = differentFiles.Count;
            downloadFiles.Num = differentNum;
            downloadFiles.DowloadFiles = new DownloadFileIndex[differentNum];
            for (int i = 0; i < differentNum; i++)
            {
                downloadFiles.DowloadFiles[i] = new DownloadFileIndex();
                downloadFiles.DowloadFiles[i].FileName = differentFiles[i].FileName;
                downloadFiles.DowloadFiles[i].FileSize = differentFiles[i].FileSize;
            }
            Debug.Log("Different file count=" + downloadFiles.DowloadFiles.Length);
        }
        return downloadFiles;
    }

    #endregion

    #region 显示文件信息及下载文件

    /// <summary>
    /// 计算文件信息
    /// </summary>
    /// <param name="downFciList">DownloadFileIndex 类型数组</param>
    /// <returns>资源文件总字节数</returns>
    public ulong GetFilesTotalSize(DownloadFileIndex[] downFciList)
    {
        ulong totalSize = 0;
        for (int i = 0; i < downFciList.Length; i++)
        {
            totalSize += downFciList[i].FileSize;
        }

        return totalSize;
    }

    /// <summary>
    /// 下载服务器文件
    /// </summary>
    public void DownloadFiles(DownloadFilesInfo difValue)
    {
        _mono.StartCoroutine(DownloadFilesCoroutine(difValue));
    }



    /// <summary>
    /// 下载资源文件
    /// </summary>
    /// <param name="difValue">需要更新的信息</param>
    /// <param name="progressCallback">进度回调函数(当前文件体积，总文件体积</param>
    public IEnumerator DownloadFilesCoroutine(DownloadFilesInfo difValue, Action<ulong, ulong, float> progressCallback = null)
    {
        string loadPath = PathUtility.MakeFileLoadPath(string.Empty);
        byte[] writeData;
        StringBuilder stringBuilder = ObjectPoolManager.GetInstance().PopStringBuilder();

        try
        {
            var fileList = difValue.DowloadFiles;

            int fileNum = fileList.Length;
            for (int i = 0; i < fileNum; i++)
            {
                ulong fileTotalSize = fileList[i].FileSize;
                stringBuilder.Concat(loadPath, fileList[i].FileName);
                string fileName = stringBuilder.ToString();
                Debug.Log("Dowloand file name=" + fileName);
                stringBuilder.Clear();

                string writePath = Constant.kDownloadPath + fileName;
                if (!IsPathInsideFolder(Constant.kDownloadPath + loadPath, writePath))
                {
                    Debug.LogError("Download file name out of download folder: " + fileList[i].FileName);
                    continue;
                }

                string filePath = Path.Combine(kDownloadFilePath, fileName);
                int retryCount = 0;
                do
                {
                    AsyncOperation loadRequest = WebLoadFile.DownloadWebFile(filePath, null);
                    while (!loadRequest.isDone)
                    {
                        progressCallback?.Invoke((ulong)loadRequest.progress, fileTotalSize, (float)i / fileNum);
                        yield return 1;
                    }
                    writeData = WebLoadFile.LoadWebData(loadRequest);
                    progressCallback?.Invoke(0, fileTotalSize, (float)i / fileNum);
                } while (writeData == null && ++retryCount <= Constant.kDownloadFileRetryNum);

                FileUtility.WriteFile(writeData, writePath, 0, false);
                yield return 1;
            }
        }
        finally
        {
            stringBuilder.Clear();
            ObjectPoolManager.GetInstance().PushStringBuilder(stringBuilder);
        }
    }

    private static bool IsPathInsideFolder(string baseDir, string path)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            root += Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// 从streamingAssets中拷贝备份文件
    /// </summary>
    /// <param name="loadPath">备份文件路径</param>
    public bool DownloadFilesBackup(string loadPath)
    {
        DateTime temDateTime = DateTime.UtcNow;
        string tmpPath = loadPath;
        tmpPath = tmpPath.PathToUrl();
        UnityWebRequest www = UnityWebRequest.Get(tmpPath);
        www.timeout = Constant.kWebRequestTimeOut;
        UnityWebRequestAsyncOperation operation = www.SendWebRequest();

        bool progressCallback(ulong cur, ulong total, float part)
        {
            Debug.Log($"Write file to Persistent Dictionary({loadPath}) progress:{part} rate{cur / (float)total} timecost: {(DateTime.UtcNow - temDateTime).TotalSeconds}s");
            return true;
        }

        bool isSuccess = WaitForOperation(operation, progressCallback);
        if (isSuccess)
        {
            byte[] bytes = www.downloadHandler.data;
            FileUtility.WriteFile(bytes, loadPath);
        }

        return isSuccess;
    }

    private static bool WaitForOperation(UnityWebRequestAsyncOperation operation, Func<ulong, ulong, float, bool> progressCallback = null)
    {
        const float perWait = 100;  //100ms
        const float maxOvertime = 120 * 1000;
        float waitedMillSecound = 0;
        while (!operation.isDone)
        {
            waitedMillSecound += perWait;
            if (progressCallback != null)
            {
                if (!progressCallback((ulong)operation.progress, operation.webRequest.downloadedBytes, waitedMillSecound))
                    break;
            }
            if (waitedMillSecound > maxOvertime)
                break;
            System.Threading.Thread.Sleep((int)perWait);
        }
        return operation.webRequest.result == UnityWebRequest.Result.Success;
    }

    /// <summary>
    /// 从streamingAssets中拷贝备份文件
    /// </summary>
    public IEnumerator DownloadStreamingFilesBackup()
    {
        FilesData localFilesData = WebLoadXMLFile.LoadLocalXmlFileData(localVersion);
        if (localFilesData == null)
        {
            yield break;
        }
        StringBuilder stringBuilder = ObjectPoolManager.GetInstance().PopStringBuilder();
        var localFiles = localFilesData.DowloadFiles;
        string loadPath = PathUtility.MakeFileLoadPath(string.Empty);

        int fileNum = localFiles.Count;
        for (int i = 0; i < fileNum; i++)
        {
            stringBuilder.Concat(loadPath, localFiles[i].FileName);
            string fileName = stringBuilder.ToString();
            stringBuilder.Clear();
            bool isSuccess = DownloadFilesBackup(fileName);
            Debug.Log("Write backup file " + fileName + "  fileSize " + localFiles[i].FileSize + " Success=" + isSuccess);
            yield return 1;
        }
    }
    #endregion

    #region 验证并最终写入备份文件
    /// <summary>
    /// 验证文件是否存在，并且文件大小和服务器是否匹配
    /// </summary>
    /// <param name="fileChangeInfos">server files version.bin torrent</param>
    /// <returns>返回需要的更新的某个</returns>
    public DownloadFileIndex[] CheckDownloadFile(DownloadFileIndex[] fileChangeInfos)
    {
        List<DownloadFileIndex> refreshFileList = null;
        string path = DownloadTipConst.KAppendDownloadFilePath;
        foreach (DownloadFileIndex downFile in fileChangeInfos)
        {
            string savePath = path + downFile.FileName;
            if (!File.Exists(savePath))
            {
                if (refreshFileList == null)
                    refreshFileList = new List<DownloadFileIndex>();
                refreshFileList.Add(downFile);
                continue;
            }

            FileInfo fi = new FileInfo(savePath);
            if ((ulong)fi.Length != downFile.FileSize)
            {
                if (refreshFileList == null)
                    refreshFileList = new List<DownloadFileIndex>();
                refreshFileList.Add(downFile);
            }
        }
        return refreshFileList?.ToArray();
    }

    /// <summary>
    /// 写入新的备份信息
    /// </summary>
    /// <param name="sourceDir">原文件夹名路径</param>
    /// <param name="localData">最新备份文件信息</param>
    public void WriteDownloadFilesBackup(string sourceDir, DownloadFilesInfo localData)
    {
        StringBuilder stringBuilder = ObjectPoolManager.GetInstance().PopStringBuilder();
        try
        {
            string[] files = Directory.GetFiles(sourceDir);
            if (files.Length <= 0)
            {
                Debug.LogWarning("File Num 0" + ",sourceDir=" + sourceDir);
                return;
            }

            foreach (string fileName in files)
            {
                FileInfo file = new FileInfo(fileName);
                stringBuilder.Concat(localData.DowloadFilePath, file.Name);
                String path = stringBuilder.ToString();
                stringBuilder.Clear();

                byte[] bytes = File.ReadAllBytes(path);
                FileStream fs = new FileStream(file.FullName, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(fs);
                writer.Write(bytes, 0, bytes.Length);
                writer.Close();
                fs.Close();
            }
        }
        finally
        {
            stringBuilder.Clear();
            ObjectPoolManager.GetInstance().PushStringBuilder(stringBuilder);
        }
    }



    /// <summary>
    /// 下载完成
    /// </summary>
    public void FinishDownload()
    {
        //更新本地版本
        localVersion = webVersion;
    }
    #endregion

    #region 获取路径与数据
    /// <summary>
    /// 获得本地版本文件信息
    /// </summary>
    /// <returns>本地版本信息</returns>
    public string GetLocalVersion()
    {
        return localVersion;
    }

    /// <summary>
    /// 获得Web版本文件信息
    /// </summary>
    /// <returns>web版本信息</returns>
    public string GetWebVersion()
    {
        return webVersion;
    }

    /// <summary>
    /// 下载路径
    /// </summary>
    /// <returns>下载路径</returns>
    public string GetDownloadPath()
    {
        return DownloadTipConst.WebloadUrl;
    }
    #endregion
}
