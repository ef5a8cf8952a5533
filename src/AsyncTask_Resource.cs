/*
 * Polled tasks that wait on a Unity load operation. Update returns true while the operation is
 * still running; once it is done, it calls the stored Lua function and returns false.
 */
using UnityEngine;
using LuaInterface;

public class AsyncTask
{
    public AsyncTask()
    {

    }

    /// <summary>
    /// The base task never finishes. Subclasses override this to report whether they are still
    /// pending.
    /// </summary>
    public virtual bool Update()
    {
        return true;
    }
}

public class AsyncTask_Resource : AsyncTask
{
    public string url = null;
    public ResourceRequest request = null;
    public LuaFunction lf = null;

    public AsyncTask_Resource()
    {

    }

    /// <summary>
    /// `request` and `lf` must be set before the first poll. The Lua function receives the resource
    /// url, not the request.
    /// </summary>
    public override bool Update()
    {
        if (request.isDone)
        {
            lf.Call(url);
            return false;
        }
        return true;
    }
}

public class AsyncTask_Level : AsyncTask
{
    public string name = null;
    public AsyncOperation handle = null;
    public LuaFunction lf = null;

    public AsyncTask_Level()
    {

    }

    public override bool Update()
    {
        if (handle.isDone)
        {
            lf.Call(handle);
            return false;
        }
        return true;
    }
}
