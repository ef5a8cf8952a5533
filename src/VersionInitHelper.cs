/*
 * Prepares version and config data at start-up from text assets under Resources/BinaryData, and
 * copies bundled files to the documents area when needed. InitConfig reads the built-in version
 * into GlobeVar.binaryVersion, along with the CDN and crash-report settings. It must run before
 * InitVersion, which compares that binary version with the locally recorded one and releases files
 * when the binary one is greater or the last release failed. The other helpers normalize paths,
 * XOR byte buffers with a fixed byte, convert between strings and bytes, and write a text asset's
 * bytes to disk with a size check.
 */
using UnityEngine;
using System.Security;
using System.IO;

/// <summary>
/// 游戏初始化遇到的错误码.
/// </summary>
public class VersionInitErrorCode
{
    /// <summary>
    /// Values returned by InitConfig and InitVersion.
    /// </summary>
    public const int OK = 0; // 没任何错误
    /// <summary>
    /// 准备的数据不可用.
    /// </summary>
    public const int DATA_BAD = 1;

    /// <summary>
    /// 新版本解压空间不够.
    /// </summary>
    public const int SPACE_NOT_ENOUGH = 2;
}


/// <summary>
/// 版本初始化助手.
/// </summary>
public static class VfsHelper
{
    // XOR加解密的字节
    const byte XOR_CHAR = 127;

	/// <summary>
	/// Turns backslashes into '/' and runs one pass over doubled slashes: "a\\\\b" becomes "a//b"
	/// and then "a/b", but "a///b" only becomes "a//b".
	/// </summary>
	public static string NormalizePath(string path)
	{
		path = path.Replace ('\\', '/');
		path = path.Replace ("//", "/");
		return path;
	}

    // 异或buff
    public static void XorBuff(ref byte[] buff, int encrypt)
    {
        if (encrypt == 0)
            return;

        for (int i = 0; i < buff.Length; i++)
        {
            buff[i] = (byte)(buff[i] ^ XOR_CHAR);
        }
        return;
    }

    /// <summary>
    /// Each char is cast to its low byte before the optional XOR, e.g. "A" gives 0x41.
    /// </summary>
    public static byte[] StringToBuff(string str, int encrypt)
    {
        byte[] buffer = new byte[str.Length];
        for (var i = 0; i < str.Length; i++)
        {
            buffer[i] = (byte)(str[i]);
        }
        XorBuff(ref buffer, encrypt);

        return buffer;
    }

    /// <summary>
    /// The XOR changes the caller's array in place before the bytes are decoded with
    /// Encoding.Default.
    /// </summary>
    public static string BuffToString(byte[] buff, int encrypt)
    {
        XorBuff(ref buff, encrypt);

        return System.Text.Encoding.Default.GetString(buff);
    }

    /// <summary>
    /// Releases the asset. 用TextAsset Load
    /// </summary>
    /// <returns><c>true</c>, if asset was released, <c>false</c> otherwise.</returns>
    /// <param name="dst">文件写入路径 .</param>
    /// <param name="src">源文件的 资产名 - unity的Res资产名，比如"binarydata/globalinit" 不带后缀.</param>
    public static bool ReleaseAssetToPersistent(string dst, string src)
    {
        // src is a Resources name without extension.
        TextAsset asset = Resources.Load(src) as TextAsset;
        if (asset == null)
        {
            Debug.LogError(string.Format("Resource Load {0} Fail!", src));
            return false;
        }

        if (asset.bytes == null)
        {
            Debug.LogError(string.Format("Resource {0} bytes = null!", src));
            return false;
        }

        bool result = true;
        try
        {
            string dir = GetFileDir(dst);
            BaseHelper.MakDirValid(dir);
            File.WriteAllBytes(dst, asset.bytes);

            // 写入后，再比对，验证是否写入成功
            long srcSize = asset.bytes.Length;
            FileInfo fileInfo = new FileInfo(dst);
            long dstSize = fileInfo.Length;
            if (srcSize != dstSize)
            {
                // A short or failed write leaves no partial file behind: the destination is
                // deleted and false is returned.
                result = false;
                BaseHelper.ForceDeleteFile(dst);
                Debug.LogError(string.Format("Release File {0} Fail, src size={1}, dst={2}, diff", dst, asset.bytes.Length, dstSize));
            }
        }
        catch (System.Exception)
        {
            result = false;
            BaseHelper.ForceDeleteFile(dst);
            Debug.LogError(string.Format("Release File {0} Fail, Exception!", dst));
        }
        return result;
    }

