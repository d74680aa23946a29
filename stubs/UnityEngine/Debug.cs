// Stands in for UnityEngine.Debug: log lines to Engine.Log; debug lines have no scene view to draw in.
using System;

namespace UnityEngine {
    public static class Debug {
        public static void Log(object message) {
            Engine.Log.WriteLine("[log] " + message);
        }

        /// <summary>
        /// The context is ignored here, whereas Unity uses it to select that object from the
        /// console.
        /// </summary>
        public static void Log(object message, Object context) {
            Log(message);
        }

        public static void LogWarning(object message) {
            Engine.Log.WriteLine("[warning] " + message);
        }

        public static void LogWarning(object message, Object context) {
            LogWarning(message);
        }

        public static void LogError(object message) {
            Engine.Log.WriteLine("[error] " + message);
        }

        public static void LogError(object message, Object context) {
            LogError(message);
        }

        public static void LogException(Exception exception) {
            Engine.Log.WriteLine("[error] " + exception);
        }

        public static void LogException(Exception exception, Object context) {
            LogException(exception);
        }

        /// <summary>
        /// Draws nothing, unlike Unity, which shows this line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) {
        }
    }
}
