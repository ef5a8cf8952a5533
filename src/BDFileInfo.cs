/*
 * Describes one file by its type (TYPE_STREAM or TYPE_ASSETBUNDLE), an internal asset path and a
 * document path, which the constructor stores as given.
 */
using UnityEngine;

public class BDFileInfo
{
    public const int TYPE_STREAM = 1;
    public const int TYPE_ASSETBUNDLE = 2;
    
    public string internalAssetPath;
    public string documentPathname;

    public int fileType;
    public BDFileInfo(int fileType, string internalAssetPath, string documentPathname)
    {
        this.fileType = fileType;
        this.internalAssetPath = internalAssetPath;
        this.documentPathname  = documentPathname;
    }
}
