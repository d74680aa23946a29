// Stand-in for the Unity engine's immediate-mode UnityEngine.GUI: records each frame's draw calls and answers taps and typed text.
using System.Collections.Generic;

namespace UnityEngine {
    public static class GUI {
        /// One recorded GUI call: its kind ("Label", "Button", ...), its rect on screen and its text.
        public class DrawCall {
            public string Kind;
            public Rect Rect;
            public string Text;

            public override string ToString() {
                return Kind + " " + Rect + " \"" + Text + "\"";
            }
        }

        static List<DrawCall> s_Current = new List<DrawCall>();
        static List<DrawCall> s_Frame = new List<DrawCall>();

        static GUISkin s_Skin;
        static Color s_Color = Color.white;
        static bool s_Enabled = true;
        static Matrix4x4 s_Matrix = Matrix4x4.identity;
        static int s_Depth;
        static string s_Tooltip = "";

        // Keyboard focus: a name given by FocusControl or by a tap on a named field, else the
        // index of the tapped text field within the frame.
        static string s_FocusName;
        static int s_FocusIndex = -1;
        static string s_NextControlName;
        static int s_TextFieldCount;
        static int s_LastFrameTextFieldCount;
        static bool s_FocusedDrawn;
        static bool s_LastFrameFocusedDrawn;
        static bool s_ClickUsed;
        static bool s_TextUsed;

        /// The draw calls of the last completed frame.
        public static List<DrawCall> Frame {
            get { return s_Frame; }
        }

        /// Called by Engine.Step before OnGUI.
        public static void BeginFrame() {
            s_Current = new List<DrawCall>();
            s_Matrix = Matrix4x4.identity;
            s_Color = Color.white;
            s_Enabled = true;
            s_Tooltip = "";
            s_NextControlName = null;
            s_TextFieldCount = 0;
            s_FocusedDrawn = false;
            s_ClickUsed = false;
            s_TextUsed = false;
            Event.current = new Event(EventType.Repaint);
        }

        /// Called by Engine.Step after OnGUI.
        public static void EndFrame() {
            s_Frame = s_Current;
            s_LastFrameTextFieldCount = s_TextFieldCount;
            s_LastFrameFocusedDrawn = s_FocusedDrawn;
            Event.current = null;
        }

        /// Clears all GUI state.
        public static void Reset() {
            s_Current = new List<DrawCall>();
            s_Frame = new List<DrawCall>();
            s_Skin = null;
            s_Color = Color.white;
            s_Enabled = true;
            s_Matrix = Matrix4x4.identity;
            s_Depth = 0;
            s_Tooltip = "";
            s_FocusName = null;
            s_FocusIndex = -1;
            s_NextControlName = null;
            s_TextFieldCount = 0;
            s_LastFrameTextFieldCount = 0;
            s_FocusedDrawn = false;
            s_LastFrameFocusedDrawn = false;
            s_ClickUsed = false;
            s_TextUsed = false;
            Event.current = null;
        }

        /// Whether a focused text field was drawn in the last completed frame.
        internal static bool HasKeyboardFocus {
            get { return s_LastFrameFocusedDrawn; }
        }

        // ---- state ----

