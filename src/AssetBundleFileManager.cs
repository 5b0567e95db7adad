/*
 * Provides file operations for the update flow through a lazily created singleton. It writes patch
 * and download files under the two roots from AssetBundleUtilities, moves patched bundles into a
 * save folder, deletes paths and parses manifest JSON. Every write or move first checks with
 * IsInsideDirectory that the target resolves inside its root, and refuses it otherwise. A plain
 * file sitting where a directory must go is deleted before the directory is created. Failures are
 * logged and returned as false instead of thrown, so callers must check the bool.
 */
using System;
using System.IO;
using UnityEngine;

public class AssetBundleFileManager
{
    /// <summary>
    /// Created on the first read of Instance and reused afterwards.
    /// </summary>
    private static AssetBundleFileManager instance;

    public static AssetBundleFileManager Instance
    {
        get
        {
            if (instance == null)
                instance = new AssetBundleFileManager();

            return instance;
        }
    }

    public bool FileIsExists(string path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// Resolves both paths to absolute form and checks, case-sensitively, that path starts with
    /// baseDir plus one separator. Example: base /data/Patch gives root /data/Patch/, so
    /// /data/Patch/a/b.unity3d passes, while /data/Patch2/x fails, and so does a name with ../ that
    /// climbs out. Because of the appended separator, baseDir itself also fails.
    /// </summary>
    private static bool IsInsideDirectory(string baseDir, string path)
    {
        var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    public bool WritePatchFile(string fileName, byte[] data)
    {
        try
        {
            // Path.Combine returns fileName unchanged when it is rooted, which is why the combined
            // result is checked against the root next.
            var filePath = Path.Combine(AssetBundleUtilities.PatchPath, fileName);
            if (!IsInsideDirectory(AssetBundleUtilities.PatchPath, filePath))
            {
                Debug.LogFormat("Error while write patch file:{0}", fileName);
                return false;
            }
            var dirPath = Path.GetDirectoryName(filePath);
            // A plain file with the directory's name would block CreateDirectory, so it is removed
            // first.
            if (FileIsExists(dirPath))
            {
                File.Delete(dirPath);
            }
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            File.WriteAllBytes(filePath, data);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log(e);
            Debug.LogFormat("Error while write patch file:{0}", fileName);
        }
        return false;
    }

    public bool WriteDownloadFile(string fileName, string data)
    {
        try
        {
            var filePath = Path.Combine(AssetBundleUtilities.DownloadPath, fileName);
            if (!IsInsideDirectory(AssetBundleUtilities.DownloadPath, filePath))
            {
                Debug.LogFormat("Error while write patch file:{0}", fileName);
                return false;
            }
            var dirPath = Path.GetDirectoryName(filePath);
            if (FileIsExists(dirPath))
            {
                File.Delete(dirPath);
            }
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            File.WriteAllText(filePath, data);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log(e);
            Debug.LogFormat("Error while write patch file:{0}", fileName);
        }
        return false;
    }

    public bool RemoveFileOrDirectory(string path)
    {
        // Only one trailing forward slash is stripped. The result is true even when nothing
        // existed, and a directory is deleted recursively.
        if (path.EndsWith("/"))
        {
            path = path.Substring(0, path.Length - 1);
        }
        try
        {
            if (FileIsExists(path))
                File.Delete(path);

            if (Directory.Exists(path))
                Directory.Delete(path, true);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogFormat("Can't remove file or directory:{0}", path);
        }
        return false;
    }

    /// <summary>
    /// Moves each listed file, in array order, from PatchPath to the same relative name under
    /// savePath. The first bad path, missing source or failed move returns false and leaves earlier
    /// moves in place. An empty list returns true.
    /// </summary>
    public bool SaveAssetBundleFiles(DownloadFilesInfo filesInfo)
    {
        for (int i = 0; i < filesInfo.files.Length; i++)
        {
            var fileName = filesInfo.files[i].fileName;
            var sourcePath = Path.Combine(AssetBundleUtilities.PatchPath, fileName);
            var destinPath = Path.Combine(filesInfo.savePath, fileName);
            var destinDirPath = Path.GetDirectoryName(destinPath);

            if (!IsInsideDirectory(AssetBundleUtilities.PatchPath, sourcePath) || !IsInsideDirectory(filesInfo.savePath, destinPath))
            {
                Debug.LogFormat("Moving file failed while apply patch files:{0}", fileName);
                return false;
            }

            if (!FileIsExists(sourcePath))
                return false;

            // File.Move does not overwrite, so any file or directory already at the destination is
            // removed first. The removal's result is not checked.
            this.RemoveFileOrDirectory(destinPath);
            try
            {
                CreateDirectoryIfNotExists(destinDirPath);
                File.Move(sourcePath, destinPath);
            }
            catch (Exception e)
            {
                Debug.LogFormat("Moving file failed while apply patch files:{0}", fileName);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Also replaces a plain file at path with a directory.
    /// </summary>
    public bool CreateDirectoryIfNotExists(string path)
    {
        if (path.EndsWith("/"))
        {
            path = path.Substring(0, path.Length - 1);
        }
        try
        {
            if (FileIsExists(path) )
            {
                File.Delete(path);
            }

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return true;
        }
        catch (Exception e)
        {
            Debug.LogFormat("Error while force create directory:{0}", path);
        }
        return false;
    }

    /// <summary>
    /// Removes the patch root whether it is a directory (recursively) or a stray file. The result
    /// is true when neither exists.
    /// </summary>
    public bool RemovePatchDir()
    {
        var path = AssetBundleUtilities.PatchPath;
        if (path.EndsWith("/"))
        {
            path = path.Substring(0, path.Length - 1);
        }
        try
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else if(FileIsExists(path))
                File.Delete(path);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("Can't remove patch dir");
        }
        return false;
    }

    /// <summary>
    /// Null or empty input returns false before parsing, and JSON that JsonUtility rejects lands in
    /// the catch. data is assigned only on success, so after a false return the caller's value is
    /// untouched.
    /// </summary>
    public bool ParseBytesToDownloadFileData(byte[] bytes, ref DownloadFileData data)
    {
        if (bytes == null || bytes.Length == 0)
            return false;

        var reader = new StreamReader(new MemoryStream(bytes));
        try
        {
            data = JsonUtility.FromJson<DownloadFileData>(reader.ReadToEnd());
            return true;
        }
        catch (Exception e)
        {
            Debug.LogFormat("Can't parse bytes");
        }

        return false;
    }
}
