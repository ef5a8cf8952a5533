/*
 * Fires the named script event once: at start when time is zero or negative, otherwise after that
 * many seconds.
 */
using UnityEngine;

public class DelayFireEvent : MonoBehaviour
{
    public string eventName;
    public float time;
    // Use this for initialization
    void Start()
    {
        if (time <= 0)
        {
            Call();
        }
        else
        {
            Invoke("Call", time);
        }

    }

    void Call()
    {
        LuaFunSet.FireEvent(eventName, null);
    }
}
