/*
 * Global build flags in mutable static fields, all true by default.
 */
using UnityEngine;

public static class BuildSetting 
{
	public static bool ReleaseMode              = true;
	public static bool EnableVersionUpdate      = true;
	public static bool FirstRunCheckVersionUpdate = true;
}
