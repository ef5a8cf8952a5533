/*
 * The files the binary carries in Resources and releases to the documents folder (today the
 * LuaScript VFS package), and the record of the local version: a text file "a.b.c.d" in the
 * documents folder. A missing or bad record reads as 0.0.0.0, so a first run releases the files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public static class BDFileDef
{
    public enum BDFILE_TYPE
    {
        BDFILE_TYPE_VFS = BDFileInfo.TYPE_STREAM,
        BDFILE_TYPE_ASSETBUNDLE = BDFileInfo.TYPE_ASSETBUNDLE,
    }

    const string LOCAL_VERSION_FILE = "_VERSION.bytes";

    // internalAssetPath is a Resources name (no extension), documentPathname is relative to
    // DirDefine.DOCUMENT_DIR; VFSManager keys a package by its file name without extension.
    static readonly BDFileInfo[] files = new BDFileInfo[]
    {
        new BDFileInfo(BDFileInfo.TYPE_STREAM, "BinaryData/LuaScript", "LuaScript.vfs"),
    };

    public static BDFileInfo[] GetFilesByType(BDFILE_TYPE type)
    {
        List<BDFileInfo> result = new List<BDFileInfo>();
        foreach (BDFileInfo info in files)
        {
            if (info.fileType == (int)type)
            {
                result.Add(info);
            }
        }
        return result.ToArray();
    }

    static string GetLocalVersionFilepath()
    {
        return Path.Combine(DirDefine.DOCUMENT_DIR, LOCAL_VERSION_FILE);
    }

    public static VersionData ReadLocalVersionData()
    {
        VersionData vd = new VersionData();
        string filepath = GetLocalVersionFilepath();
        try
        {
            if (File.Exists(filepath))
            {
                string text = BaseHelper.TrimBom2Utf8(File.ReadAllBytes(filepath)).Trim();
                if (!vd.Load(text))
                {
                    Debug.LogWarning(string.Format("Local version record is bad: {0}", text));
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Read local version fail: {0}", e.Message));
        }
        return vd;
    }

    public static void WriteLocalVersionData(VersionData vd)
    {
        try
        {
            BaseHelper.MakDirValid(DirDefine.DOCUMENT_DIR);
            File.WriteAllText(GetLocalVersionFilepath(), vd.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Write local version fail: {0}", e.Message));
        }
    }

    /// <summary>
    /// Copies every carried file to the documents folder. The release flag stays on disk if a copy
    /// fails, so the next start releases again.
    /// </summary>
    public static bool ReleaseFils()
    {
        try
        {
            // the patch folder is part of the released layout (a major patch's download lists it)
            BaseHelper.MakDirValid(DirDefine.DOCUMENT_PATCH_DIR);
            PatchFileUpdate.MarkReleaseFileFlag();
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Mark release flag fail: {0}", e.Message));
            return false;
        }

        foreach (BDFileInfo info in files)
        {
            string dst = Path.Combine(DirDefine.DOCUMENT_DIR, info.documentPathname);
            if (!VfsHelper.ReleaseAssetToPersistent(dst, info.internalAssetPath))
            {
                return false;
            }
        }

        PatchFileUpdate.ClearReleaseFileFlag();
        return true;
    }
}
