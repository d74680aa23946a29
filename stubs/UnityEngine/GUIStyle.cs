// Stand-in for the Unity engine's GUI styling types: GUIStyle, GUIStyleState, GUIContent, GUISkin, TextAnchor, ScaleMode.
using System;

namespace UnityEngine {
    public enum TextAnchor {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum ScaleMode {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }

    public class GUIStyleState {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }

        public GUIStyleState() {
            textColor = Color.black;
        }

        internal GUIStyleState Copy() {
            GUIStyleState copy = new GUIStyleState();
            copy.textColor = textColor;
            copy.background = background;
            return copy;
        }
    }

    public class GUIContent {
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }

        public GUIContent() {
            text = "";
            tooltip = "";
        }

        public GUIContent(string text) {
            this.text = text;
            tooltip = "";
        }

        public GUIContent(string text, string tooltip) {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(Texture image) {
            text = "";
            this.image = image;
            tooltip = "";
        }
    }

    public class GUIStyle {
        /// Pixels per character and per line for each point of font size; the stand-in has no font.
        const float CharWidthFactor = 0.55f;
        const float LineHeightFactor = 1.25f;
        const int DefaultFontSize = 13;

        public string name { get; set; }
        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        public GUIStyleState active { get; set; }
        public GUIStyleState focused { get; set; }
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }

        public GUIStyle() {
            name = "";
            normal = new GUIStyleState();
            hover = new GUIStyleState();
            active = new GUIStyleState();
            focused = new GUIStyleState();
        }

        public GUIStyle(GUIStyle other) : this() {
            if (other == null) {
                return;
            }
            name = other.name;
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            alignment = other.alignment;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
        }

        /// Size of the content's text: the longest line's width and the line count's height.
        public Vector2 CalcSize(GUIContent content) {
            // Width and height come from fixed per-point factors instead of glyph measurement, and
            // a fontSize of 0 is treated as 13. Unity measures the text with the style's font. For
            // "ab\ncde" at size 13, this stub gives a width of 3 * 13 * 0.55 = 21.45 and a height
            // of 2 * 13 * 1.25 = 32.5.
            string text = content != null && content.text != null ? content.text : "";
            float size = fontSize > 0 ? fontSize : DefaultFontSize;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines) {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * size * CharWidthFactor, lines.Length * size * LineHeightFactor);
        }

        public override string ToString() {
            return "GUIStyle '" + name + "'";
        }
    }

    public class GUISkin : ScriptableObject {
        public GUIStyle box { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle toggle { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle textArea { get; set; }

        public GUISkin() {
            box = MakeStyle("box", TextAnchor.UpperCenter, Color.white);
            label = MakeStyle("label", TextAnchor.UpperLeft, Color.white);
            button = MakeStyle("button", TextAnchor.MiddleCenter, Color.white);
            toggle = MakeStyle("toggle", TextAnchor.UpperLeft, Color.white);
            textField = MakeStyle("textfield", TextAnchor.UpperLeft, Color.white);
            textArea = MakeStyle("textarea", TextAnchor.UpperLeft, Color.white);
        }

        static GUIStyle MakeStyle(string name, TextAnchor alignment, Color textColor) {
            GUIStyle style = new GUIStyle();
            style.name = name;
            style.alignment = alignment;
            style.normal.textColor = textColor;
            style.hover.textColor = textColor;
            style.active.textColor = textColor;
            style.focused.textColor = textColor;
            return style;
        }

        /// The built-in style with that name (case-insensitive), or null.
        public GUIStyle FindStyle(string styleName) {
            // Only these six styles are searched. Unity's GUISkin also searches its other built-in
            // styles, such as window and the scrollbar styles, and its customStyles.
            foreach (GUIStyle style in new GUIStyle[] { box, label, button, toggle, textField, textArea }) {
                if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase)) {
                    return style;
                }
            }
            return null;
        }
    }
}
