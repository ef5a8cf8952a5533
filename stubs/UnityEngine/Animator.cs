// Stand-in for Unity's Animator: keeps parameters, speed and the state played; time runs in Update.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string stateName; internal int hash, tag; internal float len, time; internal bool loops;
        public int tagHash { get { return tag; } }
        public float length { get { return len; } }
        public float normalizedTime { get { return time; } }
        public bool loop { get { return loops; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == hash || name == stateName; }
    }

    public class Animator : Behaviour
    {
        // host side: the controller's states, "name=length[:tag][:loop];..." (lengths in seconds).
        // With none declared every state name plays, one second long.
        public string states = "";
        public string defaultState = "";
        public int layers = 1; // host side: the controller's layer count
        public float speed = 1f;

        Dictionary<int, object> parameters = new Dictionary<int, object>();
        Dictionary<string, AnimatorStateInfo> table;
        AnimatorStateInfo current, next;
        bool defaultDone, inTransition;
        float transitionLeft;

        public static int StringToHash(string name)
        {
            // a stable hash of the name (FNV-1a), as Unity's is stable across runs
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return (int)h;
        }

        /// <summary>
        /// Parameters are only stored, and no state ever changes because of them, unlike a Unity
        /// controller, whose transitions follow their conditions. Any name is accepted, where Unity
        /// warns that the parameter does not exist.
        /// </summary>
        public void SetBool(string name, bool v) { parameters[StringToHash(name)] = v; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { object v; return parameters.TryGetValue(id, out v) && v is bool && (bool)v; }
        public void SetInteger(string name, int v) { parameters[StringToHash(name)] = v; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { object v; return parameters.TryGetValue(id, out v) && v is int ? (int)v : 0; }

        Dictionary<string, AnimatorStateInfo> Table()
        {
            if (table != null) return table;
            table = new Dictionary<string, AnimatorStateInfo>();
            foreach (string entry in (states ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nv = entry.Split('=');
                string[] rest = nv.Length > 1 ? nv[1].Split(':') : new string[0];
                AnimatorStateInfo s = new AnimatorStateInfo();
                s.stateName = nv[0].Trim(); s.hash = StringToHash(s.stateName);
                float len; s.len = rest.Length > 0 && float.TryParse(rest[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out len) ? len : 1f;
                for (int i = 1; i < rest.Length; i++)
                    if (rest[i].Trim() == "loop") s.loops = true; else s.tag = StringToHash(rest[i].Trim());
                table[s.stateName] = s;
            }
            return table;
        }

        bool Find(string name, out AnimatorStateInfo s)
        {
            var t = Table();
            if (t.TryGetValue(name ?? "", out s)) return true;
            if (t.Count > 0) { Debug.LogWarning("Animator: state could not be found: " + name); return false; }
            s = new AnimatorStateInfo(); s.stateName = name; s.hash = StringToHash(name); s.len = 1f;
            return true;
        }

        void StartDefault()
        {
            if (defaultDone) return;
            defaultDone = true;
            AnimatorStateInfo s;
            if (!string.IsNullOrEmpty(defaultState) && Find(defaultState, out s)) current = s;
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        /// <summary>
        /// The layer is ignored, and the state changes at once, so GetCurrentAnimatorStateInfo in
        /// the same frame already reports it. Unity applies Play on the next Animator update.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            StartDefault();
            AnimatorStateInfo s;
            if (!Find(stateName, out s)) return;
            s.time = float.IsNegativeInfinity(normalizedTime) ? (s.hash == current.hash ? current.time : 0f) : normalizedTime;
            current = s; inTransition = false;
        }
        public void CrossFade(string stateName, float transitionDuration) { CrossFade(stateName, transitionDuration, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { CrossFade(stateName, transitionDuration, layer, float.NegativeInfinity); }
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime)
        {
            StartDefault();
            AnimatorStateInfo s;
            if (!Find(stateName, out s)) return;
            s.time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            if (transitionDuration <= 0f || current.hash == 0) { current = s; inTransition = false; return; }
            next = s; inTransition = true;
            transitionLeft = transitionDuration * current.len; // the duration is in the source state's normalized time
        }

        /// <summary>
        /// All layers share one state here, while in Unity each layer has its own.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { StartDefault(); return current; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) { return inTransition ? next : new AnimatorStateInfo(); }
        public bool IsInTransition(int layer) { return inTransition; }
        public int layerCount { get { return layers; } }
        Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        public void SetLayerWeight(int layer, float weight) { layerWeights[layer] = Mathf.Clamp01(weight); }
        public float GetLayerWeight(int layer) { float w; return layerWeights.TryGetValue(layer, out w) ? w : (layer == 0 ? 1f : 0f); }

        // host side: advances the states; the engine calls it each frame while enabled.
        void Update()
        {
            StartDefault();
            float dt = Time.deltaTime * speed;
            // Only the normalized time advances. Nothing is sampled onto the object, unlike
            // Unity's Animator.
            if (current.hash != 0 && current.len > 0f) current.time += dt / current.len;
            if (!inTransition) return;
            if (next.len > 0f) next.time += dt / next.len;
            transitionLeft -= dt;
            if (transitionLeft <= 0f) { current = next; inTransition = false; }
        }
    }
}
