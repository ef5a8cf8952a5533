using System;

using UnityEngine;
#if UNITY_DEVICE && !UNITY_EDITOR_WIN
#else
using ICSharpCode.SharpZipLib.Zip;
#endif

///////////////////////////////////////////////////////////////////
// 该文件用于解耦以便引入其他库和命名空间
// 原则上接口稳定 尽量不去动他
///////////////////////////////////////////////////////////////////

#region AnimationOrTween对象

namespace AnimationOrTween
{
    public enum Direction
    {
        Reverse = -1,
        Toggle = 0,
        Forward = 1,
    }

    public enum EnableCondition
    {
        DoNothing = 0,
        EnableThenPlay = 1,
    }

    public enum DisableCondition
    {
        DisableAfterReverse = -1,
        DoNotDisable = 0,
        DisableAfterForward = 1,
    }
}

#endregion

//////////////////////////////////////////UNZIP

namespace ICSharpCode.SharpZipLib.Zip
{
    #region 文件更新对应的枚举

    public enum FileUpdateMode
    {
        Safe,
        Direct,
    }

    public interface IArchiveStorage
    {
        FileUpdateMode UpdateMode
        {
            get;
        }

        System.IO.Stream GetTemporaryOutput();

        System.IO.Stream ConvertTemporaryToFinal();

        System.IO.Stream MakeTemporaryCopy(System.IO.Stream stream);

        System.IO.Stream OpenForDirectUpdate(System.IO.Stream stream);

        void Dispose();
    }

    #endregion

    #region 动态数据和静态数据来源

    /// <summary>
    /// Defines data source that can be called more than once.
    /// </summary>
    /// <remarks>Where the same source needs opening multiple times sequentially this interface allows this
    /// provided the source supports multiple reads.</remarks>
    public interface IDynamicDataSource
    {
        /// <summary>
        /// Get a new <see cref="System.IO.Stream"/> for reading.
        /// </summary>
        /// <returns>Returns a new <see cref="System.IO.Stream"/> for performing reads.</returns>
        System.IO.Stream GetSource(ZipEntry entry, string name);
    }

    /// <summary>
    /// Defines a data source that has a single data source.
    /// </summary>
    public interface IStaticDataSource
    {
        /// <summary>
        /// Get the stream representing the data source.
        /// </summary>
        /// <returns>A <see cref="System.IO.Stream"/> for the data source.</returns>
        System.IO.Stream GetSource();
    }

    #endregion
}

namespace ICSharpCode.SharpZipLib.Core
{
    #region 进度 回调

    public delegate void ProgressHandler(object sender, ProgressEventArgs e);

    public delegate void CompletedFileHandler(object sender, ScanEventArgs e);

    public delegate void DirectoryFailureHandler(object sender, ScanFailureEventArgs e);

    public delegate void FileFailureHandler(object sender, ScanFailureEventArgs e);

    #endregion

    #region 扫描回调

    public interface INameTransform
    {
        string TransformFile(string name);

        string TransformDirectory(string name);
    }

    public interface IScanFilter
    {
        bool IsMatch(string name);
    }

    #endregion

    #region 遍历回调

    public delegate void ProcessFileHandler(object sender, ScanEventArgs e);

    public delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);

    #endregion
}

namespace ICSharpCode.SharpZipLib.Zip
{
    #region 监测

    public delegate void ZipTestResultHandler(TestStatus status, string message);

    public enum TestStrategy
    {
        FindFirstError,
        FindAllErrors,
    }

    public enum TestOperation  
    {
        /// <summary>
        /// Setting up testing.
        /// </summary>
        Initialising,

        /// <summary>
        /// Testing an individual entries header
        /// </summary>
        EntryHeader,

        /// <summary>
        /// Testing an individual entries data
        /// </summary>
        EntryData,

        /// <summary>
        /// Testing an individual entry has completed.
        /// </summary>
        EntryComplete,

        /// <summary>
        /// Running miscellaneous tests
        /// </summary>
        MiscellaneousTests,

        /// <summary>
        /// Testing is complete
        /// </summary>
        Complete,
    }

    public enum CompressionMethod
    {
        Stored = 0,

        Deflated = 8,

        /// <summary>
        /// Deflate64 not supported by #Zip.
        /// </summary>
        Deflate64 = 9,

        /// <summary>
        /// Not currently supported by #Zip.
        /// </summary>
        BZip2 = 11,

        /// <summary>
        /// WinZip special for AES encryption, Now supported by #Zip.
        /// </summary>
        WinZipAES = 99,
    }

    #endregion

    #region 零碎

    public enum UseZip64
    {
        Off,

        On,

        Dynamic,
    }

    interface ITaggedDataFactory
    {
        ITaggedData Create(short tag, byte[] data, int offset, int count);
    }

    #endregion
}

namespace ICSharpCode.SharpZipLib.Zip.Compression
{
    #region 压缩策略

    public enum DeflateStrategy
    {
        Default = 0,

        Filtered = 1,

        HuffmanOnly = 2,
    }

    #endregion
}

namespace ICSharpCode.SharpZipLib.Tar
{
    #region 文件写入对应的回调

    public delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);
    #endregion
}

namespace LuaInterface
{
    #region Lua接口

    public interface ILuaGeneratedType
    {
        LuaTable __luaInterface_getLuaTable();
    }

    #endregion

    #region Lua回调函数和Reader取值

    delegate object ExtractValue(IntPtr luaState, int stackPos);

    public delegate int LuaCSFunction(IntPtr luaState);

    public delegate int LuaFunctionCallback(IntPtr luaState);

    public delegate string LuaChunkReader(IntPtr luaState, ref ReaderInfo data, ref uint size);
    #endregion

    #region 一些相关的结构体

    public struct ReaderInfo
    {
        public string chunkData;
        public bool finished;
    }

    struct LuaClassType
    {
        public Type klass;
        public Type[][] returnTypes;
    }

    struct MethodArgs
    {
        // Position of parameter from Lua stack 
        public int index;
        public ExtractValue extractValue;
        public bool isParamsArray;
        public Type paramsArrayType;
    }


    #endregion

    #region 枚举变量
    public enum LuaThreadStatus
    {
        LUA_YIELD = 1,
        LUA_ERRRUN = 2,
        LUA_ERRSYNTAX = 3,
        LUA_ERRMEM = 4,
        LUA_ERRERR = 5
    }
    #endregion
}