        public static GUISkin skin {
            get {
                if (s_Skin == null) {
                    s_Skin = ScriptableObject.CreateInstance<GUISkin>();
                }
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        public static Color color {
            get { return s_Color; }
            set { s_Color = value; }
        }

        public static bool enabled {
            get { return s_Enabled; }
            set { s_Enabled = value; }
        }

        public static Matrix4x4 matrix {
            get { return s_Matrix; }
            set { s_Matrix = value; }
        }

        public static int depth {
            get { return s_Depth; }
            set { s_Depth = value; }
        }

        public static string tooltip {
            get { return s_Tooltip; }
            set { s_Tooltip = value ?? ""; }
        }

        public static void FocusControl(string name) {
            s_FocusName = name;
            s_FocusIndex = -1;
        }

        public static void SetNextControlName(string name) {
            s_NextControlName = name;
        }

        // ---- controls ----

        public static void Label(Rect position, string text) { Record("Label", position, text, null); }
        public static void Label(Rect position, GUIContent content) { Record("Label", position, content); }
        public static void Label(Rect position, Texture image) { Record("Label", position, TextureName(image), null); }
        /// <summary>
        /// The style argument is ignored, here and in every other overload taking a GUIStyle, so
        /// only kind, rect and text are recorded; Unity draws with that style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { Record("Label", position, text, null); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { Record("Label", position, content); }
        public static void Label(Rect position, Texture image, GUIStyle style) { Record("Label", position, TextureName(image), null); }

        public static void Box(Rect position, string text) { Record("Box", position, text, null); }
        public static void Box(Rect position, GUIContent content) { Record("Box", position, content); }
        public static void Box(Rect position, Texture image) { Record("Box", position, TextureName(image), null); }
        public static void Box(Rect position, string text, GUIStyle style) { Record("Box", position, text, null); }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { Record("Box", position, content); }
        public static void Box(Rect position, Texture image, GUIStyle style) { Record("Box", position, TextureName(image), null); }

        public static bool Button(Rect position, string text) { return Clicked(Record("Button", position, text, null)); }
        public static bool Button(Rect position, GUIContent content) { return Clicked(Record("Button", position, content)); }
        public static bool Button(Rect position, Texture image) { return Clicked(Record("Button", position, TextureName(image), null)); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Clicked(Record("Button", position, text, null)); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Clicked(Record("Button", position, content)); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return Clicked(Record("Button", position, TextureName(image), null)); }

        public static bool RepeatButton(Rect position, string text) { return Held(Record("RepeatButton", position, text, null)); }
        public static bool RepeatButton(Rect position, GUIContent content) { return Held(Record("RepeatButton", position, content)); }
        public static bool RepeatButton(Rect position, Texture image) { return Held(Record("RepeatButton", position, TextureName(image), null)); }
        public static bool RepeatButton(Rect position, string text, GUIStyle style) { return Held(Record("RepeatButton", position, text, null)); }
        public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style) { return Held(Record("RepeatButton", position, content)); }
        public static bool RepeatButton(Rect position, Texture image, GUIStyle style) { return Held(Record("RepeatButton", position, TextureName(image), null)); }

        public static bool Toggle(Rect position, bool value, string text) { return Toggled(Record("Toggle", position, text, null), value); }
        public static bool Toggle(Rect position, bool value, GUIContent content) { return Toggled(Record("Toggle", position, content), value); }
        public static bool Toggle(Rect position, bool value, Texture image) { return Toggled(Record("Toggle", position, TextureName(image), null), value); }
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Toggled(Record("Toggle", position, text, null), value); }
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return Toggled(Record("Toggle", position, content), value); }
        public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) { return Toggled(Record("Toggle", position, TextureName(image), null), value); }

        public static void DrawTexture(Rect position, Texture image) { Record("DrawTexture", position, TextureName(image), null); }
        /// <summary>
        /// scaleMode, alphaBlend and imageAspect are ignored, and only the texture's name is
        /// recorded as text, whereas Unity uses them to fit and blend the image.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { Record("DrawTexture", position, TextureName(image), null); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { Record("DrawTexture", position, TextureName(image), null); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { Record("DrawTexture", position, TextureName(image), null); }

        public static string TextField(Rect position, string text) { return EditText("TextField", position, text, -1, false); }
        public static string TextField(Rect position, string text, int maxLength) { return EditText("TextField", position, text, maxLength, false); }
        public static string TextField(Rect position, string text, GUIStyle style) { return EditText("TextField", position, text, -1, false); }
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return EditText("TextField", position, text, maxLength, false); }

        public static string TextArea(Rect position, string text) { return EditText("TextArea", position, text, -1, true); }
        public static string TextArea(Rect position, string text, int maxLength) { return EditText("TextArea", position, text, maxLength, true); }
        public static string TextArea(Rect position, string text, GUIStyle style) { return EditText("TextArea", position, text, -1, true); }
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) { return EditText("TextArea", position, text, maxLength, true); }

        // ---- internals ----

        static string TextureName(Texture image) {
            return image != null ? image.name : "";
        }

        static DrawCall Record(string kind, Rect position, GUIContent content) {
            DrawCall call = Record(kind, position, content != null ? content.text : "", content != null ? content.tooltip : null);
            return call;
        }

        static DrawCall Record(string kind, Rect position, string text, string contentTooltip) {
            DrawCall call = new DrawCall();
            call.Kind = kind;
            call.Rect = ToScreen(position);
            call.Text = text ?? "";
            s_Current.Add(call);
            s_NextControlName = null;
            if (!string.IsNullOrEmpty(contentTooltip) && call.Rect.Contains(Input.GuiMousePosition)) {
                s_Tooltip = contentTooltip;
            }
            return call;
        }

        /// Applies the scale and translation of GUI.matrix.
        static Rect ToScreen(Rect r) {
            // Only the diagonal scale and the translation column are applied, so a rotation or
            // skew in GUI.matrix has no effect here, unlike in Unity. For example, scale 2 with
            // offset (10, 0) maps rect (5, 5, 20, 10) to (20, 10, 40, 20).
            Matrix4x4 m = s_Matrix;
            return new Rect(r.x * m.m00 + m.m03, r.y * m.m11 + m.m13, r.width * m.m00, r.height * m.m11);
        }

        static bool Clicked(DrawCall call) {
            // A button reports a click on the frame the left button is released over its rect,
            // whether or not the press began there, and only the first such button drawn in the
            // frame gets it. Unity requires the press to have started on that same control.
            if (!s_Enabled || s_ClickUsed || !Input.GetMouseButtonUp(0)) {
                return false;
            }
            if (!call.Rect.Contains(Input.GuiMousePosition)) {
                return false;
            }
            s_ClickUsed = true;
            return true;
        }

        static bool Held(DrawCall call) {
            return s_Enabled && Input.GetMouseButton(0) && call.Rect.Contains(Input.GuiMousePosition);
        }

        static bool Toggled(DrawCall call, bool value) {
            return Clicked(call) ? !value : value;
        }

        static string EditText(string kind, Rect position, string text, int maxLength, bool multiline) {
            string controlName = s_NextControlName;
            int index = s_TextFieldCount++;
            DrawCall call = Record(kind, position, text, null);
            if (!s_Enabled) {
                return text;
            }
            if (Input.GetMouseButtonDown(0) && call.Rect.Contains(Input.GuiMousePosition)) {
                s_FocusName = controlName;
                s_FocusIndex = controlName == null ? index : -1;
            }
            bool focused;
            if (s_FocusName != null) {
                focused = s_FocusName == controlName;
            } else if (s_FocusIndex >= 0) {
                focused = s_FocusIndex == index;
            } else {
                // With no tap and no focus name, a field counts as focused when the last frame
                // drew exactly one text field, so a lone field takes typing without being tapped.
                // In Unity, a text field needs keyboard focus first.
                focused = s_LastFrameTextFieldCount == 1;
            }
            if (!focused) {
                return text;
            }
            s_FocusedDrawn = true;
            // Typed text comes from Input.inputString rather than from key events, and only the
            // first focused field drawn in a frame consumes it.
            string typed = Input.inputString;
            if (s_TextUsed || string.IsNullOrEmpty(typed)) {
                return text;
            }
            s_TextUsed = true;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(text ?? "");
            foreach (char c in typed) {
                if (c == '\b') {
                    if (sb.Length > 0) {
                        sb.Length--;
                    }
                } else if (c == '\n' || c == '\r') {
                    if (multiline) {
                        sb.Append('\n');
                    }
                } else {
                    sb.Append(c);
                }
            }
            if (maxLength >= 0 && sb.Length > maxLength) {
                sb.Length = maxLength;
            }
            string result = sb.ToString();
            call.Text = result;
            return result;
        }
    }

    /// Stand-in for UnityEngine.TouchScreenKeyboard: visible on a touch device while a GUI text field has focus.
    public class TouchScreenKeyboard {
        public static bool visible {
            get {
                bool touchPlatform = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
                return touchPlatform && GUI.HasKeyboardFocus;
            }
        }
    }
}
