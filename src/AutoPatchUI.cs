/*
 * Shows auto-patch progress by reacting to events registered through scope.Listen.
 * EnterVersionCheck instantiates a panel prefab under _ROOT/_UI_ROOT and LeaveVersionCheck
 * destroys it. The other handlers write hints, file names, sizes and two progress bars into the
 * panel, and drop their event when no panel is loaded. File progress is tracked for one url
 * between StartDownloadingFile and DownloadingFileDone, and the overall bar is derived from the
 * count of finished files. GameVersionInitFailed takes a separate route: it draws a full-screen
 * message through OnGUI, using a font read from an embedded asset bundle, and the enabled flag
 * gates that drawing.
 */
using System;
using System.IO;
using UnityEngine;

public class AutoPatchUI : MonoBehaviourX
{
    /// <summary>
    /// Font size at a 720-pixel screen height. OnGUI scales it linearly, so a 1080-pixel screen
    /// gives 35 * 1080 / 720 = 52.
    /// </summary>
    private const int guiFontSize = 35;

    /// <summary>
    /// Root instance of the instantiated panel. IsLoaded tests it, and GetComponentByName searches
    /// beneath it.
    /// </summary>
    private GameObject UIObject = null;

    // ProgressData
    private UILabel FileProgressPrecent = null;
    private UISlider FileProgressBar = null;
    private UILabel FileProgressName = null;

    /// <summary>
    /// Url of the file whose progress is displayed. Progress events for any other url are ignored,
    /// and it is emptied when a file finishes so late events stop matching.
    /// </summary>
    private String CurrentDownloadFile = null;
    /// <summary>
    /// Size in bytes of the current file. It is multiplied by the progress fraction to display the
    /// bytes received.
    /// </summary>
    private long CurrentDownloadFileSize = 0;

    private UILabel VersionProgressName = null;
    private UILabel VersionProgressPrecent = null;
    private UISlider VersionProgressBar = null;

    private GameObject ProgressMain = null;
    private GameObject InstallNewBinaryBtn = null;

    private UILabel Hint = null;
    string installUrl = string.Empty;

    /// <summary>
    /// Number of files in the current patch task, used as the denominator of the overall bar.
    /// CurrentDownloadNum counts the files already finished.
    /// </summary>
    private int DownloadTotalNum = 0;
    private int CurrentDownloadNum = 0;

    /// <summary>
    /// The font, style and text below serve only the OnGUI fallback. While guiHintContent is empty,
    /// OnGUI draws nothing.
    /// </summary>
    private Font guiFont = null;
    private GUIStyle guiStyle = new GUIStyle();
    private string guiHintContent = string.Empty;

    /// <summary>
    /// All listeners are registered up front. The component is then disabled so OnGUI stays idle
    /// until LoadUI or an init failure enables it.
    /// </summary>
    void Awake()
    {
        guiStyle.alignment = TextAnchor.MiddleCenter;
        guiStyle.normal.textColor = new Color(255f, 255f, 255f);

        scope.Listen("GameVersionInitFailed", OnGameVersionInitFailed);
        scope.Listen("EnterVersionCheck", OnEnterVersionCheck);
        scope.Listen("LeaveVersionCheck", OnLeaveVersionCheck);
        scope.Listen("DownloadFileWriteError", OnDownloadFileWriteError);
        scope.Listen("DownloadingFileProgress", OnDownloadingFileProgress);
        scope.Listen("DownloadingFileDone", OnDownloadingFileDone);
        scope.Listen("StartDownloadingFile", OnStartDownloadingFile);
        scope.Listen("StartVersionPatchTask", OnStartVersionPatchTask);
        scope.Listen("NewVersionBatchDownload", OnNewVersionBatchDownload);
        scope.Listen("ServerVersionFileDownloadFail", OnServerVersionFileDownloadFail);
        scope.Listen("ServerVersionFileDownloadStart", OnServerVersionFileDownloadStart);
        scope.Listen("ServerVersionFileInvalid", OnServerVersionFileInvalid);
        scope.Listen("ServerPatchFileDownloadStart", OnServerPatchFileDownloadStart);
        scope.Listen("ServerPatchFileDownloadFail", OnServerPatchFileDownloadFail);
        scope.Listen("CdnPatchFileInvalid", OnCdnPatchFileInvalid);
        scope.Listen("VersionNeedInstallNewBinary", OnVersionNeedInstallNewBinary);

        enabled = false;
    }

    /// <summary>
    /// Finds a named child of UIObject and returns its component of type T, or null when no such
    /// child exists. It needs UIObject, so it is used only after instantiation in LoadUI.
    /// </summary>
    T GetComponentByName<T>(string name) where T : Component
    {
        GameObject obj = GameObjectHelper.FindChildByName(UIObject, name, true);
        if (obj)
        {
            return obj.GetComponent<T>();
        }
        return null;
    }

    bool IsLoaded()
    {
        return UIObject != null;
    }

