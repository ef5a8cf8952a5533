// Stand-in for Unity's Behaviour and MonoBehaviour: enabled flag, coroutines, Invoke timers.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set { if (isEnabled == value) return; isEnabled = value; if (go != null) Engine.RefreshComponent(this); }
        }
        /// <summary>
        /// Internal in this stub; Unity exposes isActiveAndEnabled as public.
        /// </summary>
        internal bool isActiveAndEnabled { get { return isEnabled && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }
    }
}
