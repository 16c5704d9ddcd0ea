// Stand-in for UnityEngine.Input and Cursor (Unity engine, not rebuilt here): the host's typed
// commands set the mouse position and the Fire1 button.
using System;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static bool GetButtonDown(string buttonName) => throw new NotImplementedException("[3/8]");
        public static bool GetButtonUp(string buttonName) => throw new NotImplementedException("[3/8]");
        public static bool GetButton(string buttonName) => throw new NotImplementedException("[3/8]");
        public static bool GetMouseButtonDown(int button) => throw new NotImplementedException("[3/8]");
        public static bool GetMouseButtonUp(int button) => throw new NotImplementedException("[3/8]");
    }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => throw new NotImplementedException("[3/8]");
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }
}
