/*
 * Keeps the last 60 pushed vectors, dropping the oldest first, and averages them on demand.
 */
using UnityEngine;
using System.Collections.Generic;

public class RectPool
{
    private const int cacheNum = 60;
    private List<Vector3> rects = new List<Vector3>();

    public void Push(Vector3 r)
    {
        rects.Add(r);
        if (rects.Count > cacheNum)
        {
            rects.RemoveAt(0);
        }
    }

    public void Clear()
    {
        rects.Clear();
    }

    public bool Average(ref Vector3 rect)
    {
        int count = rects.Count;
        if (count == 0)
        {
            return false;
        }

        // The sum adds onto rect's incoming value, so callers should pass zero to get a plain
        // mean.
        for (int i = 0; i < count; ++i)
        {
            rect += rects[i];
        }
        rect = rect / count;
        return true;
    }
}
