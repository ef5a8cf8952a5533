/*
 * Two plain value structs: one pairs an id with a position, the other pairs frame and sub-frame
 * ids with an info string.
 */
using UnityEngine;

public struct SyncActPos
{
    public int id;
    public Vector3 pos;
}
public struct SyncCheckerFrame
{
    public int frameId;
    public int subFrameId;
    public string info;
}
