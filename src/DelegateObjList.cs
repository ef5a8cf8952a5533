/*
 * The callbacks of one event. Enter and Leave bracket a dispatch over events; a callback removed
 * during it is blanked at once (it is not called again) and taken out of the list at the outermost
 * Leave, so the indices of a running dispatch do not shift.
 */
using System.Collections.Generic;

public class DelegateObjList
{
    public List<CALLBACK> events = new List<CALLBACK>();

    static readonly CALLBACK removed = delegate(object[] args) { };

    int dispatchDepth = 0;
    bool hasRemoved = false;

    public void Add(CALLBACK callback)
    {
        events.Add(callback);
    }

    public void Remove(CALLBACK callback)
    {
        for (int i = 0; i < events.Count; i++)
        {
            if (ReferenceEquals(events[i], callback))
            {
                if (dispatchDepth > 0)
                {
                    events[i] = removed;
                    hasRemoved = true;
                }
                else
                {
                    events.RemoveAt(i);
                }
                return;
            }
        }
    }

    public void Enter()
    {
        ++dispatchDepth;
    }

    public void Leave()
    {
        if (dispatchDepth > 0)
        {
            --dispatchDepth;
        }
        if (dispatchDepth == 0 && hasRemoved)
        {
            events.RemoveAll(c => ReferenceEquals(c, removed));
            hasRemoved = false;
        }
    }
}
