/*
 * Builds the paths the update flow uses: a writable local root per platform, the download and
 * patch folders beneath it, the streaming-assets copy of the version file, and the server location
 * for the current platform. GetAssetPath prefers the downloaded copy of an asset over the bundled
 * one.
 */
using System.IO;
using UnityEngine;

public static class AssetBundleUtilities
{
    public const string LOCAL_PATH = "D:/Game";
	public const string VERSION_FILE_NAME = "download.json.txt";
	public const string DOWNLOAD_DIR_NAME = "DownloadAssetBundles";
	public const string PATCH_DIR_NAME = "Patch";
	public const string ASSETBUNDLE_EXT = ".unity3d";

    /// <summary>
    /// Only Android and iPhone players get their own names. Every other platform, editors included,
    /// maps to Windows.
    /// </summary>
    public static string GetPlatformName(RuntimePlatform platform)
	{
		if (platform == RuntimePlatform.Android)
		{
			return "Android";
		}
		else if (platform == RuntimePlatform.IPhonePlayer)
		{
			return "iOS";
		}
		else
			return "Windows";
	}

	public static string GetCurrentPlatformName()
	{
		return GetPlatformName(Application.platform);
	}

	/// <summary>
	/// On mobile this is persistentDataPath. In the macOS editor it is dataPath cut after its last
	/// slash, so /proj/Assets becomes /proj/. Elsewhere it is the fixed LOCAL_PATH.
	/// </summary>
	public static string DataPath
	{
		get
		{
			string path = string.Empty;
			if (Application.isMobilePlatform)
			{
				path = Application.persistentDataPath;
            }
			else if (Application.platform == RuntimePlatform.OSXEditor)
			{
				var platformIndex = Application.dataPath.LastIndexOf('/');
				path = Application.dataPath.Substring(0, platformIndex+1);
            }
			else
			{
				return LOCAL_PATH;
            }

			return path;
		}
	}

	public static string PatchPath
	{
		get
		{
			return Path.Combine(DataPath, PATCH_DIR_NAME);
		}
	}

	public static string DownloadPath
	{
		get
		{
			return Path.Combine(DataPath, DOWNLOAD_DIR_NAME);
        }
	}

    public static string CDN_ADDRESS = "http://hotupdate.example/";
    public static string StreamingAssetPath
    {
        get
        {
            return Application.streamingAssetsPath;
        }
    }

    public static string StreamingVersionInfoPath
    {
        get
        {
            return Path.Combine(StreamingAssetPath, VERSION_FILE_NAME);
        }
    }


    public static string PersistentVersionInfoPath
    {
        get
        {
            return Path.Combine(DownloadPath, VERSION_FILE_NAME);
        }
    }

    /// <summary>
    /// Joins the server base, the platform folder and the version file name with Path.Combine.
    /// </summary>
    public static string ServiceVersionInfoPath
    {
        get
        {
            return Path.Combine(AssetsPath(CDN_ADDRESS), VERSION_FILE_NAME);
        }
    }

    public static string ServicePath
    {
        get
        {
            return AssetsPath(CDN_ADDRESS);
        }
    }

    public static string AssetsPath(string path)
    {
        return Path.Combine(path, GetCurrentPlatformName());
    }

    /// <summary>
    /// Returns the downloaded copy if it exists there; otherwise returns the streaming-assets path
    /// without checking that it exists.
    /// </summary>
    public static string GetAssetPath(string name)
    {
        var filePath = Path.Combine(DownloadPath, name);
        if (AssetBundleFileManager.Instance.FileIsExists(filePath))
            return filePath;

        return Path.Combine(StreamingAssetPath, name);
    }
}
