using LuaApi;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[LuaCallCSharp]
public class UpdateLauncher : MonoBehaviour
{
    public Text phraseText;                  //网络状态文本
    public RectTransform progressBar;        //下载进度条
    public Button updateButton;              //重试按钮  
    public Button largeUpdateButton;         //官网检查更新按钮

    /// <summary>
    /// 检查下载补丁
    /// </summary>
    public void CheckFilesDownload()
    {
    }

   

    /// <summary>
    /// 更新切大更新日志
    /// </summary>
    public void UpdateLogNotice(EUpgradeResult result)
    {
        //初始化需要更新的文件
        if (result == EUpgradeResult.SugUpgradeResult)
        {
            UpdateTipTextString();
            phraseText.text = DownloadTipConst.KInitDownloadFiles;
            Debug.Log("SugUpgradeResult");
        }
        //游戏大版本更新
        else if (result == EUpgradeResult.NeedLargeUpgradeResult)
        {
            phraseText.text = DownloadTipConst.KNeedLargeUpgrade;
            Debug.Log("NeedLargeUpgrade");
        }
        //版本更新完成
        else if (result == EUpgradeResult.NoneUpgradeResult)
        {
            GameApp.Instance.GetManager<LuaEnvManager>().DoString(@"require 'UserData/UIChange';
                UIChange:BeginUIChange(UIChange.UIType.Login)", "LoginUI");
        }
        //文件更新错误
        else if (result == EUpgradeResult.NoInternetUpgradeResult || result == EUpgradeResult.Md5NotMatchUpgradeResult)
        {
            ShowUpdateText();
            Debug.Log(DownloadTipConst.KInitDownloadFiles + " NO Internet or MD5 Not Match");
        }
    }
   


    /// <summary>
    /// 官方提供的下载区
    /// </summary>
    public void OnQuit()
    {
        //在QQ上打开游戏官方资源更新下载区
        Application.OpenURL(DownloadTipConst.DownloadUrlAddr);
        Application.Quit();
    }

    /// <summary>
    /// 更新文件错误（需要用户重试）
    /// </summary>
    public void OnError()
    {
        ShowUpdateText();
    }

    /// <summary>
    /// 显示重试按钮和文字
    /// </summary>
    private void ShowUpdateText()
    {
        phraseText.text = DownloadTipConst.KUpdataError;
        updateButton.gameObject.SetActive(true);       //更新按钮
        largeUpdateButton.gameObject.SetActive(false);
    }
}
