// Stand-in for Unity 4's ParticleSystem (Shuriken): keeps its settings; play state and time run in Update.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float playbackSpeed = 1f;
        public float startSize = 1f, startSpeed = 5f, startLifetime = 5f, startDelay;
        public float duration = 5f;
        public bool loop = true, playOnAwake = true;
        bool playing, paused;
        float t;

        public float time { get { return t; } set { t = value; } }
        public bool isPlaying { get { return playing && !paused; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { Each(withChildren, p => { if (!p.playing) p.t = 0f; p.playing = true; p.paused = false; }); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Each(withChildren, p => { p.playing = false; p.paused = false; p.t = 0f; }); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { Each(withChildren, p => { if (p.playing) p.paused = true; }); }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { bool alive = false; Each(withChildren, p => alive |= p.playing); return alive; }

        void Each(bool withChildren, Action<ParticleSystem> a)
        {
            if (!withChildren || gameObject == null) { a(this); return; }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) a(p);
        }

        void OnEnable() { if (playOnAwake) Play(false); }

        // host side: the engine calls it each frame while the object is active.
        void Update()
        {
            if (!playing || paused) return;
            t += Time.deltaTime * playbackSpeed;
            // a one-shot system plays on until its last particles die
            if (t >= startDelay + duration + (loop ? 0f : startLifetime)) { if (loop) t -= duration; else playing = false; }
        }
    }
}
