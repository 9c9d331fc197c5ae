using UnityEngine;

namespace SelvaNex
{
    /// <summary>Keyboard and mouse reads for the game, over the engine's Input.</summary>
    public static class InputUtil
    {
        static Vector2 lastMouse, mouseDelta;
        static int deltaFrame = -10;

        public static bool KeyDown(KeyCode k) { return Input.GetKeyDown(k); }
        public static bool KeyHeld(KeyCode k) { return Input.GetKey(k); }
        public static bool MouseDown(int button) { return Input.GetMouseButtonDown(button); }
        public static bool MouseHeld(int button) { return Input.GetMouseButton(button); }
        /// <summary>Mouse in screen pixels, y up.</summary>
        public static Vector2 MousePos() { return Input.mousePosition; }
        public static float Scroll() { return Input.mouseScrollDelta.y; }

        /// <summary>
        /// Mouse movement since the previous frame; the same value for every call in one frame.
        /// After a gap of frames without calls it starts again from zero.
        /// </summary>
        public static Vector2 MouseDelta()
        {
            int f = Time.frameCount;
            if (f != deltaFrame)
            {
                Vector2 m = MousePos();
                mouseDelta = f == deltaFrame + 1 ? m - lastMouse : Vector2.zero;
                lastMouse = m;
                deltaFrame = f;
            }
            return mouseDelta;
        }

        /// <summary>WASD (or the arrows) as a direction: x right, y forward, at most length 1.</summary>
        public static Vector2 WASD(bool arrows = false)
        {
            Vector2 v = Vector2.zero;
            if (Input.GetKey(arrows ? KeyCode.UpArrow : KeyCode.W)) v.y += 1f;
            if (Input.GetKey(arrows ? KeyCode.DownArrow : KeyCode.S)) v.y -= 1f;
            if (Input.GetKey(arrows ? KeyCode.RightArrow : KeyCode.D)) v.x += 1f;
            if (Input.GetKey(arrows ? KeyCode.LeftArrow : KeyCode.A)) v.x -= 1f;
            return v.sqrMagnitude > 1f ? v.normalized : v;
        }
    }
}
