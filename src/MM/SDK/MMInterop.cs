using System;
using System.Runtime.InteropServices;
using System.Text;
using MultiMedia;

namespace MM.SDK
{
    /// <summary>
    /// The desktop calls (user32) that the transports, the monitor and window lists and the
    /// message sender make.
    /// </summary>
    public static class MMInterop
    {
        public const uint WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            /// <summary>
            /// dwData is ULONG_PTR, so it is pointer-sized on both 32- and 64-bit.
            /// </summary>
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Ansi matches GetMonitorInfoA, which the declaration below uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MONITORINFOEX
        {
            public int cbSize;
            public MM_RECT rcMonitor;
            public MM_RECT rcWork;
            public uint dwFlags;
            /// <summary>
            /// With Ansi this is 32 bytes inline, making the struct 4 + 16 + 16 + 4 + 32 = 72
            /// bytes. That is the size cbSize must report.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;
        }

        /// <summary>
        /// Callbacks must match the native signature. The bool return marshals as a 4-byte BOOL.
        /// </summary>
        public delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, ref MM_RECT lprcMonitor, IntPtr dwData);

        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out MM_RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out MM_RECT lpRect);

        /// <summary>
        /// SendMessage blocks until the target window's thread has handled the message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// This overload passes a pointer to the caller's struct, which stays valid for the call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

        [DllImport("user32.dll", EntryPoint = "GetMonitorInfoA", CharSet = CharSet.Ansi)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX lpmi);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// Counts ANSI characters, and the buffer for GetWindowTextA is sized from this count.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowTextLengthA")]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextA", CharSet = CharSet.Ansi)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Writes each string as UTF-16 followed by a NUL, one after another, into a block the
        /// caller sized as 2 * (length + 1) bytes per string.
        /// </summary>
        public static void StringArrayToPtr(IntPtr ptr, string[] strings)
        {
            foreach (string s in strings)
            {
                // Marshal.Copy writes 2 bytes per char. An empty string writes only its NUL. For
                // example, {"ab", "c"} takes 6 + 4 = 10 bytes.
                Marshal.Copy(s.ToCharArray(), 0, ptr, s.Length);
                ptr = new IntPtr(ptr.ToInt64() + 2 * s.Length);
                Marshal.WriteInt16(ptr, 0);
                ptr = new IntPtr(ptr.ToInt64() + 2);
            }
        }
    }
}
