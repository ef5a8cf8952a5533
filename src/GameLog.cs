/*
 * Log lines of the start-up procedure (config, version check, patching, package loads, Lua start).
 */
using UnityEngine;

public static class GameLog
{
    public static void Procedure(string text)
    {
        Debug.Log("[Procedure] " + text);
    }
}
