using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using MM.COMMON;
using MM.SDK;
using MultiMedia;

namespace DrateTec
{
    /// <summary>
    ///     4K to Flash Middleware client network streaming media support class.
    /// </summary>
    internal class ManageTestURL
    {
        private static       GCHandle                   _gcHandle;
        private static       MMSession                  _session        = null;
        private static       MM_STATUS_CBKFN            _statusCallBack;                    // Must be static for persistence
        private static       MM_DATA_CBKFN              _dataCallBack;                      // Must be static for persistence
        private static       long                       _secondCounter  = 0;                // DataCallbackFN time stamp one second counter
        private static       double                     _videoDuration  = 0.0;
        private static       uint                       _videoWidth     = 0;
        private static       uint                       _videoHeight    = 0;
        private static       string                     _videoFourCC    = "unknown";
        private static       double                     _videoFPS       = 0.0;
        /// <summary>
        ///     Provides a syncronization object for the UpdateTestURL method.
        /// </summary>
        private static       object                     _lock           = new object();

        /// <summary>
        ///     Class constructor
        /// </summary>
        public ManageTestURL()
        {
            // The delegates are kept in static fields so they are not garbage collected while
            // native code still holds them as the status and data callbacks.
            _statusCallBack = StatusCallbackFN;
            _dataCallBack = DataCallbackFN;
        }

        /// <summary>
        ///     Update the specificed test URL.
        /// </summary>
        /// <param name="user">user name (optional)</param>
        /// <param name="pass">password (optional)</param>
        /// <param name="url">url of the media source</param>
        /// <returns></returns>
        public mmStatus UpdateTestURL(string user, string pass, string url)
        {
            lock (_lock)
            {
                // A new session is opened when none exists, when the old one has stopped, or when
                // it has no live window handle. Otherwise the existing session is updated in
                // place.
                if (_session is null || _session._SessionState == STATE.STOPPED || _session.Alive() == IntPtr.Zero)
                {
                    // The old pinned handle is freed; its session has stopped or lost its window.
                    if (_gcHandle.IsAllocated) _gcHandle.Free();
                    _session = new MMSession(1);
                    // The pinned handle is passed to native code as the status user data so the
                    // callbacks can get the managed session back through GCHandle.FromIntPtr.
                    _gcHandle = GCHandle.Alloc(_session);
                    _session._Parms.Open.UserName = user;                  // user name if required
                    _session._Parms.Open.PassWord = pass;                  // password if required
                    _session._Parms.Open.URL = url;                        // camera url we want, user parameters
                    // The ID is only a fixed test value.
                    _session._Parms.uintID = 101;                          // Just for testing
                    _session._Parms.Open.OpenParms.BNetTCP = 0;            // use TCP protocol
                    _session._Parms.Open.OpenParms.CacheVideo = 0;         // disable caching default
                    _session._Parms.Window.WindowParms.BorderAndTitleBar = true;
                    _session._Parms.Open.OpenParms.PStatusCBKFN = _statusCallBack;
                    _session._Parms.Open.OpenParms.PStatusUserData = GCHandle.ToIntPtr(_gcHandle);
                    _session._Parms.Open.OpenParms.PDataCBKFN = _dataCallBack;
                    _session._Parms.Open.OpenParms.PDataUserData = GCHandle.ToIntPtr(_gcHandle);

                    return _session.Open(CONTEXT.INTERNAL, MM_INPUT_TYPE.MM_STREAM);
                }
                else
                {
                    _session._Parms.Open.UserName = user;                  // user name if required
                    _session._Parms.Open.PassWord = pass;                  // password if required
                    _session._Parms.Open.URL = url;                        // camera url we want, user parameters

                    // Only the credentials and URL change on update. All other open parameters
                    // keep their first values.
                    return _session.UpdateSession();
                }
            }
        }

        /// <summary>
        ///     MM demuxed data callback handler.
        /// </summary>
        /// <param name="hSession"></param>
        /// <param name="pMediaSample"></param>
        /// <param name="pUserData"></param>
        /// <returns>mmStatus.SUCCESS</returns>
        private mmStatus DataCallbackFN(IntPtr hSession, IntPtr pMediaSample, IntPtr pUserData)
        {
            try
            {
                MMSession session      = (MMSession)GCHandle.FromIntPtr(pUserData).Target;
                MM_DATA   mediaSample = (MM_DATA)Marshal.PtrToStructure(pMediaSample, typeof(MM_DATA));

                // The sample struct is marshalled before handing off because the pointer may not
                // outlive this call.
                Task.Run(() => DataCallbackFNEx(session, mediaSample));
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBGSyslogLevel.LOG_INFO, ConsoleColor.Black, "{0} Exception caught.", ex);
            }

