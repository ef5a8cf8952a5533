/*
 * Plans a chain of patch downloads from a source version to a target version. Each child of an XML
 * element describes one patch through prev, next and url attributes. GetNextConfig picks one step,
 * first trying entries whose prev matches the current version normalized to its major version,
 * then entries matching the exact version. GetPatchTasks repeats this until it reaches the target
 * and returns an empty list if it cannot. RemoveAllMinFiles deletes patch-directory files whose
 * names parse as non-major versions.
 */
using System.IO;
using System.Collections.Generic;
using System.Security;

public class PatchFileTask
{
    public VersionData version = new VersionData();
    public string url = string.Empty;
}

public static class PatchAssist
{
    /// <summary>
    /// Among children whose prev equals currentVersion, keeps the greatest next that is not above
    /// target. Children whose prev or next does not parse are skipped. For example, with candidates
    /// B and D where B &lt; target &lt; D, D is rejected and B is chosen. Ties keep the first child
    /// seen.
    /// </summary>
    public static bool _GetNextConfig(SecurityElement root, VersionData currentVersion, VersionData target, 
        out SecurityElement nextNode, out VersionData nextVersion)
    {
        SecurityElement oNextNode = null;
        VersionData oNextVersion = null;

        if (root.Children != null)
        {
            foreach (SecurityElement item in root.Children)
            {
                // 从cn.xml文件读条目
                VersionData prev = new VersionData();
                if (!prev.Load(XmlReadHandle.GetAttribute(item, "prev")))
                {
                    continue;
                }

                VersionData next = new VersionData();
                if (!next.Load(XmlReadHandle.GetAttribute(item, "next")))
                {
                    continue;
                }

                // 配置文件条目必须是当前版本的升级连续，目标版本号必须比next高或相等
                if (!prev.Equal(currentVersion))
                {
                    continue;
                }

                if (next.Great(target))
                {
                    continue;
                }

                if (oNextVersion == null)
                {
                    oNextVersion = next;
                    oNextNode = item;
                }
                else if (next.Great(oNextVersion))
                {
                    oNextVersion = next;
                    oNextNode = item;
                }
            }
        }
        nextVersion = oNextVersion;
        nextNode = oNextNode;
        // Returns false, with both outputs null, when no child qualifies.
        return (oNextVersion != null);
    }

    public static bool GetNextConfig(VersionData current, SecurityElement root, VersionData target,
           out SecurityElement nextNode, out VersionData nextVersion)
    {
        /// 首先尝试获取整版本的升级数据
        VersionData oCurrentVersion = new VersionData();
        oCurrentVersion.SetValue(current);
        // The major-version route can jump over several minor patches. It is accepted only if its
        // next is strictly greater than current.
        oCurrentVersion.NormalizeToMajorVersion();
        if (_GetNextConfig(root, oCurrentVersion, target, out nextNode, out nextVersion)
            && nextVersion.Great(current))
        {
            return true;
        }

        /// 再尝试获取小版本的升级数据
        if (_GetNextConfig(root, current, target, out nextNode, out nextVersion)
            && nextVersion.Great(current))
        {
            return true;
        }

        return false;
    }

    public static List<PatchFileTask> GetPatchTasks(VersionData source, VersionData target, SecurityElement root)
    {
        List<PatchFileTask> taskList = new List<PatchFileTask>();
        source = source.Clone(); // walk on a copy: the caller's version (GlobeVar.localVersion) stays until a patch is in
        SecurityElement node = null;
        VersionData nextSource;
        // Each accepted step is strictly greater than the current source, so the walk moves upward
        // until no entry qualifies.
        while (GetNextConfig(source, root, target, out node, out nextSource))
        {
            PatchFileTask task = new PatchFileTask();
            task.version = nextSource;
            task.url = XmlReadHandle.GetAttribute(node, "url");
            taskList.Add(task);
            // Only an exact match with the target ends the walk successfully.
            if (nextSource.Equal(target))
            {
                return taskList;
            }
            source.SetValue(nextSource);
        }

        // 没找到目标版本对应的节点
        taskList.Clear();
        return taskList;
    }

    /// <summary>
    /// Keeps major-version files and files whose names do not parse. Directory.GetFiles throws if
    /// the directory is absent, and the method otherwise returns true.
    /// </summary>
    public static bool RemoveAllMinFiles()
    {
        string[] sz = Directory.GetFiles(DirDefine.DOCUMENT_PATCH_DIR);
        foreach (string filepath in sz)
        {
            string basename = Path.GetFileNameWithoutExtension(filepath);
            VersionData data = new VersionData();
            if (!data.Load(basename))
            {
                continue;
            }
            if (data.IsMajorVersion())
            {
                continue;
            }
            BaseHelper.ForceDeleteFile(filepath);
        }
        return true;
    }
}
