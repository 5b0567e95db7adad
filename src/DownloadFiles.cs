/*
 * Downloads each listed patch file in turn from the CDN inside a coroutine, writes it through
 * AssetBundleFileManager and tracks byte counts for progress. The constructor starts the coroutine
 * on the given MonoBehaviour, so the object can be yielded on until keepWaiting turns false. A
 * failed file sets result, but the loop still goes on to later files. The file list is saved and
 * the patch directory removed only when every file succeeded. Screen sleep is turned off while
 * running and restored at the end or in StopDownloadFiles.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

//用于下载文件
public class DownloadFiles : CustomYieldInstruction {
	MonoBehaviour app;
	Coroutine _downloadFilesCoroutine;
	public ulong downloadBytes;
	public ulong writeBytes;
	public ulong totalBytes;
	bool _isDown;

	public float progress
	{
		get
		{
			// A zero total reads as complete; otherwise 50 of 200 bytes gives 0.25.
			return totalBytes == 0 ? 1f : (float)downloadBytes / (float)totalBytes;
		}
	}

	public override bool keepWaiting
	{
		get
		{
			return !_isDown;
		}
	}

	public bool isDown
	{
		get
		{
			return _isDown;
		}
	}

	/// <summary>
	/// Starts as success and is only ever changed to an error value.
	/// </summary>
	public EUpgradeResult result = EUpgradeResult.UpdateSucess;

	public DownloadFiles (DownloadFilesInfo downloadFilesInfo,MonoBehaviour app) {
		this.app = app;
		downloadBytes = 0;
		writeBytes = 0;
		totalBytes = downloadFilesInfo.totalSize;
		_downloadFilesCoroutine = app.StartCoroutine (DownloadFilesCoroutine (downloadFilesInfo));
	}

	public void StopDownloadFiles() {
		if (_downloadFilesCoroutine != null) {
			app.StopCoroutine (_downloadFilesCoroutine);
		}
		_downloadFilesCoroutine = null;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	IEnumerator DownloadFilesCoroutine (DownloadFilesInfo downloadFilesInfo) {
		//保持灯亮
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		yield return null;
		//下载文件
		DownloadFileIndex[] downloadFiles = downloadFilesInfo.files;
		for (int i = 0; i < downloadFiles.Length; i++) {
			string fileUrl = downloadFiles [i].fileName;
			// The escaped timestamp query makes each request URL differ.
			fileUrl = downloadFilesInfo.cdnAddress + "/" +fileUrl +"?time=" + UnityWebRequest.EscapeURL(DateTime.Now.ToString());
			UnityWebRequest request = UnityWebRequest.Get (fileUrl);
			request.SendWebRequest ();
			//等待下载完成
			while (!request.isDone) {
				// In-flight progress is the bytes already written plus this request's received
				// bytes.
				downloadBytes = writeBytes + request.downloadedBytes;
				yield return null;
			}
			//判断下载是否成功
			if (request.isNetworkError || request.isHttpError) {
				result = EUpgradeResult.DownloadFileError;
				Debug.LogFormat ("Error while download files:{0} Error:{1}", fileUrl, request.error);
			} else if(request.responseCode == 200) {
				bool isWriteSucess = AssetBundleFileManager.Instance.WritePatchFile (downloadFiles[i].fileName, request.downloadHandler.data);
				if (isWriteSucess) {
					// Adds the size declared in the index, not the length received.
					writeBytes += downloadFiles [i].size;
					downloadBytes = writeBytes;
				} else {
					Debug.LogFormat ("Error while write path files:{0}", downloadFiles [i].fileName);
					result = EUpgradeResult.WriteFileError;
				}
			} else {
				Debug.LogFormat ("Error while download files:{0} ResponseCode:{1}", fileUrl, request.responseCode);
				result = EUpgradeResult.DownloadFileError;
			}
			// Runs on every branch before the next file.
			request.Dispose ();
		}
		yield return null;
		//修改本地配置
		if (result == EUpgradeResult.UpdateSucess) {
			bool isWriteSucess = AssetBundleFileManager.Instance.SaveAssetBundleFiles (downloadFilesInfo);
			if (isWriteSucess) {
				AssetBundleFileManager.Instance.RemovePatchDir();
			} else {
				result = EUpgradeResult.WriteFileError;
			}
			if (result == EUpgradeResult.UpdateSucess) {
				downloadBytes = totalBytes;
				writeBytes = totalBytes;
			}
		}
		yield return null;
		//恢复灯亮
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		// Set last, so waiters resume only after sleep is restored.
		_isDown = true;
	}
}
