// Stand-in for Unity's AsyncOperation and ResourceRequest: finished by the engine on the next frame.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        internal AsyncOperation() { }
        internal void Finish() { isDone = true; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        internal ResourceRequest() { }
    }
}
