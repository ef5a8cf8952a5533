// Stand-in for Unity's Camera: orthographic projection (2 x orthographicSize world units across the pixel height).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float depth;
        public int cullingMask = -1;
        public Rect rect = new Rect(0, 0, 1, 1);

        Camera() { all.Add(this); }

        // The enabled camera of an active scene object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in all) if (c.Usable && c.go.tag == "MainCamera") return c;
                return null;
            }
        }
        public static Camera[] allCameras
        {
            get { List<Camera> r = new List<Camera>(); foreach (Camera c in all) if (c.Usable) r.Add(c); return r.ToArray(); }
        }
        bool Usable { get { return !destroyed && go != null && !go.isAsset && isActiveAndEnabled; } }

        internal Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
        /// <summary>
        /// Orthographic only in this stub: there is no orthographic flag or field of view, while
        /// Unity's Camera uses a perspective projection unless orthographic is set, so these
        /// conversions match Unity only for orthographic cameras.
        /// </summary>
        float PixelsPerUnit { get { return pixelRect.height / (2f * orthographicSize); } }

        // x, y in pixels; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            Rect p = pixelRect; float k = PixelsPerUnit;
            return new Vector3(p.x + p.width / 2f + local.x * k, p.y + p.height / 2f + local.y * k, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            Rect p = pixelRect; float k = PixelsPerUnit;
            Vector3 local = new Vector3((position.x - p.x - p.width / 2f) / k, (position.y - p.y - p.height / 2f) / k, position.z);
            return t.position + t.rotation * local;
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
        }

        internal override void OnRealDestroy() { base.OnRealDestroy(); all.Remove(this); }
        internal static void Reset() { all.Clear(); }
    }
}
