/*
 * Plays a sound once, loaded by its resource path (bundles first, then Resources), on the UI audio
 * centre or on an actor's AudioSource. An important actor sound falls back to the UI centre when
 * the actor has no AudioSource; an unimportant one is then skipped.
 */
using UnityEngine;

public static class AudioHelper
{
    static AudioClip LoadClip(string sound)
    {
        if (string.IsNullOrEmpty(sound))
            return null;

        AudioClip clip = ResourceMgr.Load(sound) as AudioClip;
        if (clip == null)
        {
            Debug.LogWarning("Sound not found: " + sound);
        }
        return clip;
    }

    static void Play(AudioSource source, string sound)
    {
        if (source == null)
            return;

        AudioClip clip = LoadClip(sound);
        if (clip != null)
        {
            source.PlayOneShot(clip);
        }
    }

    public static void PlayOneShot(string sound, bool important)
    {
        Play(UIAudioCenter.GetAudioSource(), sound);
    }

    public static void PlayOneShotFromActor(GameObject actor, string sound, bool important)
    {
        AudioSource source = actor != null ? actor.GetComponent<AudioSource>() : null;
        if (source == null)
        {
            if (important)
            {
                PlayOneShot(sound, true);
            }
            return;
        }
        Play(source, sound);
    }
}
