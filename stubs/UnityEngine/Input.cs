// Stand-in for Unity's Input: touches and mouse fed by the host (see Engine.SetTouches / SetMouse).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    /// <summary>
    /// Only fingerId, position and phase exist here; Unity's Touch also carries deltaPosition,
    /// deltaTime and tapCount.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        // host side: a touch to feed with Engine.SetTouches.
        public Touch(int fingerId, Vector2 position, TouchPhase phase) : this()
        {
            this.fingerId = fingerId; this.position = position; this.phase = phase;
        }
    }

    public static class Input
    {
        internal static readonly List<Touch> touches = new List<Touch>();
        internal static Vector3 mouse;
        internal static bool[] buttons = new bool[3], previous = new bool[3];

        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touches.Count) throw new ArgumentException("Index out of bounds.");
            return touches[index];
        }
        public static Vector3 mousePosition { get { return mouse; } }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return buttons[button] && !previous[button]; }
        public static bool GetMouseButtonUp(int button) { return !buttons[button] && previous[button]; }

        // After a frame: began/moved touches become stationary, ended ones go.
        internal static void EndFrame()
        {
            for (int i = touches.Count - 1; i >= 0; i--)
            {
                Touch t = touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) { touches.RemoveAt(i); continue; }
                t.phase = TouchPhase.Stationary;
                touches[i] = t;
            }
            Array.Copy(buttons, previous, buttons.Length);
        }
        internal static void Reset() { touches.Clear(); mouse = Vector3.zero; buttons = new bool[3]; previous = new bool[3]; }
    }
}