    /// <summary>
    /// Returns null when the asset is missing; otherwise the asset's bytes are parsed as XML by
    /// XmlReadHandle.
    /// </summary>
    public static SecurityElement ReadBinaryDataXml(string path)
    {
        TextAsset text = VfsHelper.ReadBinaryData(path);
        if (text != null)
        {
            return XmlReadHandle.ReadBytes(text.bytes);
        }

        return null;
    }

    public static bool ReadInternalVersionInfo()
    {
        SecurityElement versionXe = ReadBinaryDataXml("Config/Version");
        if (versionXe == null)
        {
            return false;
        }
        VersionData internalVd = new VersionData();
        // The bundleVersion attribute must parse as version data, or binaryVersion stays unset and
        // false is returned.
        if ( !internalVd.Load( XmlReadHandle.GetAttribute(versionXe, "bundleVersion") ) )
        {
            return false;
        }

        GlobeVar.binaryVersion.SetValue( internalVd );

        return true;
    }

    public static bool ReadInternalConfigInfo()
    {
        SecurityElement configXe = ReadBinaryDataXml("Config/Config");
        if (configXe == null)
        {
            return false;
        }

        GlobeVar.cdnUrl = XmlReadHandle.GetAttribute(configXe, "cdnUrl");
        GlobeVar.bugReportUrl = XmlReadHandle.GetAttribute(configXe, "crashReportUrl");
        // Convert.ToInt32 throws on a non-numeric crashMaxLength, and by then cdnUrl and
        // bugReportUrl are already set.
        GlobeVar.bugMaxLen = System.Convert.ToInt32(XmlReadHandle.GetAttribute(configXe, "crashMaxLength"));

        return true;
    }

    /// <summary>
    /// The version is read before the config, and either failure returns DATA_BAD. A failed config
    /// read can therefore leave binaryVersion set.
    /// </summary>
    public static int InitConfig()
    {
        // 读取服务器信息
        if (!ReadInternalVersionInfo())
        {
            Debug.LogError("InitVersion : ReadInternalVersionInfo Failed!");
            return VersionInitErrorCode.DATA_BAD;
        }

        if (!ReadInternalConfigInfo())
        {
            Debug.LogError("InitVersion : ReadInternalConfigInfo Failed!");
            return VersionInitErrorCode.DATA_BAD;
        }

        return VersionInitErrorCode.OK;
    }

    // 初始化版本号
    public static int InitVersion()
    {
        // 读取我们本地的版本信息
        GlobeVar.localVersion = BDFileDef.ReadLocalVersionData();

        // 检测上一次是否更新失败，有的话，标识重新拷贝文件，以便重新验证
        bool isLastReleaseFilesFailed = PatchFileUpdate.IsLastReleaseFileFailed();

        // 读取二进制配置的文件版本号
        bool needReleaseFirstRunFiles = false;
        // needReleaseFirstRunFiles is always false here, so copying happens only when the last
        // release failed or the built-in version is greater than the local one.
        if (needReleaseFirstRunFiles || isLastReleaseFilesFailed || GlobeVar.binaryVersion.BinaryGreat(GlobeVar.localVersion))
        {
            // 拷贝文件
            if (!BDFileDef.ReleaseFils())
            {
                Debug.LogError("InitVersion : ReleaseFirstRunFiles Failed!");
                return VersionInitErrorCode.SPACE_NOT_ENOUGH;
            }

            // 记录本地的路径版本
            GlobeVar.localVersion.SetValue(GlobeVar.binaryVersion);
            BDFileDef.WriteLocalVersionData(GlobeVar.binaryVersion);

            if (isLastReleaseFilesFailed)
            {
                // The failure flag is cleared only after a successful copy.
                PatchFileUpdate.ClearReleaseFileFlag();
            }
        }

        return VersionInitErrorCode.OK;
    }

    // 读取二进制文件 path= Json/ soundlistplot 的形式
    public static TextAsset ReadBinaryData(string path)
    {
        // Strips any extension because Resources.Load takes names without one, so "Json/list.txt"
        // loads "BinaryData/Json/list". Returns null when the asset is missing or is not a
        // TextAsset.
        string ext = System.IO.Path.GetExtension(path);
        if (ext.Length > 0)
        {
            path = path.Substring(0, path.Length - ext.Length);
        }

		string fullPath = string.Format("BinaryData/{0}", path);
        return Resources.Load(fullPath) as TextAsset;
    }

    /// <summary>
    /// Returns the path up to and including the last separator, e.g. "a/b/c.txt" gives "a/b/". A
    /// path that already ends in a separator comes back whole.
    /// </summary>
    public static string GetFileDir(string pathname)
    {
        string filename = System.IO.Path.GetFileName(pathname);
        return pathname.Substring(0, pathname.Length - filename.Length);
    }
}
