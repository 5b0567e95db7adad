/*
 * Drives the launch screen. On Start it asks WebRequestFile to check for updates and draws
 * download progress on a bar. It then loads the preload bundles, instantiates three layer prefabs
 * and destroys itself. The state field records the last failure, so OnError shows the matching
 * button and message, and OnUpdate either reloads bundles, reruns the check, or opens the
 * full-package download. Both buttons share OnUpdate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;
using XLua;

[LuaCallCSharp]
public class UpdateLauncher : MonoBehaviour
{
    public Text phraseText;
    public RectTransform progressBar;
    public Button updateButton;
    public Button largeUpdateButton;

    /// <summary>
    /// Written by DownloadFinish, StartLaunch and LoadLocalStreaming; read by OnUpdate, OnError and
    /// the end of StartLaunch.
    /// </summary>
    private LaunchState state;
    private WebRequestFile webRequestFile;

    /// <summary>
    /// Index of the bundle being loaded and the number of entries, used by Progress.
    /// </summary>
    private int progress;
    private int count;
    /// <summary>
    /// The data from the last successful check, kept so a LoadFileError retry can reload without
    /// checking again.
    /// </summary>
    private DownloadFileData downloadFileData;

    private void Awake()
    {
        this.webRequestFile = new WebRequestFile(this);

        this.updateButton.onClick.AddListener(OnUpdate);

        this.largeUpdateButton.onClick.AddListener(OnUpdate);
    }

    private void Start()
    {
        // 开始加载
        this.CheckFilesDownload();
    }

    /// <summary>
    /// Does nothing in Launch or any other state.
    /// </summary>
    private void OnUpdate()
    {
        switch (state)
        {
            case LaunchState.LoadFileError:
                StartCoroutine(StartLaunch(downloadFileData));
                break;
            case LaunchState.DownloadFileError:
                this.CheckFilesDownload();
                break;
            case LaunchState.LargeVersion:
                // The address is the manifest's download path joined with the channel name plus
                // .apk.
                Application.OpenURL(Path.Combine(webRequestFile.GetDownloadPath(), SdkManager.GetChannel() + ".apk"));
                break;
        }
    }

    private void Show(string phrase)
    {
        var target = this.phraseText;

        target.text = phrase;
        if (!target.gameObject.activeSelf)
            target.gameObject.SetActive(true);
    }

    public void CheckFilesDownload()
    {
        this.Show("下载更新文件");

        this.webRequestFile.CheckFilesDownload(DownloadFinish, DownloadProgress);
    }

    private void DownloadProgress(ulong downloadBytes, ulong totalBytes, float percent)
    {
        // 814 is the full bar width, so percent 0.25 gives width 203.5 at a fixed height of 76.
        this.progressBar.sizeDelta = new Vector2(percent * 814, 76);
    }

    /// <summary>
    /// Noupdate and UpdateSucess go on to loading with the returned local version record.
    /// LargeVersion and every other result show an error screen instead. Every result except
    /// Noupdate is then logged as an event.
    /// </summary>
    private void DownloadFinish(EUpgradeResult result, DownloadFileData data)
    {
        switch (result)
        {
            case EUpgradeResult.Noupdate:
            case EUpgradeResult.UpdateSucess:
                downloadFileData = data;
                StartCoroutine(StartLaunch(downloadFileData));
                break;
            case EUpgradeResult.LargeVersion:
                this.state = LaunchState.LargeVersion;
                OnError();
                break;
            default:
                state = LaunchState.DownloadFileError;
                OnError();
                break;
        }

        UpdateLogNotice(result);
    }

    void Progress(float value)
    {
        // Each entry gets an equal share of the bar. With count 4, progress 1 and loader progress
        // 0.5, the width is 1.5 / 4 * 814 = 305.25; the float value makes the division fractional.
        this.progressBar.sizeDelta = new Vector2((this.progress + value) / this.count * 814, 76);
    }

    /// <summary>
    /// Walks the manifest in order and loads only entries marked preload, each from its downloaded
    /// copy if present, else from streaming assets. Each bundle goes to BundleAsset.Load under its
    /// name without the .unity3d text. An empty path sets LoadFileError and ends the walk.
    /// </summary>
    IEnumerator LoadLocalStreaming(DownloadFileData data)
    {
        var files = data.files;
        this.count = data.files.Length;
        this.progress = 0;
        while (this.progress < this.count)
        {
            var path = AssetBundleUtilities.GetAssetPath(files[this.progress].fileName);
            if (files[this.progress].preload)
            {

                if (!string.IsNullOrEmpty(path))
                {
                    var loader = AssetBundle.LoadFromFileAsync(path);
                    while (!loader.isDone)
                    {
                        Progress(loader.progress);
                        yield return null;
                    }
                    BundleAsset.Load(files[this.progress].fileName.Replace(".unity3d", ""), data.version, loader.assetBundle);
                }
                else
                {
                    this.state = LaunchState.LoadFileError;
                    OnError();
                    break;
                }
            }
            this.progress++;
        }
    }

    /// <summary>
    /// The layer prefabs are created only if loading left state at Launch. After a load error the
    /// screen stays up for a retry.
    /// </summary>
    IEnumerator StartLaunch(DownloadFileData data)
    {
        this.Show("开始加载文件");
        this.state = LaunchState.Launch;
        yield return LoadLocalStreaming(data);
        if (this.state == LaunchState.Launch)
        {
            AssetManager.Load(true);
            var panel3dLayer = Instantiate(AssetManager.GetPrefab("Prefab/Layer/Panel3DLayer"));
            panel3dLayer.name = "Panel3dLayer";
            var backgroundLayer = Instantiate(AssetManager.GetPrefab("Prefab/Layer/BackgroundLayer"));
            backgroundLayer.name = "BackgroundLayer";
            var foregroundLayer = Instantiate(AssetManager.GetPrefab("Prefab/Layer/ForegroundLayer"));
            foregroundLayer.name = "ForegroundLayer";
            Destroy(this.gameObject);
        }
    }

    public void OnError()
    {
        switch (this.state)
        {
            case LaunchState.Launch:
                break;
            case LaunchState.LoadFileError:
                this.updateButton.gameObject.SetActive(true);
                this.Show("加载本地版本文件失败");
                break;
            case LaunchState.DownloadFileError:
                this.updateButton.gameObject.SetActive(true);
                this.Show("加载远程版本文件失败");
                break;
            case LaunchState.LargeVersion:
                this.largeUpdateButton.gameObject.SetActive(true);
                this.Show("发现新版本，请点击[前往下载]进行更新");
                break;
        }
    }

    public void OnQuit()
    {
        Application.Quit(-1);
    }

    public void UpdateLogNotice(EUpgradeResult result)
    {
        if (result == EUpgradeResult.Noupdate)
            return;
        // UpdateSucess reports 1; any other result reaching here reports 0.
        var state = (result == EUpgradeResult.UpdateSucess) ? 1 : 0;
        var logData = new UpdateLogData{ app_version= this.webRequestFile.GetLocalVersion(), to_version = this.webRequestFile.GetWebVersion(), source = "2", result = state};
        var payload = JsonUtility.ToJson(logData);
        SdkManager.Event("updata", "更新", payload);
    }

}
