using System;
using MM.SDK;
using MultiMedia;

namespace MM.COMMON
{
    /// <summary>
    /// The engine's client session that draws a session's URL into its viewer window.
    /// </summary>
    public class MMInterface
    {
        private readonly MMParameters _parms;
        private readonly IntPtr _hWnd;
        private IntPtr _hSession = IntPtr.Zero;

        public MMInterface(MMParameters parms, WindowParent window)
        {
            _parms = parms;
            _hWnd = window.GetHWND();
            Open();
        }

        /// <summary>
        /// The engine reports the outcome through the session's status callback as well.
        /// </summary>
        public mmStatus Open()
        {
            Close();
            return MMAPI.MMClientOpen(ref _parms.Open.OpenParms, _parms.Open.URL, _parms.Open.UserName,
                _parms.Open.PassWord, _hWnd, out _hSession);
        }

        /// <summary>
        /// Reopens on another URL or with other credentials.
        /// </summary>
        public mmStatus Update(string url, string user, string pass)
        {
            _parms.Open.URL = url;
            _parms.Open.UserName = user;
            _parms.Open.PassWord = pass;
            return Open();
        }

        public void Close()
        {
            if (_hSession != IntPtr.Zero) MMAPI.MMClose(_hSession);
            _hSession = IntPtr.Zero;
        }
    }
}
