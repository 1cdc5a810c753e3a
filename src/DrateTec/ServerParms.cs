/*
 * Holds the settings and live state for one streaming server session and builds the open structure
 * passed to the native server. The constructor fills in defaults through InitParms, pins the
 * object with a GCHandle, and registers StatusCallbackFN as the status callback, with the pinned
 * handle passed as its user data. Authentication is turned on only when both credentials are
 * non-empty. The callback logs each status by severity and updates the URL and the
 * connected-session text. On session creation it also saves the parms on a background task.
 */
using System;
using System.Runtime.InteropServices;
using MM.COMMON;
using MultiMedia;
using Color = System.Drawing.Color;

namespace DrateTec 
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ServerParms
    {
        /// <summary>
        /// Allocated in the constructor; its IntPtr form is the PStatusUserData that the native
        /// side hands back to the callback.
        /// </summary>
        public GCHandle _gcHandle;

        public uint      _uintID { get; set; }

        public IntPtr    _hSession;

        public Open      _open { get; set; }

        public mmStatus  _sts = mmStatus.INVALID_USERDATA;
        public string    _url = "";
        public string    _urlTag = null;
        public string    _userName = null;
        public string    _password = null;
        public bool      _useAuthentication = false;
        public bool      _streamEnabled = true;
        public string    _connectedSessions = "Count: 0";
        public string    _applicationTitleText = "";
        public bool      _isSessionApplication = false;
        public bool      _online = false;
        public Overlay   _overlay = new Overlay();
        public bool      _privacyMode = false;

        public ServerParms(string user, string pass)
        {
            // InitParms must come first: it replaces _open with a fresh Open whose callback is
            // null and user data zero, and it blanks the credentials. The lines below then
            // overwrite those values, so moving this call later would wipe them.
            ServerParms.InitParms(this);
            this._gcHandle = GCHandle.Alloc(this);
            this._open.OpenParms.PStatusCBKFN = StatusCallbackFN;
            this._open.OpenParms.PStatusUserData = GCHandle.ToIntPtr(this._gcHandle);
            _userName = user;
            _password = pass;            
            // A user name with an empty or null password, or the reverse, leaves authentication
            // off.
            if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password))
                _useAuthentication = true;
        }


        /// <summary>
        /// Severity groups are tested in order: INFO/TRACE, then WARN/DEBUG, then ERROR/CRITICAL. A
        /// code with bits from several groups is reported under the first match. If no group
        /// matches, s stays empty and an empty line is still logged. Any exception is caught here,
        /// so none reaches the native caller.
        /// </summary>
        private void StatusCallbackFN (IntPtr hSession, uint status, IntPtr pMessage, IntPtr pUserData)
        {
            try
            {
                string s = "";

                if ((status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_INFO) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_INFO ||
                    (status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_TRACE) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_TRACE)
                {
                    s = string.Format("INFO - Session 0x{0:X} Status 0x{1:X} - {2}", hSession, status, Marshal.PtrToStringAnsi(pMessage));

                    // This uses exact equality, not a bit test, so extra flag bits on the code
                    // skip these branches.
                    if (status == STATUS_MM_SERVER.MM_STATUS_MM_SERVER_SESSION_CREATED)
                    {
                        string url = Marshal.PtrToStringAnsi(pMessage);
                        // This drops the message's last character, so "abc;" becomes "abc". An
                        // empty message makes Remove throw, and a null one fails on Length; both
                        // exceptions land in the catch block.
                        this._url = url.Remove(url.Length - 1, 1);

                        // save the parms for use next time
                        // we must use a new thread because we are currently inside
                        // the callback
                        System.Threading.Tasks.Task.Run(() => 
                        { 
                            // The lambda captures this, so Save sees the field values as they are
                            // when the task runs, not as they were during the callback.
                            SaveTemplate.Save(this._urlTag, this);
                        });
                    }
                    else if (status == STATUS_MM_SERVER.MM_STATUS_MM_SERVER_CLIENT_COUNT ||
                             status == STATUS_MM_SERVER.MM_STATUS_MM_SERVER_CLIENT_CONNECTED ||
                             status == STATUS_MM_SERVER.MM_STATUS_MM_SERVER_CLIENT_DISCONNECTED)
                    {
                        // The message text replaces the "Count: 0" placeholder as-is.
                        this._connectedSessions = Marshal.PtrToStringAnsi(pMessage);
                    }

                }
                else if ((status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_WARN) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_WARN ||
                    (status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_DEBUG) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_DEBUG)
                {
                    s = string.Format("WARNING - Session 0x{0:X} Status 0x{1:X} - {2}", hSession, status, Marshal.PtrToStringAnsi(pMessage));
                }
                else if ((status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_ERROR) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_ERROR ||
                    (status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_CRITICAL) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_CRITICAL)
                {
                    s = string.Format("ERROR - Session 0x{0:X} Status 0x{1:X} - {2}", hSession, status, Marshal.PtrToStringAnsi(pMessage));
                }
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, s);
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "{0} Exception caught.", e);
            }
        }

        /// <summary>
        /// This packs the channels as 0x00RRGGBB, with each channel masked to 8 bits. For example,
        /// (0, 255, 0) gives 0x00FF00 = 65280, and r = 0x1FF is cut down to 0xFF0000.
        /// </summary>
        public static uint RGBColor (uint r, uint g, uint b)
        {
            return ((r & 0xFF) << 16)+((g & 0xFF) << 8) + ((b & 0xFF));
        }

        /// <summary>
        /// Positions are computed against an extent of 100. Top alignment gives Top 2 and Bottom 7.
        /// Bottom alignment gives Top 100 - 5 - 2 = 93 and Bottom 98. Left is always 2 and Right is
        /// always 50.
        /// </summary>
        public static void SetOSDAlignment (ref Overlay overlay, bool bTop)
        {
            int verticalMargin = 2;
            int leftMargin = 2;
            int lineHeight = 5;

            overlay.OverlayParams.Position.Right =  50;
            overlay.OverlayParams.Position.Left = leftMargin;
            overlay.OverlayAlignTop = bTop;
            if (overlay.OverlayAlignTop)
                overlay.OverlayParams.Position.Top = verticalMargin;
            else
                overlay.OverlayParams.Position.Top = 100 - lineHeight- verticalMargin;                        
            overlay.OverlayParams.Position.Bottom = overlay.OverlayParams.Position.Top + lineHeight;
        }

        /// <summary>
        /// This resets the open parameters to their defaults. _overlay is not recreated, only its
        /// fields are set. It is passed by ref, so SetOSDAlignment changes the field itself even if
        /// Overlay is a value type.
        /// </summary>
        static public void InitParms (ServerParms parms)
        {
            parms._uintID = 0;
            parms._hSession = IntPtr.Zero;
            parms._open = new Open();
            parms._userName = "";
            parms._password = "";
            parms._useAuthentication = false;
            // Each nested structure records its own marshalled size before it is handed to the
            // native side.
            parms._open.OpenParms.Size = (uint)Marshal.SizeOf(typeof(MM_SERVER_OPEN));
            parms._open.OpenParms.PStatusCBKFN = null;
            parms._open.OpenParms.PStatusUserData = IntPtr.Zero;
            parms._open.OpenParms.OpenFlags = MM_SERVER_REQUEST.MM_SRV_FLAGS_USE_NEW_SESSION;
            parms._open.OpenParms.HWnd = IntPtr.Zero;
            parms._open.OpenParms.Coordinates.Left = 0;
            parms._open.OpenParms.Coordinates.Top = 0;
            // The default capture rectangle is 640 × 480, starting at the origin.
            parms._open.OpenParms.Coordinates.Right = 640;
            parms._open.OpenParms.Coordinates.Bottom = 480;
            parms._open.OpenParms.HMonitor = IntPtr.Zero;

            parms._open.OpenParms.EncodeParams.Size = (uint)Marshal.SizeOf(typeof(MM_SERVER_ENCODE));
            parms._open.OpenParms.EncodeParams.CODEC = MM_CODEC_ENCODE.CODEC_AVC;
            // Video defaults to AVC at 10 frames per second, with a key frame every 30 frames,
            // which is once every 3 seconds.
            parms._open.OpenParms.EncodeParams.FrameRate = 10;
            parms._open.OpenParms.EncodeParams.AVCParams.KeyFrameInterval = 30;
            parms._open.OpenParms.EncodeParams.AVCParams.Profile = MM_ENC_PROFILE.PROFILE_HIGH;
            parms._open.OpenParms.EncodeParams.AVCParams.TargetUsage = MM_ENC_TARGET_USAGE.TARGET_QUALITY;
            parms._open.OpenParms.EncodeParams.AVCParams.RateMethod = MM_ENC_RATE_METHOD.RATE_METHOD_VBR;
            parms._open.OpenParms.EncodeParams.AVCParams.TargetKbps = 5000;
            parms._open.OpenParms.EncodeParams.JPGParams.QFactor = 75;

            parms._open.OpenParms.RTSPParams.RTSPPortNumber = 0;
            parms._open.OpenParms.RTSPParams.BReuseSource = 1;
            // The URL, user and password pointers stay zero. The strings in _userName and
            // _password are not written into them here.
            parms._open.OpenParms.RTSPParams.PURL = IntPtr.Zero;
            parms._open.OpenParms.RTSPParams.PUserName = IntPtr.Zero;
            parms._open.OpenParms.RTSPParams.PPassword = IntPtr.Zero;

            parms._overlay.OverlayParams.Size = (uint)Marshal.SizeOf(typeof(MM_SERVER_OVERLAY));
            // The overlay text defaults to pure green, 0x00FF00.
            parms._overlay.OverlayParams.TextColor = ServerParms.RGBColor(0, 255, 0);
            parms._overlay.OverlayParams.POverlayImage = IntPtr.Zero;
            parms._overlay.OverlayParams.POverlayText = IntPtr.Zero;
            parms._overlay.OverlayParams.PTextFont = IntPtr.Zero;
            parms._overlay.OverlayText = "";
            ServerParms.SetOSDAlignment(ref parms._overlay, true);
        }
    }
}
