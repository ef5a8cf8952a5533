// Stand-in for Unity's legacy Animation, AnimationState and AnimationClip: clips kept by name, time runs in Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode = WrapMode.Default;
        public string endEvent; // host side: the function the clip's animation event calls on the object at the clip's end
        public AnimationClip() { }
        public AnimationClip(string name, float length, WrapMode wrapMode) { this.name = name; this.length = length; this.wrapMode = wrapMode; }
    }

    public class AnimationState
    {
        internal bool playing;
        public AnimationClip clip;
        public string name;
        public float time, speed = 1f, weight = 1f;
        public WrapMode wrapMode;
        public bool enabled { get { return playing; } set { playing = value; } }
        public float length { get { return clip.length; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
    }

    public class Animation : Behaviour, IEnumerable
    {
        // host side: the clips this component holds, "name=length[:loop][:EndEventFunction];..."; the first is the default clip.
        public string clips = "";
        public bool playAutomatically = true;
        public WrapMode wrapMode = WrapMode.Default;
        AnimationClip defaultClip;
        bool clipSet;
        string parsed;
        List<AnimationState> stateList = new List<AnimationState>();

        List<AnimationState> States()
        {
            if (parsed == clips) return stateList;
            parsed = clips;
            bool first = true;
            foreach (string entry in (clips ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nv = entry.Split('=');
                string[] rest = nv.Length > 1 ? nv[1].Split(':') : new string[0];
                string n = nv[0].Trim();
                float len;
                if (rest.Length == 0 || !float.TryParse(rest[0], NumberStyles.Float, CultureInfo.InvariantCulture, out len)) len = 1f;
                if (stateList.Find(x => x.name == n) == null)
                {
                    AnimationClip c = new AnimationClip(n, len, Array.Exists(rest, r => r.Trim() == "loop") ? WrapMode.Loop : WrapMode.Default);
                    string last = rest.Length > 1 ? rest[rest.Length - 1].Trim() : "loop";
                    if (last != "loop") c.endEvent = last;
                    AddClip(c, n);
                }
                if (first && !clipSet) defaultClip = stateList.Find(x => x.name == n).clip;
                first = false;
            }
            return stateList;
        }

        public AnimationClip clip
        {
            get { if (!clipSet) States(); return defaultClip; }
            set { clipSet = true; defaultClip = value; }
        }

        public void AddClip(AnimationClip c, string newName)
        {
            if (c == null) return;
            stateList.RemoveAll(s => s.name == newName);
            stateList.Add(new AnimationState { clip = c, name = newName, wrapMode = c.wrapMode });
        }
        public AnimationClip GetClip(string clipName) { AnimationState s = this[clipName]; return s == null ? null : s.clip; }
        public AnimationState this[string clipName] { get { return States().Find(s => s.name == clipName); } }
        public IEnumerator GetEnumerator() { return States().GetEnumerator(); }

        public bool isPlaying { get { return States().Exists(s => s.playing); } }
        public bool IsPlaying(string clipName) { AnimationState s = this[clipName]; return s != null && s.playing; }

        public bool Play() { return Play(PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode)
        {
            AnimationClip c = clip;
            if (c == null) return false;
            if (this[c.name] == null) AddClip(c, c.name);
            return Play(c.name, mode);
        }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState st = this[animation];
            if (st == null) return false;
            foreach (AnimationState s in States()) if (s != st) { s.playing = false; s.time = 0f; } // one layer: both modes stop the others
            if (!st.playing) st.time = 0f;
            st.playing = true;
            return true;
        }
        /// <summary>
        /// Plays at once with no blending. Unity fades the new clip in over fadeLength (0.3 seconds
        /// when not given) while the others fade out.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void Stop() { foreach (AnimationState s in States()) { s.playing = false; s.time = 0f; } }
        public void Stop(string clipName) { AnimationState s = this[clipName]; if (s != null) { s.playing = false; s.time = 0f; } }

        void OnEnable() { if (playAutomatically && clip != null) Play(); }
        void OnDisable() { Stop(); }

        // host side: advances the playing clips; the engine calls it each frame while enabled.
        void Update()
        {
            // Only each playing state's time and the end event advance. Nothing is sampled onto
            // the transforms, and weight is never read, whereas Unity samples the clips and blends
            // the enabled states by weight.
            foreach (AnimationState s in stateList)
            {
                if (!s.playing) continue;
                float before = s.time;
                s.time += Time.deltaTime * s.speed;
                if (s.clip.endEvent != null && before < s.length && s.time >= s.length)
                    gameObject.SendMessage(s.clip.endEvent, null, SendMessageOptions.DontRequireReceiver);
                WrapMode m = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
                if (s.time < s.length || m == WrapMode.Loop || m == WrapMode.PingPong) continue;
                if (m == WrapMode.ClampForever) s.time = s.length;
                else { s.playing = false; s.time = 0f; }
            }
        }
    }
}
