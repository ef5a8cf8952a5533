/*
 * Lazily creates one shared T on the first read of Ins: new T() for reference types, default(T)
 * for value types.
 */
using UnityEngine;

public class Singleton<T> where T : new()
{
    static T instance;
    public static T Ins
    {
        get
        {
            if (instance == null)
            {
                instance = default(T) == null ? new T() : default(T);
            }
            return instance;
        }
    }
}
