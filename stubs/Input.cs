// Stand-in for the Unity engine: input, time and the application, with only the members that
// src/ calls, plus the host's side (Press, Release) that the program in example/ drives.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        LeftShift,
        Escape
    }

    /// <summary>
    /// Keys go by the program's names: mouse (button 0), shift, escape, w, a, s, d. A key is down
    /// or up only in the frame it went down or up.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<string> held = new HashSet<string>();
        private static readonly HashSet<string> down = new HashSet<string>();
        private static readonly HashSet<string> up = new HashSet<string>();

        public static bool GetKey(string name)
        {
            return held.Contains(name);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(Name(key));
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return up.Contains(Name(key));
        }

        public static bool GetMouseButtonDown(int button)
        {
            return down.Contains("mouse");
        }

        public static bool GetMouseButtonUp(int button)
        {
            return up.Contains("mouse");
        }

        public static void Press(string key)
        {
            if (held.Add(key))
            {
                down.Add(key);
            }
        }

        public static void Release(string key)
        {
            if (held.Remove(key))
            {
                up.Add(key);
            }
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
        }

        private static string Name(KeyCode key)
        {
            return key == KeyCode.LeftShift ? "shift" : "escape";
        }
    }

    /// <summary>
    /// A frame is 0.02 s, with one fixed step a frame.
    /// </summary>
    public static class Time
    {
        public static float deltaTime
        {
            get { return 0.02f; }
        }

        public static float fixedDeltaTime
        {
            get { return 0.02f; }
        }

        public static float time
        {
            get { return Engine.Frames * 0.02f; }
        }
    }

    public static class Application
    {
        /// <summary>
        /// The program ends after the current frame.
        /// </summary>
        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }
}
