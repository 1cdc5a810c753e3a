using System;
using System.Runtime.InteropServices;
using MM.SDK;

namespace MM.COMMON
{
    /// <summary>
    /// Hands a request and its data to a session's window as WM_COPYDATA: the request in dwData
    /// and the child marker in wParam.
    /// </summary>
    public static class MMSendMessage
    {
        public enum MM_WIN_TXT_FLAG : uint
        {
            MM_TITLE = 1,
            MM_OSD = 2,
            MM_WT_MW = 3,
        }

        public static void SendMessage(int childMarker, IntPtr hWnd, uint request, IntPtr data, int length)
        {
            MMInterop.COPYDATASTRUCT cds = new MMInterop.COPYDATASTRUCT();
            cds.dwData = (IntPtr)request;
            cds.cbData = length;
            cds.lpData = data;
            MMInterop.SendMessage(hWnd, MMInterop.WM_COPYDATA, (IntPtr)childMarker, ref cds);
        }

        /// <summary>
        /// The text goes as UTF-16 with its NUL, the flag telling where the window shows it.
        /// </summary>
        public static void SendWindowText(IntPtr hWnd, string text, MM_WIN_TXT_FLAG flag)
        {
            IntPtr data = Marshal.StringToHGlobalUni(text);
            try
            {
                SendMessage(0, hWnd, (uint)flag, data, 2 * (text.Length + 1));
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }
    }
}
