/*
 * Folders on disk, read each time from Application.persistentDataPath (the documents folder).
 * Patch zips unpack over the released files, so the binary folder is the documents folder itself.
 */
using System.IO;
using UnityEngine;

public static class DirDefine
{
    public static string DOCUMENT_DIR { get { return Application.persistentDataPath; } }

    public static string DOCUMENT_BINARY_DIR { get { return DOCUMENT_DIR; } }

    // Patch bundles, named <version>.<ext>, as the patch zips lay them out.
    public static string DOCUMENT_PATCH_DIR { get { return Path.Combine(DOCUMENT_DIR, "Patch"); } }

    // Downloaded patch zips before they are unpacked.
    public static string PATCH_DL_CACHE { get { return Path.Combine(DOCUMENT_DIR, "Download"); } }

    public static string DBGLOG_DIR { get { return Path.Combine(DOCUMENT_DIR, "DbgLog"); } }
}
