// Stand-in for UnityEngine.Input and Cursor (Unity engine, not rebuilt here): the mouse position and
// the Fire1 button (the left mouse button), which the host's typed commands set, and the cursor
// image, which is kept for the host to show since no window draws it.
using System;

namespace UnityEngine
{
    public static class Input
    {
        // The left mouse button, which the default input settings name Fire1. A press or release is
        // seen during the frame that runs next after it, as in Unity, where it is seen during the
        // frame that follows the event.
        static int downFrame = -1;
        static int upFrame = -1;
        static bool held;

        public static Vector3 mousePosition { get; set; }

        public static bool GetButtonDown(string buttonName)
        {
            CheckButton(buttonName);
            return downFrame == Time.frameCount;
        }

        public static bool GetButtonUp(string buttonName)
        {
            CheckButton(buttonName);
            return upFrame == Time.frameCount;
        }

        /// <summary>Stand-in only (not Unity API): the host presses the left mouse button (Fire1).</summary>
        public static void StandInPress()
        {
            downFrame = Time.frameCount;
            held = true;
        }

        /// <summary>Stand-in only (not Unity API): the host releases the left mouse button (Fire1).</summary>
        public static void StandInRelease()
        {
            if (held)
            {
                upFrame = Time.frameCount;
                held = false;
            }
        }

        // Fire1 is the only button the project's input settings are asked for; any other name is
        // not set up, which Unity reports with an ArgumentException.
        static void CheckButton(string buttonName)
        {
            if (buttonName != "Fire1")
            {
                throw new ArgumentException("Input Button " + buttonName + " is not setup.");
            }
        }
    }

    public static class Cursor
    {
        /// <summary>Stand-in only (not Unity API): the cursor image set last; null is the system cursor.</summary>
        public static Texture2D StandInTexture { get; private set; }

        /// <summary>Stand-in only (not Unity API): the hotspot set with the cursor image.</summary>
        public static Vector2 StandInHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            StandInTexture = texture;
            StandInHotspot = texture != null ? hotspot : Vector2.zero;
        }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }
}
