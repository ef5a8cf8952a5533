using System;
using UnityEngine;
using System.Collections;
using System.Security;
using System.Collections.Generic;

public class AutoPatchServer : MonoBehaviourX
{
    public delegate void TaskCallback(bool succ);

    const float RETRY_TIME = 5;
    string patchUpdateFileUrl = string.Empty;

    private void Awake()
    {        
        scope.Listen("EnterVersionCheck", new CALLBACK(OnEnterVersionCheck));
    }

    private void OnEnterVersionCheck(object[] args)
    {
        GameLog.Procedure("AutoPatch: Version Update Start...");
        Eventer.Fire("ServerVersionFileDownloadStart");
        DownloadManager.Ins.Download(GlobeVar.cdnUrl, OnVersionFileDownload);
    }

    IEnumerator DownloadPatchFile(string url, TaskCallback taskCallback)
    {
        while (true)
        {
            long fileSize = 0;
            yield return StartCoroutine(PatchFileUpdate.GetRemoteFileSize(url, (_url, size) =>
            {
                fileSize = size;
            },RETRY_TIME));

            Eventer.Fire("StartDownloadingFile", new object[] { url, fileSize });
            if(fileSize == 0)
            {
                Debug.Log((string.Format("无法获取远程文件信息: {0}", url)));
                yield return new WaitForSeconds(2);
                continue;
            }

            object[] args = new object[] { url };
            int errType = DownloadState.DS_DOWNLOADING;
            DownloadManager.Ins.Download(url, (error, _url, www) =>
            {
                errType = PatchFileUpdate.PatchFileDownload(error, _url, www);
            });
            //patch包下载中
            while (errType == DownloadState.DS_DOWNLOADING)
            {
                yield return null;
            }
            switch (errType)
            {
                case DownloadState.DS_OK:
                    Debug.Log((string.Format("补丁包下载成功: {0}", url)));
                    Eventer.Fire("DownloadingFileDone", args);
                    taskCallback(true);
                    break;
                case DownloadState.DS_WRITE_FILE_FAIL:
                    Debug.LogError((string.Format("补丁包写入失败: {0}", url)));
                    Eventer.Fire("DownloadFileWriteError", args);
                    taskCallback(false);
                    break;
                case DownloadState.DS_DOWNLOAD_FAIL:
                    Debug.LogError((string.Format("补丁包下载失败: {0}", url)));
                    yield return new WaitForSeconds(2);
                    Debug.LogError((string.Format("Download Again: {0}", url)));
                    continue;
                default:
                    continue;
            }
            break;
        }
    }

    private void OnVersionUpdateFinish()
    {
        GameLog.Procedure("AutoPatch: Version Update Finish!");
        Eventer.Fire("LeaveVersionCheck");
        Eventer.Fire("VersionUpdateFinished");
    }

    IEnumerator StartDownloadPatchFiles(string xmlString)
    {
        SecurityElement root = XmlReadHandle.ReadString(xmlString);
        List<PatchFileTask> tasks = PatchAssist.GetPatchTasks(GlobeVar.localVersion, GlobeVar.serverVersion, root);
        int count = tasks.Count;
        if (count == 0)
        {
            Eventer.Fire("CdnPatchFileInvalid");
            yield break;
        }

        Eventer.Fire("StartVersionPatchTask", new object[] { count });

        for (int i = 0; i < tasks.Count; ++i)
        {
            PatchFileTask task = tasks[i];
            Eventer.Fire("NewVersionBatchDownload", new object[] { GlobeVar.localVersion, task.version });

            bool taksSucc = false;
            yield return StartCoroutine(DownloadPatchFile(task.url, (succ) =>
            {
                taksSucc = succ;
            }));

            if (!taksSucc)
            {
                yield break;
            }
            GlobeVar.localVersion.SetValue(task.version);
            if (task.version.IsMajorVersion())
            {
                PatchAssist.RemoveAllMinFiles();
            }
        }

        string failFilepath = string.Empty;
        if (!PatchFileUpdate.ReleasePatchFiles(tasks, ref failFilepath))
        {
            Eventer.Fire("DownloadFileWriteError", new object[] { failFilepath });
        }
        else
        {
            BDFileDef.WriteLocalVersionData(GlobeVar.localVersion);
            OnVersionUpdateFinish();
        }
    }

    void ServerVersionFileDownloadRetry()
    {
        GameLog.Procedure("AutoPatch: ServerVersionFileDownloadRetry!");
        OnEnterVersionCheck(null);
    }

    void ServerPatchFileDownloadStart()
    {
        Eventer.Fire("ServerPatchFileDownloadStart");
        DownloadManager.Ins.Download(patchUpdateFileUrl, OnPatchListDownload);
    }

    void OnPatchListDownload(string error, string url, WWW www)
    {
        if(error !=null)
        {
            Debug.LogError(string.Format("{0}, {1}", error, url));
            Eventer.Fire("ServerPatchFileDownloadFail");
            Invoke("ServerPatchFileDownloadStart", RETRY_TIME);
            return;
        }
        StartCoroutine(StartDownloadPatchFiles(BaseHelper.TrimBom2Utf8(www.bytes)));
    }

    void OnVersionFileDownload(string error, string url, WWW www)
    {
        if (error != null)
        {
            Debug.LogError(string.Format("{0}, {1}", error, url));
            Eventer.Fire("ServerVersionFileDownloadFail");
            Invoke("ServerVersionFileDownloadRetry", RETRY_TIME);
            return;
        }

        SecurityElement root = XmlReadHandle.ReadBytes(www.bytes);

        string tempVersionStr = XmlReadHandle.GetAttribute(root, "current");
        if (!GlobeVar.serverVersion.Load(tempVersionStr))
        {
            Eventer.Fire("ServerVersionFileInvalid");
            return;
        }

        VersionData binaryVersion = GlobeVar.serverVersion.Clone();
        binaryVersion.NormalizeToBinaryVersion();
        VersionData tempBinaryVersion = GlobeVar.binaryVersion.Clone();
        tempBinaryVersion.NormalizeToBinaryVersion();
        if (!binaryVersion.Equal(tempBinaryVersion))
        {
            string installUrl = string.Empty;
            SecurityElement eInstall = XmlReadHandle.FindChildByName(root, "install");
            if (eInstall != null)
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    installUrl = XmlReadHandle.GetAttribute(eInstall, "android");
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    installUrl = XmlReadHandle.GetAttribute(eInstall, "ios");
                }
                else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                {
                    installUrl = XmlReadHandle.GetAttribute(eInstall, "win32");
                }
                
                if (string.IsNullOrEmpty(installUrl))
                {
                    Debug.LogError("install url is empty!");
                }
            }
            Eventer.Fire("VersionNeedInstallNewBinary", new object[] { installUrl });
            return;
        }

        if(GlobeVar.serverVersion.Equal(GlobeVar.localVersion))
        {
            OnVersionUpdateFinish();
            return;
        }

        if(GlobeVar.serverVersion.Great(GlobeVar.localVersion))
        {
            string platformName = string.Empty;
        #if UNITY_ANDROID
            platformName = "android";
        #elif UNITY_IPHONE
            platformName = "ios";
        #elif UNITY_STANDALONE_WIN || UNITY_EDITOR
            platformName = "win32";
        #endif

            patchUpdateFileUrl = XmlReadHandle.GetAttribute(root, platformName);
            ServerPatchFileDownloadStart();
            return;
        }

        GameLog.Procedure(string.Format("AutoPatch Error: local={0}, server={1}. #1", GlobeVar.localVersion, GlobeVar.serverVersion));
        OnVersionUpdateFinish();
    }
}
