// Stand-in for the Unity engine: Input and KeyCode; the state is injected by the driver (StandIn) and read per frame. Written from the project's callers; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        B, C, D, L, M, P, R, V, X, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Delete,
        RightShift, LeftShift, RightControl, LeftControl,
        Mouse0, Mouse1, Mouse2,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>();
        static HashSet<KeyCode> sThisFrame = new HashSet<KeyCode>();
        static HashSet<KeyCode> sLastFrame = new HashSet<KeyCode>();
        static float sPendingScroll;
        static float sScroll;

        // Mouse position in pixels, origin at the bottom left, as Unity's mousePosition.
        internal static Vector3 MouseScreen;

        // Text typed by the driver that no text field has taken yet.
        internal static string PendingText = "";

        internal static void Hold(KeyCode key, bool down)
        {
            if (down)
            {
                sHeld.Add(key);
            }
            else
            {
                sHeld.Remove(key);
            }
        }

        internal static void AddScroll(float delta)
        {
            sPendingScroll += delta;
        }

        // Takes the injected state as this frame's, keeping last frame's for the edges.
        internal static void BeginFrame()
        {
            sLastFrame = sThisFrame;
            sThisFrame = new HashSet<KeyCode>(sHeld);
            sScroll = sPendingScroll;
            sPendingScroll = 0;
        }

        internal static void Reset()
        {
            sHeld.Clear();
            sThisFrame.Clear();
            sLastFrame.Clear();
            sPendingScroll = sScroll = 0;
            MouseScreen = Vector3.zero;
            PendingText = "";
        }

        public static Vector3 mousePosition
        {
            get { return MouseScreen; }
        }

        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? sScroll : 0;
        }

        public static bool GetKey(KeyCode key)
        {
            return sThisFrame.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return sThisFrame.Contains(key) && !sLastFrame.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return !sThisFrame.Contains(KeyCode.Mouse0 + button) && sLastFrame.Contains(KeyCode.Mouse0 + button);
        }
    }
}
