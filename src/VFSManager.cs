/*
 * Keeps virtual file packages open by name and routes reads to them. The first path segment of a
 * filename picks the package, which LoadAllPackage registered under its file name without
 * extension when it opened every VFS file BDFileDef lists. Reads with no segment or an unloaded
 * package return an empty string or null instead of throwing.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;

// 虚拟文件系统节点
public struct VFSNode
{
    public long offset;
    public long size;

    public VFSNode(long _offset, long _size)
    {
        offset = _offset;
        size = _size;
    }
}


public class VFSManager : Singleton<VFSManager>
{
    Dictionary<string, VFSPackage> packages = new Dictionary<string, VFSPackage>();
	
	/// <summary>
	/// For "ui/main.txt" this returns "ui". A name with no '/' gives an empty string, which both
	/// readers treat as not found.
	/// </summary>
	public string GetRootPackageName(string filename)
	{
		int index = filename.IndexOf ('/');
		if (index == -1)
						return string.Empty;

		return filename.Substring (0, index);
	}

	public string ReadText(string filename)
	{
		string rootPackageName = GetRootPackageName (filename);
		if (rootPackageName.Length == 0)
						return string.Empty;

		VFSPackage package;
		if (!packages.TryGetValue (rootPackageName, out package))
						return string.Empty;

		return package.ReadText (filename);
	}

	public byte[] ReadBytes(string filename)
	{
		string rootPackageName = GetRootPackageName (filename);
		if(rootPackageName.Length == 0) 
		{
			Debug.LogWarning(string.Format("Read Fail, packageName={0}", rootPackageName));
			return null;
		}
		
		VFSPackage package;
		if (!packages.TryGetValue (rootPackageName, out package)) 
		{
			Debug.LogWarning(string.Format("Read Fail, can't found package: {0}", rootPackageName));
			return null;
		}
		
		return package.ReadBytes (filename);
	}

	// 加载一个资源包
    private bool LoadPackage(string path, string filename)
    {
		string pathFilename = Path.Combine (path, filename);
		if (!System.IO.File.Exists (pathFilename))
		{
			Debug.LogError(string.Format("VFSManager, file not exists: {0}", pathFilename));
			return false;
		}

		// The stream is not closed here; it is handed to the package through Load.
		FileStream fs = System.IO.File.OpenRead (pathFilename);
        if (fs == null)
        {
			Debug.LogError(string.Format("VFSManager, load package fail: {0}", pathFilename));
			return false;
		}

		string key = Path.GetFileNameWithoutExtension (filename);
        VFSPackage package = new VFSPackage();
        package.Load(fs);
        // Add throws if two files share the same name without extension.
        packages.Add(key, package);

		return true;
    }


	// 框架会调用这个接口去实现资源包的加载
	public void LoadAllPackage()
	{
		// Starts from an empty set so a reload does not collide with keys already present. Each
		// file that fails to load is logged and skipped.
		UnloadAllPackage();

		BDFileInfo[] files = BDFileDef.GetFilesByType(BDFileDef.BDFILE_TYPE.BDFILE_TYPE_VFS);
		for (int i = 0; i < files.Length; i++)
		{
			LoadPackage(DirDefine.DOCUMENT_DIR , files[i].documentPathname);
		}
	}

	// 当游戏结束时，手动清理资源
    public void UnloadAllPackage()
    {
        foreach (KeyValuePair<string, VFSPackage> it in packages)
        {
            VFSPackage package = it.Value;
            package.Unload();
        }

        packages.Clear();
    }


}
