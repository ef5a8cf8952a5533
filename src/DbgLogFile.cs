/*
 * Collects debug text in a memory buffer and writes it to a log file. Open creates the file,
 * Append buffers text, and Flush writes the buffer and empties it. WriteNow writes its own text
 * and also empties the buffer. Close ends writing, and any write with no open stream is dropped.
 */
using UnityEngine;
using System.IO;
using System.Text;

public static class DbgLogFile {
    static FileStream stream = null;
    static StringBuilder sb = new StringBuilder();

    public static void Open(string filename) {

        BaseHelper.MakDirValid(DirDefine.DBGLOG_DIR);
        string pathName = Path.Combine(DirDefine.DBGLOG_DIR, filename);
        // Deleting the file first means each Open starts an empty log, even though the stream is
        // opened with FileMode.Append.
        BaseHelper.ForceDeleteFile(pathName);

        stream = new FileStream(pathName, FileMode.Append);
    }

    public static void Append(string str) {
        sb.Append(str);
    }

    public static void WriteNow(string str) {
        if(stream == null) {
            return;
        }
        byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
        sb.Length = 0;
    }

    public static void Flush() {
        if(stream == null) {
            return;
        }
        byte[] bytes = System.Text.Encoding.Default.GetBytes(sb.ToString());
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
        sb.Length = 0;
    }

    public static void Close() {
        if(stream == null) {
            return;
        }
        stream.Close();
        stream = null;
    }
}
