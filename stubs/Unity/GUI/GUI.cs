// Stand-in for Unity's IMGUI (GUI, GUIStyle, GUIContent, GUISkin, RectOffset) (not the engine): GUI.Box records its text for the screen; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only alignment, font size, rich text, padding and the normal state, unlike Unity,
        /// whose copy constructor copies every setting of the style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment; fontSize = other.fontSize; richText = other.richText;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
        }

        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public bool richText { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        // No font here: about 0.55 of the font size per character and 1.25 per line, plus padding.
        public Vector2 CalcSize(GUIContent content)
        {
            var (longest, lines) = MeasureText(content?.text);
            float size = fontSize > 0 ? fontSize : 13f;
            return new Vector2(longest * size * 0.55f + padding.left + padding.right, lines * size * 1.25f + padding.top + padding.bottom);
        }

        // The longest line's length and the line count (also used by TMP_Text's preferred sizes).
        internal static (int longest, int lines) MeasureText(string text)
        {
            string[] lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return (longest, lines.Length);
        }
    }

    public class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter, padding = new RectOffset(4, 4, 4, 4) };
    }

    public static class GUI
    {
        internal static readonly List<string> s_Texts = new List<string>();

        /// <summary>
        /// The setter is private here, unlike Unity, where scripts may assign GUI.skin.
        /// </summary>
        public static GUISkin skin { get; private set; } = new GUISkin();

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(content?.text)) s_Texts.Add(content.text);
        }

        internal static void EngineBeginFrame() => s_Texts.Clear();

        internal static void EngineReset()
        {
            s_Texts.Clear();
            skin = new GUISkin();
        }
    }
}
