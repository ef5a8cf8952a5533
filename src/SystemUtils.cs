/*
 * Static wrappers for screen sleep and a shared per-update time cap stored here.
 */
using UnityEngine;

public static class SystemUtils
{
	/// <summary>
	/// Starts at one thirtieth of a second (about 0.033) until SetMaxUpdateDeltaTime replaces it.
	/// </summary>
	static float maxUpdateDeltaTime = 1 / 30.0f;

	public static void SetNeverSleep(bool bNeverSleep)
    {
		if (bNeverSleep)
        {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
        else
        {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

    public static int GetStringLength(string text)
    {
        return text.Length;
    }

	public static float GetMaxUpdateDeltaTime()
	{
		return maxUpdateDeltaTime;
	}

	public static void SetMaxUpdateDeltaTime(float f)
	{
		maxUpdateDeltaTime = f;
	}
}
