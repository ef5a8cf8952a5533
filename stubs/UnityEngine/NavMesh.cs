// Stand-in for Unity's NavMesh, NavMeshHit and NavMeshAgent: the world is walkable everywhere; agents walk straight.
using System;

namespace UnityEngine
{
    public struct NavMeshHit
    {
        public Vector3 position, normal;
        public float distance;
        public int mask;
        public bool hit;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        // Walkable everywhere: the nearest walkable point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // maxDistance is ignored and areaMask is only echoed back, so this never fails; Unity
            // returns false when no navmesh lies within maxDistance.
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = areaMask, hit = true };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, angularSpeed = 120f, acceleration = 8f, stoppingDistance;
        public float radius = 0.5f;
        public int avoidancePriority = 50;
        public int walkableMask = -1;
        public bool updatePosition = true, updateRotation = true;
        Vector3 dest, vel;
        bool pathSet, stopped;

        public Vector3 destination
        {
            get { return pathSet ? dest : transform.position; }
            set { dest = value; pathSet = true; }
        }
        public Vector3 velocity { get { return vel; } set { vel = value; } }
        public void Stop() { stopped = true; vel = Vector3.zero; }
        public void Resume() { stopped = false; }

        // host side: walks the transform straight to the destination at `speed`, turning at `angularSpeed`.
        void Update()
        {
            if (!pathSet || stopped) return;
            Vector3 pos = transform.position, to = dest - pos;
            float dist = to.magnitude, step = speed * Time.deltaTime;
            if (dist <= Math.Max(stoppingDistance, 1e-4f) || step <= 0f)
            {
                vel = Vector3.zero;
                if (dist <= Math.Max(stoppingDistance, 1e-4f)) pathSet = false;
                return;
            }
            Vector3 dir = to / dist;
            // Velocity jumps straight to full speed; acceleration, radius, avoidancePriority and
            // walkableMask are kept but never read, unlike in Unity's agent.
            vel = dir * speed;
            if (updatePosition) transform.position = step >= dist ? dest : pos + dir * step;
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * Time.deltaTime);
        }
    }
}
