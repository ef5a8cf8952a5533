// Stand-in for Unity's coroutine values: YieldInstruction, Coroutine, WaitForSeconds.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // A running routine; the engine steps it each frame once what it waits for is ready.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal float resumeAt;
        internal int lastFrame;
        internal bool done;

        internal Coroutine() { }

        // Runs the routine up to its next yield; false once finished.
        internal void Step()
        {
            lastFrame = Time.frameCount;
            bool more;
            try { more = routine.MoveNext(); }
            catch (System.Exception e) { Debug.LogException(e); more = false; }
            if (!more) { done = true; waitFor = null; Engine.ResumeWaiters(this); return; }
            waitFor = routine.Current;
            if (waitFor is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)waitFor).seconds;
        }

        internal bool Ready()
        {
            if (lastFrame >= Time.frameCount) return false;
            if (waitFor is WaitForSeconds) return Time.time >= resumeAt;
            if (waitFor is Coroutine) return ((Coroutine)waitFor).done;
            if (waitFor is WWW) return ((WWW)waitFor).isDone;
            if (waitFor is AsyncOperation) return ((AsyncOperation)waitFor).isDone;
            return true;
        }
    }
}
