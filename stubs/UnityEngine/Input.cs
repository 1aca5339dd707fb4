// Stands in for the Unity engine: Input, fed by EngineHost.PressKey (a key is down for one frame, up the next).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        internal static readonly List<KeyCode> queued = new List<KeyCode>();
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        internal static void NextFrame()
        {
            up = down;
            down = new HashSet<KeyCode>(queued);
            queued.Clear();
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// This is true only on the frame the key was queued, unlike Unity, where GetKey stays true
        /// for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetKeyDown(string name) => down.Any(k => k.ToString().ToLowerInvariant() == name.Replace(" ", "").ToLowerInvariant());
        public static bool GetKey(string name) => GetKeyDown(name);
        static bool Button(HashSet<KeyCode> keys, string buttonName)
        {
            switch (buttonName)
            {
                case "Cancel": return keys.Contains(KeyCode.Escape);
                case "Submit": return keys.Contains(KeyCode.Return) || keys.Contains(KeyCode.KeypadEnter) || keys.Contains(KeyCode.Space);
                case "Jump": return keys.Contains(KeyCode.Space);
                case "Fire1": return keys.Contains(KeyCode.LeftControl) || keys.Contains(KeyCode.Mouse0);
                default: return false;
            }
        }
        public static bool GetButtonDown(string buttonName) => Button(down, buttonName);
        public static bool GetButton(string buttonName) => Button(down, buttonName);
        public static bool GetButtonUp(string buttonName) => Button(up, buttonName);
        /// <summary>
        /// This is always 0, unlike Unity, which reads the axis from input.
        /// </summary>
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static bool anyKey => down.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static string inputString => new string(down.Where(k => k >= KeyCode.Space && k <= KeyCode.Tilde).Select(k => (char)k).ToArray());
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static int touchCount => 0;
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; }
        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
        public static Touch[] touches => new Touch[0];
        public static bool mousePresent => true;
    }
}
