/*
 * Provides a MonoBehaviour whose static SetupEditorHelper method does nothing when called.
 */
using UnityEngine;

// VFSManager和资源编辑工具的辅助类
public class VfsManagerEditorHelper : MonoBehaviour
{

	public static void SetupEditorHelper()
	{
	}


}
