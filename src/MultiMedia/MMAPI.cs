using System;
using System.Runtime.InteropServices;

namespace MultiMedia
{
    /// <summary>
    /// Entry points of the native streaming engine. The engine copies what it keeps from the
    /// structs and strings it is handed; the delegates in them must stay alive while a session is
    /// open.
    /// </summary>
    internal static class MMAPI
    {
        private const string _dll = "multimedia.dll";

        [DllImport(_dll)]
        public static extern mmStatus MMLoad(ref MM_LOAD pLoad, string path);

        [DllImport(_dll)]
        public static extern mmStatus MMRelease(IntPtr hInterface);

        [DllImport(_dll)]
        public static extern mmStatus MMServerOpen([In] ref MM_SERVER_OPEN pOpen, out IntPtr phSession);

        [DllImport(_dll)]
        public static extern mmStatus MMClientOpen([In] ref MM_CLIENT_OPEN pOpen, string url, string user, string pass, IntPtr hWnd, out IntPtr phSession);

        /// <summary>
        /// Closes a server or a client session.
        /// </summary>
        [DllImport(_dll)]
        public static extern mmStatus MMClose(IntPtr hSession);

        [DllImport(_dll)]
        public static extern mmStatus MMServerOverlay(IntPtr hSession, [In] ref MM_SERVER_OVERLAY pOverlay);

        [DllImport(_dll)]
        public static extern mmStatus MMServerPrivacy(IntPtr hSession, uint bEnable);
    }
}
