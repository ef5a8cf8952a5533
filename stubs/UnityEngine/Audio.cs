// Stand-in for Unity's AudioSource, AudioClip and AudioListener: no sound device here, they keep what was played.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // host side: the length in seconds (placeholder files are not decoded: 0 unless known)
        public float length;
        public AudioClip() { }
        public AudioClip(string name, float length) { this.name = name; this.length = length; } // host side
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;
        bool playing;
        float t;
        // host side: the clip and volume of the last PlayOneShot, and how many were played
        public AudioClip lastOneShot;
        public float lastOneShotVolume;
        public int oneShotCount;

        public float time { get { return t; } set { t = value; } }
        public bool isPlaying { get { return playing; } }
        public void Play() { if (clip == null) return; playing = true; t = 0f; }
        public void Stop() { playing = false; t = 0f; }
        public void Pause() { playing = false; }
        public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
        public void PlayOneShot(AudioClip c, float volumeScale)
        {
            if (c == null) return;
            lastOneShot = c; lastOneShotVolume = volumeScale; oneShotCount++;
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { Stop(); }

        // host side: the engine calls it each frame; a clip that is not looped ends after its length.
        void Update()
        {
            if (!playing) return;
            t += Time.deltaTime * Math.Abs(pitch);
            if (t < clip.length) return;
            if (loop && clip.length > 0f) t %= clip.length; else Stop();
        }
    }

    public class AudioListener : Behaviour { }
}
