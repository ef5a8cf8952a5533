/*
 * Wraps SharpZipLib to pack a list of files into one zip archive and to unpack an archive under a
 * root directory. Compress streams each input into its own entry in 8 KB blocks and reports any
 * exception as false. Uncompress walks the entries in order, skips directory entries and any entry
 * whose folder resolves outside the root, and overwrites existing files.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;


/// <summary>
/// 辅助ICSharpCode.SharpZipLib压缩.
/// </summary>
public class ZipAssist
{
	/// <summary>
	/// 压缩. inputNames如果没有提供，将使用inputFilepaths的路径名来命名的
        /// 如果没指定input，则用filenames里的名字.
	/// </summary>
    /// <param name="outputFilename">输出文件名.</param>
    /// <param name="inputFilepaths">输入文件集合.</param>
    /// <param name="inputNames">输入文件名字集合,</param>
    /// <param name="lv">压缩比，0-9.</param>
	public static bool Compress(string outputFilename, string[] inputFilepaths, string[] inputNames, int lv=9)
	{
		//创建文件流，文件流定义文件压缩的源目录地址
        try
        {
            // Any previous archive at the output path is removed first, so the archive is always
            // newly created.
            BaseHelper.ForceDeleteFile(outputFilename);

            ZipOutputStream zipFile = new ZipOutputStream(File.Create(outputFilename));  //创建Zip文件
            zipFile.SetLevel(lv);
            byte[] data = new byte[8192];
            for (int i = 0; i < inputFilepaths.Length; i++)
            {
                string localFilepath = inputFilepaths[i];
                string localNamepath;
                // Names are matched by position. When inputNames is null or shorter, the remaining
                // entries use the bare file name, so two inputs with the same file name from
                // different folders get the same entry name.
                if (inputNames != null && i < inputNames.Length)
                {
                    localNamepath = inputNames[i];
                }
                else
                {
                    localNamepath = Path.GetFileName(localFilepath);
                }

                ZipEntry Entry = new ZipEntry(localNamepath);
                Entry.DateTime = DateTime.Now;
                zipFile.PutNextEntry(Entry);
                FileStream s = File.OpenRead(localFilepath);
                int sourceBytes = 0;
                // The loop ends after a read returns 0, and writing 0 bytes on that last pass adds
                // nothing.
                do
                {
                    sourceBytes = s.Read(data, 0, data.Length);
                    zipFile.Write(data, 0, sourceBytes);
                } while (sourceBytes > 0);
                s.Close();
            }
            // Finish writes the archive's central directory, and Close then closes the underlying
            // file stream.
            zipFile.Finish();
            zipFile.Close();
        }
        catch (System.Exception ex)
        {
            //Generate console output for the exception 
            System.Console.WriteLine("Exception during processing {0}", ex);
            return false;
        }
        return true;
	}


    /// <summary>
    /// 解压缩.
    /// </summary>
    /// <param name="inputFilename">输入文件名.</param>
    /// <param name="releaseRootDir">解压根目录.</param>
	public static bool Uncompress(string inputFilename, string releaseRootDir)
	{   
		// Returns false when the archive is missing, and true once all entries have been read.
		// Exceptions from reading or writing propagate rather than becoming false.
		if( !File.Exists( inputFilename) )
			return false;

		BaseHelper.MakDirValid (releaseRootDir);

        FileStream fs = File.OpenRead(inputFilename);
        if (fs == null)
            return false;

        ZipInputStream s = new ZipInputStream(fs);
        
        byte[] data = new byte[8192];
        ZipEntry theEntry;
        while ((theEntry = s.GetNextEntry()) != null)
        {

            string localDirpath = Path.GetDirectoryName(theEntry.Name);
            string localFilename = Path.GetFileName(theEntry.Name);

            // Entries that end in a separator have an empty file name and are treated as folders.
            // Folders are created only when a file needs them.
            if ( string.IsNullOrEmpty( localFilename ))
            {
                // 是个文件夹
                continue;
            }
            else
            {
                // 先新建目录，再创建文件
                string dstDir = Path.Combine(releaseRootDir, localDirpath);

                // 不允许解压到根目录之外
                string rootFull = Path.GetFullPath(releaseRootDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
                // Both paths end in exactly one separator, so a sibling such as "root2" does not
                // pass a prefix check against "root". An entry such as "../x/a.txt" resolves
                // outside the root and is skipped.
                string dirFull = Path.GetFullPath(dstDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
                if (!dirFull.StartsWith(rootFull))
                {
                    continue;
                }

                BaseHelper.MakDirValid(dstDir);

                // 文件
                string dstFilename = Path.Combine(dstDir, localFilename);

                // An existing file is deleted before File.Create writes it again.
                if (File.Exists(dstFilename))
                {
                    BaseHelper.ForceDeleteFile(dstFilename);
                }

                FileStream streamWriter = File.Create(dstFilename);

                while (true)
                {
                    // Read returns only the current entry's bytes and 0 at its end, so each file
                    // receives exactly its own data.
                    int size = s.Read(data, 0, data.Length);
                    if (size > 0)
                    {
                        streamWriter.Write(data, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }

                streamWriter.Close();

                UnityEngine.Debug.Log(string.Format("释放文件{0}成功.", dstFilename));
            }
        }

        fs.Close();

        return true;
    }


}
