using System;
using System.Runtime.InteropServices;
using MultiMedia;

namespace DrateTec
{
    /// <summary>
    /// The engine's open parameters of one server session.
    /// </summary>
    public class Open
    {
        public MM_SERVER_OPEN OpenParms;
    }

    /// <summary>
    /// The text drawn over a session's stream, with its colour and position.
    /// </summary>
    public class Overlay
    {
        public string OverlayText;
        public MM_SERVER_OVERLAY OverlayParams;
        public bool OverlayAlignTop;
    }

    /// <summary>
    /// One RTSP server session of the engine, streaming a monitor or an application's window.
    /// </summary>
    public class MMServerSession
    {
        public ServerParms _parms;
        private string _streamId;

        public MMServerSession(string user, string pass)
        {
            _parms = new ServerParms(user, pass);
        }

        /// <summary>
        /// The stream id becomes the RTSP path and the session tag names the session's template.
        /// A session with no monitor streams an application's window.
        /// </summary>
        public void CreateSession(uint id, string streamId, string sessionTag, uint portOffset, IntPtr hMonitor, IntPtr hWnd)
        {
            _parms._uintID = id;
            _parms._urlTag = sessionTag;
            _streamId = streamId;
            _parms._open.OpenParms.RTSPParams.RTSPPortNumber = 554 + portOffset;
            _parms._open.OpenParms.HMonitor = hMonitor;
            _parms._open.OpenParms.HWnd = hWnd;
            _parms._isSessionApplication = hMonitor == IntPtr.Zero;
        }

        /// <summary>
        /// (Re)opens the session. The URL is cleared until the engine reports it, and privacy and
        /// a non-empty overlay are applied again to the new session.
        /// </summary>
        public mmStatus OpenSession()
        {
            if (_parms._online) CloseSession();
            _parms._url = null;

            IntPtr url = Marshal.StringToHGlobalAnsi(_streamId);
            IntPtr user = IntPtr.Zero;
            IntPtr pass = IntPtr.Zero;
            if (_parms._useAuthentication)
            {
                user = Marshal.StringToHGlobalAnsi(_parms._userName);
                pass = Marshal.StringToHGlobalAnsi(_parms._password);
            }

            mmStatus sts;
            try
            {
                _parms._open.OpenParms.RTSPParams.PURL = url;
                _parms._open.OpenParms.RTSPParams.PUserName = user;
                _parms._open.OpenParms.RTSPParams.PPassword = pass;
                sts = MMAPI.MMServerOpen(ref _parms._open.OpenParms, out _parms._hSession);
            }
            finally
            {
                // The engine copies the strings, so they live only for the call.
                _parms._open.OpenParms.RTSPParams.PURL = IntPtr.Zero;
                _parms._open.OpenParms.RTSPParams.PUserName = IntPtr.Zero;
                _parms._open.OpenParms.RTSPParams.PPassword = IntPtr.Zero;
                Marshal.FreeHGlobal(url);
                if (user != IntPtr.Zero) Marshal.FreeHGlobal(user);
                if (pass != IntPtr.Zero) Marshal.FreeHGlobal(pass);
            }

            _parms._online = sts == mmStatus.SUCCESS;
            if (_parms._online)
            {
                if (_parms._privacyMode) UpdatePrivacyMode();
                if (!String.IsNullOrEmpty(_parms._overlay.OverlayText))
                    AddSessionText(_parms._overlay.OverlayText, _parms._overlay.OverlayParams.Position, _parms._overlay.OverlayParams.TextColor);
            }
            return sts;
        }

        public void CloseSession()
        {
            if (_parms._hSession != IntPtr.Zero) MMAPI.MMClose(_parms._hSession);
            _parms._hSession = IntPtr.Zero;
            _parms._online = false;
        }

        /// <summary>
        /// Draws the text at the position, in percent of the frame, in the 0xRRGGBB colour.
        /// </summary>
        public mmStatus AddSessionText(string text, MM_RECT position, uint colour)
        {
            MM_SERVER_OVERLAY overlay = _parms._overlay.OverlayParams;
            overlay.Position = position;
            overlay.TextColor = colour;
            overlay.POverlayText = Marshal.StringToHGlobalAnsi(text);
            try
            {
                return MMAPI.MMServerOverlay(_parms._hSession, ref overlay);
            }
            finally
            {
                Marshal.FreeHGlobal(overlay.POverlayText);
            }
        }

        public mmStatus UpdatePrivacyMode()
        {
            return MMAPI.MMServerPrivacy(_parms._hSession, _parms._privacyMode ? 1u : 0u);
        }
    }
}