    /// <summary>
    /// Each failing step logs an error and returns false before enabled is set. The panel is
    /// created only when the prefab and the UI root are both found.
    /// </summary>
    bool LoadUI()
    {
        GameObject prefab = ResourceMgr.Load("UILayout/AutoPatch/UIPanelAutoPatch") as GameObject;
        if (prefab == null)
        {
            Debug.LogError(string.Format("AutoPatchUI Load Prefab: {0} Fail!", "UILayout/AutoPatch/UIPanelAutoPatch"));
            return false;
        }

        GameObject uiRoot = GameObject.Find("_ROOT/_UI_ROOT");
        if (uiRoot == null)
        {
            Debug.LogError(string.Format("AutoPatchUI Load UI Root Fail!"));
            return false;
        }

        UIObject = NGUITools.AddChild(uiRoot, prefab);
        if (UIObject == null)
        {
            Debug.LogError(string.Format("AutoPatchUI AddChild Fail!"));
            return false;
        }

        UIObject.name = prefab.name;

        // The progress area stays hidden until OnStartVersionPatchTask shows it.
        ProgressMain = GameObjectHelper.FindChildByName(UIObject, "Main", true);
        if (ProgressMain != null)
        {
            ProgressMain.SetActive(false);
        }

        FileProgressPrecent = GetComponentByName<UILabel>("FileProgressPrecent");
        FileProgressBar = GetComponentByName<UISlider>("FileProgressBar");
        FileProgressName = GetComponentByName<UILabel>("FileProgressName");
        VersionProgressName = GetComponentByName<UILabel>("VersionProgressName");
        VersionProgressPrecent = GetComponentByName<UILabel>("VersionProgressPrecent");
        VersionProgressBar = GetComponentByName<UISlider>("VersionProgressBar");
        Hint = GetComponentByName<UILabel>("Hint");

        // These widgets are used without null checks here and in the handlers, so the prefab must
        // contain each named child.
        FileProgressName.text = string.Empty;
        FileProgressBar.value = 0;
        FileProgressPrecent.text = string.Empty;
        VersionProgressName.text = string.Empty;
        VersionProgressPrecent.text = string.Empty;
        VersionProgressBar.value = 0;

        // The install button stays hidden until OnVersionNeedInstallNewBinary supplies a url and
        // reveals it.
        InstallNewBinaryBtn = GameObjectHelper.FindChildByName(UIObject, "OpenInstallURL", true);
        if (InstallNewBinaryBtn != null)
        {
            InstallNewBinaryBtn.SetActive(false);
            UIEventListener.Get(InstallNewBinaryBtn).onClick = OnOpenInstallBinaryWeb;
        }

        enabled = true;

        return true;
    }

    /// <summary>
    /// Destroys the panel and disables the component, which also stops OnGUI.
    /// </summary>
    void UnloadUI()
    {
        if (UIObject != null)
        {
            GameObject.Destroy(UIObject);
        }
        enabled = false;
    }

    void OnDownloadFileWriteError(object [] args)
    {
        // Events can arrive while no panel exists. Returning here avoids touching widgets that are
        // not there.
        if (!IsLoaded())
        {
            return;
        }
        Hint.text = "写入更新文件失败，请清理空间后重启游戏!";
    }

    void OnCdnPatchFileInvalid(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        // Shows the local and server versions so the mismatch is visible.
        string text = string.Format("服务器版本文件无效,无法进行版本更新\n本地版本{0}, 服务器版本{1}",
            GlobeVar.localVersion.ToString(), GlobeVar.serverVersion.ToString());
        Hint.text = text;
    }

    void OnVersionNeedInstallNewBinary(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        // Compares the binary version, not the local version, with the server version.
        string text = string.Format("与服务器版本不一致，请安装新版本\n本地版本{0}, 服务器版本{1}",
                         GlobeVar.binaryVersion.ToString(), GlobeVar.serverVersion.ToString());

        Hint.text = text;
        // args[0] is expected to be the install url string. Any other type yields null through
        // `as`, and the button click then does nothing.
        installUrl = args[0] as string;
        if (InstallNewBinaryBtn != null)
        {
            InstallNewBinaryBtn.SetActive(true);
        }
    }

    void OnServerVersionFileDownloadFail(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        // A failed version-file download shows the same connecting hint as the start event, with
        // two dots instead of three.
        Hint.text = "正在连接服务器..";
    }

    void OnServerVersionFileInvalid(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        Hint.text = "更新服务器版本文件非法";
    }

    void OnServerPatchFileDownloadStart(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        Hint.text = "请稍等，正在更新..";
    }

    void OnServerPatchFileDownloadFail(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        // Same hint as OnServerPatchFileDownloadStart with one extra dot, so a retry after a
        // failure still reads as progress.
        Hint.text = "请稍等，正在更新...";
    }

    void OnStartVersionPatchTask(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        // args[0] must be a boxed int. It becomes the divisor for the overall bar in
        // OnDownloadingFileProgress.
        DownloadTotalNum = (int)args[0];
        if (ProgressMain != null)
        {
            ProgressMain.SetActive(true);
        }
    }

