/*
 * Declares the Win32 RECT layout: four sequential ints matching the native struct for interop.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Win32 window helpers.
/// </summary>
public static class WindowsTools
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
