/*
 * Resolves asset names to loaded objects. Bundled asset bundles listed by BDFileDef are opened
 * first, then the patch files from the patch directory, and each bundle's "index" text asset maps
 * lower-case asset names to that bundle. Load checks a cache, then the bundle map, and falls back
 * to Resources.Load when no bundle holds the name. Clear unloads every held bundle and empties the
 * map and cache together, so LoadAllPackage must run again before bundle assets can be found. A
 * static task list, polled by Update, drives asynchronous resource and level loads that each carry
 * a Lua function.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Security;
using System;
using LuaInterface;

/// <summary>
/// 资源管理器（Resources+AssetBundle）
///     主要功能：
/// 		1. 直接读取Resources目录下的资源
/// 		2. 从AssetBunldle中读取资源（AssetBundle为新补丁系统生产出来的资源包）
/// 备注：
///     使用系统目录符号，这样方便查找Resources下的资源，如 "/UI/accountLayout"
/// </summary>
public class ResourceMgr : Singleton<ResourceMgr>
{
    public const char PATH_SYMBOLE = '/'; 	// filename中路径的分隔符
	
    /// <summary>
    /// Maps each asset name listed in a bundle's index to the bundle that holds it. A name listed
    /// by a later bundle replaces the earlier entry, so patches loaded after the internal files
    /// take precedence.
    /// </summary>
    Dictionary<string, AssetBundle> assetbundles = new Dictionary<string, AssetBundle>();
	/// <summary>
	/// Every bundle opened, including those without an index, so that Clear can unload them all.
	/// </summary>
	List<AssetBundle> assetbundlHolds = new List<AssetBundle>();
	/// <summary>
	/// Keyed by the url exactly as passed. A url that no bundle lists is stored as null, so later
	/// lookups of that url skip the bundle map.
	/// </summary>
	Dictionary<string, UnityEngine.Object> caches = new Dictionary<string, UnityEngine.Object>();	// 从AssetsBundle中Load的资源列表

    #region Load Assetbundles

    /// <summary>
    /// Parses the index XML and collects the File attribute of each child element, skipping
    /// children where it is empty. A null root or a root with no children gives an empty list.
    /// </summary>
    private List<string> LoadAssetbundleIndex(string str)
    {
        List<string> files = new List<string>();
        SecurityElement xee = XmlReadHandle.ReadString(str);
        {
            if (xee != null && xee.Children != null)
            {
                foreach (SecurityElement xe in xee.Children)
                {
                    string value = XmlReadHandle.GetAttribute(xe, "File");
                    if (value.Length > 0)
                    {
                        files.Add(value);
                    }
                }
            }
        }

        return files;
    }

	// 框架会调用这个接口去实现资源包的加载
	public void LoadAllPackage() 
	{
		Clear();
		_LoadAllPackage();
	}

	// 当游戏结束时，手动清理资源
	public void UnloadAllPackage()
	{
		Clear();
	}

    /// <summary>
    /// Opens one bundle from disk after normalizing its separators, and keeps it for unloading even
    /// if reading the index then fails. A bundle without an "index" asset counts as success but
    /// adds no names; one whose index is not a TextAsset returns false.
    /// </summary>
    bool _LoadPackage(string _filename)
    {
		string filename = VfsHelper.NormalizePath(_filename);

		GameLog.Procedure("ResourceMgr: prepare load " + filename);
		AssetBundle assetbundle = AssetBundle.CreateFromFile(filename);
		if (assetbundle == null)
		{
			Debug.LogError(string.Format("ResourceMgr load assetbundle:{0} fail, assetbundle = null!", filename));
			return false;
		}

		assetbundlHolds.Add(assetbundle);

        if (!assetbundle.Contains("index"))
            return true;

        // 记录assetbundle内资源
        var at = assetbundle.Load("index") as TextAsset;

		// 读取统计信息
		if (at == null) 
		{
			Debug.LogError(string.Format("ResourceMgr load assetbundle:{0} fail, index content invalid!", filename));
			return false;
		}

        List<string> res = LoadAssetbundleIndex(at.text);

        foreach (string it in res)
        {
            assetbundles[it] = assetbundle;
        }

		GameLog.Procedure(string.Format("ResourceMgr load assetbundle: {0}", filename));
		return true;
    }

    // 是否是补丁文件名
    private static bool IsPatchFilename(string filename)
    {
        // Only files whose name without extension is accepted by VersionData.Load are treated as
        // patches.
        VersionData vd = new VersionData();
        if (!vd.Load(Path.GetFileNameWithoutExtension(filename)))
            return false;

        return true;
    }

    // 列出补丁目录下面的补丁文件
    private void LoadPatchFiles()
    {
        if (!Directory.Exists(DirDefine.DOCUMENT_PATCH_DIR))
            return;

        string[] files = Directory.GetFiles(DirDefine.DOCUMENT_PATCH_DIR);
        if (files == null)
            return;

        List<string> patches = new List<string>();
        foreach (string it in files)
        {
            if (IsPatchFilename(it))
            {
                patches.Add(it);
            }
        }

        // 根据更新版本对补丁进行排序，保证依附加载补丁
        patches.Sort(PatchFileUpdate.SortePatchFiles);

        for (int i = 0; i < patches.Count; i++)
        {
            // Patches load in sorted order, and a patch that fails is skipped without stopping the
            // rest.
            _LoadPackage(patches[i]);
        }
    }

    /// <summary>
    /// Loads every bundle BDFileDef lists as an asset bundle from the documents directory. It stops
    /// at the first failure and returns false, while bundles already opened stay held.
    /// </summary>
    public bool LoadInternalFiles()
    {
        BDFileInfo[] files = BDFileDef.GetFilesByType(BDFileDef.BDFILE_TYPE.BDFILE_TYPE_ASSETBUNDLE);
        for (int i = 0; i < files.Length; i++)
        {
            string pathname = Path.Combine(DirDefine.DOCUMENT_DIR, files[i].documentPathname);
            if (!_LoadPackage(pathname))
            {
                Debug.LogError(string.Format("Load Internal Assetbundle File: {0} Fail!", pathname));
                return false;
            }
            else
            {
                GameLog.Procedure(string.Format("Load Internal Assetbundle File: {0}", pathname));
            }
        }

        return true;
    }

    void _LoadAllPackage()
    {
		GameLog.Procedure("ResourceMgr: load allPackage..");
		UnloadAllPackage();

		// Internal files load before patches, so patch index entries overwrite internal entries
		// for the same names.
		LoadInternalFiles();
		LoadPatchFiles ();
    }

	/// <summary>
	/// Bundle content wins over Resources: the Resources folder is searched only when the bundle
	/// lookup yields nothing.
	/// </summary>
	public static UnityEngine.Object Load(string url)
	{
		UnityEngine.Object obj = Ins._Load(url);
        if (obj)
        {
            return obj;
        }

		return Resources.Load(url);
	}

	/// <summary>
	/// Loads the asset, makes one instance of it and destroys that instance at once; nothing from
	/// the instance is kept.
	/// </summary>
	public static void Preload(string url)
	{
		UnityEngine.Object obj = Load (url);
		if (obj == null) 
			return;

		UnityEngine.Object go = GameObject.Instantiate (obj);
		if(go)
			GameObject.Destroy(go);
	}

	void Clear()
	{
		// Unload(true) also destroys objects already loaded from these bundles, so references from
		// earlier Load calls lose their assets.
		foreach (AssetBundle assetbundle in assetbundlHolds) 
		{
			assetbundle.Unload(true);
		}

		assetbundlHolds.Clear ();
		caches.Clear ();
		assetbundles.Clear();
	}

	/// <summary>
	/// Bundle-only lookup. The cache uses the url as given, but the bundle map and the asset name
	/// inside the bundle use its lower-case form, so "UI/Foo" and "ui/foo" are cached separately
	/// yet resolve to the same asset.
	/// </summary>
	UnityEngine.Object _Load(string url)
	{
		UnityEngine.Object obj = null;
		if (caches.TryGetValue (url, out obj))
			return obj;

		// Find in AssetBundle firstly								
		UnityEngine.Object objectInAssetBundle = null;
		AssetBundle assetbundle;
		string lowurl = url.ToLower();
		if (assetbundles.TryGetValue (lowurl, out assetbundle)) 
		{
			objectInAssetBundle = assetbundle.Load (lowurl);
		}

		// Add would throw on a duplicate key, but any url already in the cache returned above.
		caches.Add (url, objectInAssetBundle);

        return objectInAssetBundle;
	}



	/// <summary>
	/// Unlike the static Load, this never falls back to Resources, and it returns null when the
	/// asset is not a GameObject.
	/// </summary>
	public GameObject Instantiate(string url)
	{
		UnityEngine.Object obj = _Load(url);
		if (obj)
		{
			return UnityEngine.Object.Instantiate(obj) as GameObject;
		}

		Debug.Log(string.Format("Instantiate fail: {0}", url));
		return null;
	}

	public static void CleanMemory(uint flag)
	{
		Ins._CleanMemory (flag);
	}

	/// <summary>
	/// flag is a bit mask: 1 unloads unused assets and 2 forces a collection, so 3 does both in
	/// that order and 0 does nothing.
	/// </summary>
	public void _CleanMemory(uint flag)
	{
		if ((flag & 0x1) != 0) {	// 清理未被加载过得资源
			Resources.UnloadUnusedAssets();
		}

		if ((flag & 0x2) != 0) {	// GC
			GC.Collect();
		}
	}

	// asyncList获得是global, 这样在Update内不会有泄漏
	static List<AsyncTask> asyncList = new List<AsyncTask>();
	
	/// <summary>
	/// Must be called each frame by its owner. It walks backward so that RemoveAt on a finished
	/// task does not skip the next one, and a task is dropped once its Update returns false.
	/// </summary>
	public static void Update()
	{
		int nCount = asyncList.Count;
		if (nCount == 0)
			return;

		for (int i = nCount - 1; i >= 0; --i) 
		{
			AsyncTask task = asyncList[i];
			if( !task.Update() )
			{
				asyncList.RemoveAt(i);
			}
		}
	}

	public static void ClearAsyncLoad()
	{
		asyncList.Clear ();
	}

	/// <summary>
	/// Returns false without queuing when the callback is null or the url is empty. Otherwise it
	/// starts Resources.LoadAsync at once, so bundles are never consulted here.
	/// </summary>
	public static bool LoadResourceAsync(string url, LuaFunction lf)
	{
		if (lf == null || string.IsNullOrEmpty (url))
			return false;

		AsyncTask_Resource task = new AsyncTask_Resource();
		task.lf = lf;
		task.url = url;
		task.request = Resources.LoadAsync(url);

		asyncList.Add (task);
		
		return true;
	}

	/// <summary>
	/// Same contract as LoadResourceAsync, but for a scene started with Application.LoadLevelAsync.
	/// </summary>
	public static bool LoadLevelAsync(string levelName, LuaFunction lf)
	{
		if (lf == null || string.IsNullOrEmpty (levelName))
			return false;
		
		AsyncTask_Level task = new AsyncTask_Level();
		task.lf = lf;
		task.name = levelName;
		task.handle = Application.LoadLevelAsync(levelName);
		
		asyncList.Add (task);
		
		return true;
	}

    #endregion
}