    void OnNewVersionBatchDownload(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        VersionData current = (VersionData)args[0];
        VersionData target = (VersionData)args[1];
        // args[0] and args[1] must be VersionData, shown as "current -> target".
        VersionProgressName.text = string.Format("{0} -> {1}", current.ToString(), target.ToString());
    }

    /// <summary>
    /// Picks the unit by strict greater-than. 1,536 gives "1.50K", 3,145,728 gives "3.00M", and
    /// exactly 1,024 stays in bytes.
    /// </summary>
    static string FormatSize(float sz)
    {
        if (sz > 1024 * 1024)
        {
            float m = sz / (1024 * 1024);
            return string.Format("{0:N2}M", m);
        }
        else if (sz > 1024)
        {
            float k = sz / 1024;
            return string.Format("{0:N2}K", k);
        }
        return string.Format("{0:N2}B", sz);
    }

    void OnDownloadingFileProgress(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        string url = (string)args[0];
        float level = (float)args[1];
        if (url == CurrentDownloadFile)
        {
            FileProgressBar.value = level;
            FileProgressPrecent.text = FormatSize(CurrentDownloadFileSize * level) + "/" + FormatSize(CurrentDownloadFileSize);
            // The overall bar is (finished files + current fraction) / total. With 3 files, 1
            // finished and the current one at 0.5, that is (1 + 0.5) / 3 = 0.5.
            float unit = 1.0f / DownloadTotalNum;
            float versionLevel = (CurrentDownloadNum + level) * unit;
            VersionProgressBar.value = versionLevel;
        }
    }

    void OnDownloadingFileDone(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        // Counts the finished file so the next file's progress starts from a higher base on the
        // overall bar.
        ++CurrentDownloadNum;
        FileProgressBar.value = 1f;
        CurrentDownloadFile = string.Empty;
        FileProgressPrecent.text = "100.00%";
    }

    void OnStartDownloadingFile(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        string path = (string)args[0];
        // args[1] must be a boxed long. Unboxing another numeric type here throws.
        CurrentDownloadFileSize = (long)args[1];
        FileProgressBar.value = 0f;
        CurrentDownloadFile = path;
        FileProgressName.text = string.Format("{0}", Path.GetFileName(CurrentDownloadFile));
        // A placeholder that stays until the first matching progress event replaces it with sizes.
        FileProgressPrecent.text = "正在获取更新文件信息";
    }

    void OnServerVersionFileDownloadStart(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        Hint.text = "正在连接服务器...";
    }

    /// <summary>
    /// Resets the counters so each check starts the overall bar from zero. Unlike the other
    /// handlers, it has no IsLoaded guard.
    /// </summary>
    void OnEnterVersionCheck(object[] args)
    {
        DownloadTotalNum = 0;
        CurrentDownloadNum = 0;
        LoadUI();
    }
    void OnLeaveVersionCheck(object[] args)
    {
        if (!IsLoaded())
        {
            return;
        }
        UnloadUI();
    }
    /// <summary>
    /// Wired to the install button's onClick in LoadUI. It opens the url stored by
    /// OnVersionNeedInstallNewBinary, if one was stored.
    /// </summary>
    public void OnOpenInstallBinaryWeb(GameObject obj)
    {
        if (!String.IsNullOrEmpty(installUrl))
        {
            Application.OpenURL(installUrl);
        }
    }

    /// <summary>
    /// Code 1 asks for a reinstall and code 2 reports a full disk. Any other code leaves
    /// guiHintContent as it was, so OnGUI may draw nothing even though the component is now
    /// enabled.
    /// </summary>
    void OnGameVersionInitFailed(object[] args)
    {
        int code = (int)args[0];
        if (code == 1)
        {
            guiHintContent = "游戏数据异常，请重新安装游戏";
        }
        else if (code == 2)
        {
            guiHintContent = "磁盘空间不足，请清理空间后重启游戏";
        }

        LoadGuiFont();
        enabled = true;
    }

    /// <summary>
    /// Loads the font only once. If the text asset, bundle or font is missing, guiFont stays null
    /// and the next call tries again.
    /// </summary>
    void LoadGuiFont()
    {
        if (guiFont != null)
        {
            return;
        }

        TextAsset text = Resources.Load("BinaryData/Assetbundle/UIFont") as TextAsset;
        if (text != null)
        {
            // The font bundle is shipped as raw bytes in a TextAsset and turned into an
            // AssetBundle in memory.
            AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(text.bytes);
            if (bundle != null)
            {
                string name = "UIFont/Content".ToLower();
                guiFont = bundle.Load(name) as Font;
            }
        }
    }

    /// <summary>
    /// Draws the hint centred over the whole screen, with the font size scaled to the screen
    /// height.
    /// </summary>
    void OnGUI()
    {
        if (String.IsNullOrEmpty(guiHintContent))
        {
            return;
        }

        GUI.skin.font = guiFont;
        guiStyle.fontSize = guiFontSize * Screen.height / 720;
        GUI.Label(new Rect(0, 0, Screen.width, Screen.height), guiHintContent, guiStyle);
    }
}
