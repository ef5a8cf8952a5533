/*
 * The UI's sound centre: its AudioListener hears the UI while no scene camera listens, and its
 * AudioSource plays UI and fallback one-shots. Ins is set in the constructor.
 */
using UnityEngine;

public class UIAudioCenter : MonoBehaviour
{
    private static UIAudioCenter instance = null;

    private UIAudioCenter()
    {
        instance = this;
    }

    public static void SetListenerEnable(bool enable)
    {
        if (instance == null)
            return;

        AudioListener listener = instance.GetComponent<AudioListener>();
        if (listener != null)
        {
            listener.enabled = enable;
        }
    }

    // null while the scene holds no UI audio centre.
    public static AudioSource GetAudioSource()
    {
        if (instance == null)
            return null;

        AudioSource source = instance.GetComponent<AudioSource>();
        if (source == null)
        {
            source = instance.gameObject.AddComponent<AudioSource>();
        }
        return source;
    }
}
