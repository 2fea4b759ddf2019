/*
 * Declares the user32 monitor calls and matching sequential-layout structures used to read a
 * monitor's full and work-area rectangles.
 */
using System;
using System.Runtime.InteropServices;

namespace FastBasic
{
    /// <summary>
    /// The user32 structures and calls that BasicWindow uses to fit a maximized window to the
    /// work area of its monitor.
    /// </summary>
    public static class Win32Tools
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// A class rather than a struct, so GetMonitorInfo receives a pointer and fills the
        /// caller's instance.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// GetMonitorInfo requires cbSize to hold the structure's size before the call, so it
            /// is set at construction.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);
    }
}
