// Stand-in for Unity's immediate-mode GUI: GUI.Label prints its text when it changes (the stand-in screen).
using System;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        static GUISkin currentSkin = new GUISkin();
        public static GUISkin skin { get { return currentSkin; } set { currentSkin = value ?? new GUISkin(); } }
        // host side: the text last shown by a label, and where
        public static string lastLabel;
        public static Rect lastLabelRect;

        public static void Label(Rect position, string text) { Label(position, text, currentSkin.label); }
        public static void Label(Rect position, string text, GUIStyle style)
        {
            lastLabelRect = position;
            if (text == lastLabel) return;
            lastLabel = text;
            Console.WriteLine("[GUI.Label] " + text);
        }
    }
}
