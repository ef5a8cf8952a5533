/*
 * Handles downloaded patch archives. PatchFileDownload writes a finished download into the cache
 * directory and returns a DownloadState code. ReleasePatchFiles extracts the cached archives in
 * version order into the binary directory, guarded by a flag file that exists only while
 * extraction is under way, so IsLastReleaseFileFailed can detect an interrupted run.
 * GetRemoteFileSize is a coroutine that reads Content-Length over HTTP and calls back exactly
 * once, with the size or with 0 on error or timeout.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;
using System.Net;

public static class PatchFileUpdate
{
    static string RELEASE_FILE = "_RELEASE.bytes";
    // where is the release file
    public static string GetReleaseFlagFilepath()
    {
        return Path.Combine(DirDefine.DOCUMENT_BINARY_DIR, RELEASE_FILE);
    }

    public static void MarkReleaseFileFlag()
    {
        string filepath = GetReleaseFlagFilepath();
        // if exist, cleanup first
        BaseHelper.ForceDeleteFile(filepath);

        // The content does not matter; only the file's existence is checked.
        File.WriteAllText(filepath, "temp");
    }

    public static void ClearReleaseFileFlag()
    {
        BaseHelper.ForceDeleteFile(GetReleaseFlagFilepath());
    }

    public static bool IsLastReleaseFileFailed()
    {
        if (File.Exists(GetReleaseFlagFilepath()))
        {
            return true;
        }
        return false;
    }

    // 将补丁包Url转为本地文件路径
    public static string CombineLocalPatchFilepath(string url)
    {
        // Only the last path segment of the url is kept, so two urls ending in the same file name
        // share one cache file.
        string filename = Path.GetFileName(url);
        return Path.Combine(DirDefine.PATCH_DL_CACHE, filename);
    }

    /// <summary>
    /// Orders archive paths by the version parsed from each file name without its extension. The
    /// results of Load are not checked.
    /// </summary>
    public static int SortePatchFiles(string a, string b)
    {
        VersionData aData = new VersionData();
        aData.Load(Path.GetFileNameWithoutExtension(a));
        VersionData bData = new VersionData();
        bData.Load(Path.GetFileNameWithoutExtension(b));
        return aData.CompareTo(bData);
    }

    public static bool ReleasePatchFiles(List<PatchFileTask> tasks, ref string failFilepath)
    {
        // trace
        Debug.Log("释放所有的补丁包文件...");

        // The flag is set before anything is unloaded or overwritten. It is cleared only after
        // every archive extracts, so a false return or a crash leaves it in place.
        MarkReleaseFileFlag();

        // unload existing package
        VFSManager.Ins.UnloadAllPackage();
        ResourceMgr.Ins.UnloadAllPackage();

        List<string> files = new List<string>();
        foreach (var item in tasks)
        {
            files.Add(CombineLocalPatchFilepath(item.url));
        }

        // sorte by versionId
        files.Sort(SortePatchFiles);

        foreach (string filepath in files)
        {
            if (!ZipAssist.Uncompress(filepath, DirDefine.DOCUMENT_BINARY_DIR))
            {
                failFilepath = filepath;
                Debug.LogError(string.Format("释放补丁包文件失败: {0}", filepath));
                return false;
            }
            // trace
            Debug.Log(string.Format("释放补丁包文件成功: {0}", filepath));
            // Each archive is deleted once it extracts. After a failure, the already-extracted
            // archives are gone and the failed one and any later ones remain.
            BaseHelper.ForceDeleteFile(filepath);
        }

        ClearReleaseFileFlag();
        return true;
    }

    /// <summary>
    /// A non-null error gives DS_DOWNLOAD_FAIL. Otherwise the bytes are written to the cache, and a
    /// throw or a length mismatch gives DS_WRITE_FILE_FAIL. When DownloadManager calls this, url
    /// has no t= query, so the cache name is clean.
    /// </summary>
    public static int PatchFileDownload(string error, string url, WWW www)
    {
        int ret = 0;
        if (error != null)
        {
            ret = DownloadState.DS_DOWNLOAD_FAIL;
            Debug.LogError(string.Format("Download Fail: {0}, {1}", url, error));
        }
        else
        {
            ret = DownloadState.DS_OK;
            BaseHelper.MakDirValid(DirDefine.PATCH_DL_CACHE);
            string filepath = CombineLocalPatchFilepath(url);
            BaseHelper.ForceDeleteFile(filepath);

            // 如果存储失败，统一返回下载失败
            try
            {
                File.WriteAllBytes(filepath, www.bytes);
                FileInfo info = new FileInfo(filepath);
                if (www.bytes.Length != info.Length)
                {
                    ret = DownloadState.DS_WRITE_FILE_FAIL;
                }
            }
            catch (Exception)
            {
                ret = DownloadState.DS_WRITE_FILE_FAIL;
            }
            GameLog.Procedure(string.Format("Download Finish: {0}", url));
        }
        return ret;
    }

    public delegate void RemoteFileSizeCallback(string url, long size);
    // get remote file size from the response header
    public static IEnumerator GetRemoteFileSize(string url, RemoteFileSizeCallback callback, float timeOut = 5f)
    {
        // The timeout is measured in real time from the coroutine's first step, 5 seconds by
        // default.
        float startTime = Time.realtimeSinceStartup;
        bool failed = false;
        try
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            // The response handler may run outside the main thread. It sets callback to null after
            // use, which ends the wait loop below.
            webRequest.BeginGetResponse((ar) =>
            {
                try
                {
                    HttpWebResponse httpWR = (HttpWebResponse)webRequest.EndGetResponse(ar);
                    long size = httpWR.ContentLength;
                    httpWR.Close();
                    if (callback != null)
                    {
                        callback(url, size);
                        callback = null;
                    }
                }
                catch (Exception)
                {
                    if (callback != null)
                    {
                        callback(url, 0);
                        callback = null;
                    }
                }

            }, null);
        }
        catch (Exception)
        {
            if (callback != null)
            {
                callback(url, 0);
                callback = null;
            }
            failed = true;
        }

        // Yielding false only pauses for one frame. The callback is already null, so the loop and
        // the final check are skipped and the coroutine ends.
        if (failed)
        {
            yield return false;
        }

        while (callback != null && Time.realtimeSinceStartup - startTime < timeOut)
        {
            yield return null;
        }

        // No answer arrived within timeOut, so size 0 is reported. A later response finds callback
        // null and does not call it again.
        if (callback != null)
        {
            callback(url, 0);
            callback = null;
        }
    }
}
