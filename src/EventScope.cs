/*
 * A set of event listeners that can be dropped together. Every scope registers into its root's
 * table (the one Eventer.Fire reads) and remembers what it added, so Destroy removes exactly that.
 */
using System.Collections.Generic;

public class EventScope
{
    /// <summary>
    /// Event name to its callbacks. Every scope shares the root's table.
    /// </summary>
    public Dictionary<string, DelegateObjList> eventTable;

    List<KeyValuePair<string, CALLBACK>> added = new List<KeyValuePair<string, CALLBACK>>();

    public EventScope(EventScope parent)
    {
        eventTable = parent == null ? new Dictionary<string, DelegateObjList>() : parent.eventTable;
    }

    public EventScope CreateChild()
    {
        return new EventScope(this);
    }

    public void Listen(string name, CALLBACK callback)
    {
        DelegateObjList delegates;
        if (!eventTable.TryGetValue(name, out delegates))
        {
            delegates = new DelegateObjList();
            eventTable.Add(name, delegates);
        }
        delegates.Add(callback);
        added.Add(new KeyValuePair<string, CALLBACK>(name, callback));
    }

    public void Destroy()
    {
        foreach (KeyValuePair<string, CALLBACK> it in added)
        {
            DelegateObjList delegates;
            if (eventTable.TryGetValue(it.Key, out delegates))
            {
                delegates.Remove(it.Value);
            }
        }
        added.Clear();
    }
}
