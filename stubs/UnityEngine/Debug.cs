// Stands in for the Unity engine: Debug (writes to standard error) and Time (simulated, fixed step per frame).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// This is always false here, unlike Unity, which gives true in the editor and in
        /// development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static bool developerConsoleVisible { get; set; }
        static void Write(string kind, object message) => Console.Error.WriteLine(kind + (message == null ? "Null" : message.ToString()));
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write("Error: ", string.Format(format, args));
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
        public static void LogAssertion(object message) => Write("Assertion: ", message);
        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", ""); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: ", message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void Break() { }
    }

    public static class Time
    {
        public const float Step = 0.02f;   // simulated seconds per frame
        internal static double scaledTime, unscaledTimeValue;
        internal static int frames;
        internal static float lastDelta;
        public static float time => (float)scaledTime;
        public static float timeSinceLevelLoad => (float)(scaledTime - levelLoadTime);
        internal static double levelLoadTime;
        public static float deltaTime => lastDelta;
        public static float smoothDeltaTime => lastDelta;
        public static float fixedDeltaTime { get; set; } = Step;
        public static float fixedTime => time;
        public static float unscaledTime => (float)unscaledTimeValue;
        public static float unscaledDeltaTime => frames == 0 ? 0f : Step;
        public static float realtimeSinceStartup => (float)unscaledTimeValue;
        public static int frameCount => frames;
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Advance()
        {
            frames++;
            lastDelta = Step * timeScale;
            scaledTime += lastDelta;
            unscaledTimeValue += Step;
        }
        internal static void ResetClock()
        {
            scaledTime = unscaledTimeValue = levelLoadTime = 0;
            frames = 0;
            lastDelta = 0;
            timeScale = 1f;
        }
    }
}
