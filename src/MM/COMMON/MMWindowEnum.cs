using System;
using System.Collections.Generic;
using System.Text;
using MM.SDK;

namespace MM.COMMON
{
    /// <summary>
    /// Lists the visible top-level windows that have a title.
    /// </summary>
    public static class MMWindowEnum
    {
        public class AppWindow
        {
            public string WindowText;
            public IntPtr HWnd;
        }

        public static List<AppWindow> GetWindowList()
        {
            List<AppWindow> windows = new List<AppWindow>();
            MMInterop.EnumWindows((hWnd, lParam) =>
            {
                int length = MMInterop.GetWindowTextLength(hWnd);
                // Windows that are untitled or hidden are left out.
                if (length > 0 && MMInterop.IsWindowVisible(hWnd))
                {
                    // The +1 leaves room for the NUL. GetWindowText counts it within nMaxCount and
                    // would otherwise cut off the last character.
                    StringBuilder text = new StringBuilder(length + 1);
                    MMInterop.GetWindowText(hWnd, text, text.Capacity);
                    windows.Add(new AppWindow { WindowText = text.ToString(), HWnd = hWnd });
                }
                // Returning true continues the enumeration.
                return true;
            }, IntPtr.Zero);
            return windows;
        }
    }
}