            return mmStatus.SUCCESS;
        }

        private void DataCallbackFNEx(MMSession session, MM_DATA mediaSample)
        {
            try
            {
                // Subtracting 0.5 before Convert.ToInt64 rounds the time stamp down to its second
                // in most cases. For example, 3.7 gives 3.2, which becomes 3. The log line is
                // written only when that second changes.
                long secondTime = Convert.ToInt64(mediaSample.TimeStamp - 0.5);
                if (secondTime != _secondCounter)
                {
                    _secondCounter = secondTime;
                    MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBGSyslogLevel.LOG_INFO, ConsoleColor.Black, $"Media source sample time stamp second {_secondCounter} of {_videoDuration}");
                }
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBGSyslogLevel.LOG_INFO, ConsoleColor.Black, "{0} Exception caught.", ex);
            }
        }

        /// <summary>
        ///     MM 4K to Flash Middleware status callback handler, gets generated from an internal thread.
        /// </summary>
        /// <param name="hSession">session handle</param>
        /// <param name="status">status</param>
        /// <param name="pMessage">pointer to status message.  String must be marshalled using Marshal.PtrToStringAnsi. Message is valid only during the callback.</param>
        /// <param name="pUserData"></param>
        /// <returns></returns>
        private void StatusCallbackFN(IntPtr hSession, uint status, IntPtr pMessage, IntPtr pUserData)
        {
            try
            {
                // The message is copied into a managed string here because the pointer is valid
                // only during the callback. The worker task must only see the copy.
                string message = Marshal.PtrToStringAnsi(pMessage);
                MMSession session = (MMSession)GCHandle.FromIntPtr(pUserData).Target;

                // The work is handed to the thread pool so the native callback thread returns at
                // once.
                Task.Run(() => StatusCallbackFNEx(hSession, status, session, message));
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBGSyslogLevel.LOG_INFO, ConsoleColor.Black, "{0} Exception caught.", ex);
            }
        }

        private void StatusCallbackFNEx(IntPtr hSession, uint status, MMSession session, string message)
        {
            try
            {
                string txt = "";

                // A status has to match every bit of a mask. Tests run as info, then warning, then
                // error, so a status that fits several masks takes the first branch.
                if ((status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_INFO) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_INFO ||
                    (status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_TRACE) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_TRACE)
                {   // info
                    txt = string.Format("INFO - Session 0x{0:X} Status 0x{1:X} - {2}", hSession, status, message);
                    // The session's own parameters tell whether the window has a border and title
                    // bar. Without them the window is neither resized nor retitled.
                    if (status == 0x1400000B && session._Parms.Window.WindowParms.BorderAndTitleBar)
                    {
                        var title = $"{session._Parms.Open.URL}";
                        GetVideoParms(message);
                        // Width and height keep their previous values when the message lacks them.
                        // A zero value skips resizing.
                        if (_videoWidth != 0 && _videoHeight != 0)
                        {
                            title += $" - {_videoFourCC} - {_videoWidth}x{_videoHeight}";
                            if(_videoFPS > 0.0) title += $" - {_videoFPS} FPS";
                            // Resize using client and window geomitry
                            if (MMInterop.GetWindowRect(session.Alive(), out MM_RECT winRect))
                            {
                                if (MMInterop.GetClientRect(session.Alive(), out MM_RECT clientRect))
                                {
                                    // x is one side border: (window width - client width) / 2. For
                                    // example, 816 and 800 give 8. y is the total non-client
                                    // height minus one border. For example, 639 - 600 = 39, less
                                    // 8, gives 31.
                                    int x = (winRect.Right - winRect.Left - clientRect.Right) / 2;
                                    int y = (winRect.Bottom - winRect.Top - clientRect.Bottom) - x;
                                    session._Parms.Window.WindowParms.Placement.Top = winRect.Top;
                                    session._Parms.Window.WindowParms.Placement.Left = winRect.Left;
                                    // Right and Bottom, the window's width and height, are set to
                                    // the video size plus both side borders, and plus the title bar
                                    // and both borders, so the client area matches the video.
                                    session._Parms.Window.WindowParms.Placement.Right = (int)_videoWidth + 2 * x;
                                    session._Parms.Window.WindowParms.Placement.Bottom = (int)_videoHeight + y + x;
                                    session.UpdateWindow();
                                }
                            }
                        }
                        session.SetWindowTitleText(title);
                    } 
                    else if (status == 0x14000011)
                    {
                        txt = string.Format("INFO - Session 0x{0:X} Status 0x{1:X} - {2}", hSession, status, message);
                        MMSendMessage.SendWindowText(session.Alive(), txt, MMSendMessage.MM_WIN_TXT_FLAG.MM_WT_MW);
                    }
                }
                else if ((status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_WARN) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_WARN ||
                    (status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_DEBUG) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_DEBUG)
                {   // warning
                    txt = string.Format("WARNING - Session 0x{0:X} Status 0x{1:X} - {2}", hSession, status, message);
                }
                else if ((status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_ERROR) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_ERROR ||
                    (status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_CRITICAL) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_CRITICAL)
                {   // error
                    // This status logs an empty line, since txt is never set on this path.
                    if (status == 0x11000011)
                    {   // Session terminated by the SDK, release resources
                        // The close takes the same lock as UpdateTestURL, so it cannot interleave
                        // with an open or update of the session.
                        lock (_lock)
                        {
                            session.Close();
                        }
                    }
                    else
                    {
                        txt = string.Format("ERROR - Session 0x{0:X} Status 0x{1:X} - {2}", hSession, status, message);
                        MMSendMessage.SendWindowText(session.Alive(), txt, MMSendMessage.MM_WIN_TXT_FLAG.MM_WT_MW);
                    }
                }

                MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBGSyslogLevel.LOG_INFO, ConsoleColor.Black, txt);
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg((int)MMDebug.DBGSyslogLevel.LOG_INFO, ConsoleColor.Black, "{0} Exception caught.", ex);
            }
        }

    /// <summary>
        /// Media source on line status messaage is in the form of "key1=value key2=value key3=value key4=value etc."
        /// </summary>
        /// <param name="arguments"></param>
        private static void GetVideoParms(string arguments)
        {
            var videoParms = new Dictionary<string, string>();
            // The message is split on single spaces. Empty tokens and tokens without '=' are
            // skipped by the length check.
            var keyValues    = arguments.Split(new string[] { " " }, StringSplitOptions.None);

            foreach (var keyValue in keyValues)
            {
                var pair = keyValue.Split('=');
                // Only the text between the first and second '=' is kept as the value. A repeated
                // key makes Add throw, and the caller's catch logs it.
                if (pair.Length > 1) videoParms.Add(pair[0], pair[1]);
            }

            var i = 0;
            // Values.ElementAt(i) is paired with the i-th key, which relies on Keys and Values
            // enumerating in the same order. i must advance for every key, matched or not.
            foreach (string key in videoParms.Keys)
            {
                if (key == "duration")
                {
                    // Values that fail to parse leave the earlier stored value unchanged.
                    if (double.TryParse(videoParms.Values.ElementAt(i), out double value))
                        _videoDuration = value;
                }
                else if (key == "width")
                {
                    if (uint.TryParse(videoParms.Values.ElementAt(i), out uint value))
                        _videoWidth = value;
                }
                else if (key == "height")
                {
                    if (uint.TryParse(videoParms.Values.ElementAt(i), out uint value))
                        _videoHeight = value;
                }
                else if (key == "framerate")
                {
                    if (double.TryParse(videoParms.Values.ElementAt(i), out double value))
                        _videoFPS = value;
                }
                else if (key == "fourcc")
                {
                    _videoFourCC = videoParms.Values.ElementAt(i);
                    // Two known numeric codes are replaced by readable names. Any other value is
                    // shown as received.
                    if (_videoFourCC == "1734701162") _videoFourCC = "MJPEG"; else if (_videoFourCC == "828601953") _videoFourCC = "AVC1";
                }

                i++;
            }
        }
    }
}
