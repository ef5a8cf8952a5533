/*
 * Returns the current local time as DateTime ticks, which are 100-nanosecond units.
 */
using UnityEngine;
using System;

public class DbgTool
{
    public static long Millisecond() {
        return DateTime.Now.Ticks;
    }
}
