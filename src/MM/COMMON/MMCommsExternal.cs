/*
 * Runs the player as a separate client executable and drives it by window messages. Open builds a
 * command line from MMParameters, starts the executable through MMProcess and keeps that process
 * object. Every later request is sent as a message to the window handle that the process reports.
 * Payloads for play, open, window, dewarp, source and zoom updates are copied into unmanaged
 * memory as a struct, with play and open followed by their strings, and each block is freed as
 * soon as the send returns. GetHWND gives IntPtr.Zero while no process object is held, so Open has
 * to succeed before messages can reach a window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using MM.SDK;
using MultiMedia;

namespace MM.COMMON
{
    class MMCommsExternal : MMComms
    {
        /// <summary>
        /// Set by Open and set back to null only when loading fails. Release leaves the object in
        /// place, so GetHWND still asks it for a handle afterwards.
        /// </summary>
        private MMProcess _process = null;
        /// <summary>
        /// File name of the client, combined with the application base directory in Open.
        /// </summary>
        static private string _externalExecName = "app_decode_client";

        public MMCommsExternal()
        {
        }

        /// <summary>
        /// Handle of the client's window, or IntPtr.Zero while no process object is held. Every
        /// send in this class targets this handle.
        /// </summary>
        private IntPtr GetHWND()
        {
            if (_process != null)
                return _process.GetHWND();
            else
                return IntPtr.Zero;
        }

        /// <summary>
        /// A non-zero result means a process object is held and reported a window.
        /// </summary>
        public override IntPtr Alive()
        {
            return GetHWND();
        }

        public override mmStatus Open(MMParameters parms)
        {
            mmStatus status = mmStatus.SUCCESS;

            // A new process object is created on every Open; an earlier one held in _process is
            // released first.
            Release();
            _process = new MMProcess(
                false,
                ProcessWindowStyle.Normal,
                true
                );

            // Starts from the shared command line with dewarp switches enabled. Credentials are
            // then appended as quoted values, so spaces or quotes in them stay inside one
            // argument.
            string cmdline = ParmsToCmdline(parms, true);

            if (!string.IsNullOrEmpty(parms.Open.UserName))
                cmdline += " -user=" + QuoteArgument(parms.Open.UserName);

            if (!string.IsNullOrEmpty(parms.Open.PassWord))
                cmdline += " -pass=" + QuoteArgument(parms.Open.PassWord);

            // The reserved switch is written only when the value differs from 1: Reserved 3
            // appends -reserved=3, while Reserved 1 appends nothing.
            if (parms.Open.Reserved != 1)
                cmdline += " -reserved=" + parms.Open.Reserved;

            // The client executable is resolved against the program's folder, whatever the current
            // working directory.
            if (!_process.Load(
                cmdline,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _externalExecName),
                false
                ))
            {
                // A failed load is reported as no response from the process. The debug line below
                // is then written and _process cleared, so later calls see no process.
                status = EMMessageBase.EC_MM_ERROR_NO_RESPONSE_FROM_PROC;
            }

            if (status != mmStatus.SUCCESS)
            {
                MMDebug.ConsoleWriteLineDbg(
                    MMDebug.DEBUG_TRACE_PRINT_LEVEL_ERROR,
                    ConsoleColor.Black,
                    "Failed to Creating External Window. Error: " + status);
                _process = null;
            }

            return status;
        }

        public override mmStatus Play(MMParameters parms)
        {
            // Null start and end times are replaced with empty strings in the caller's parameters.
            // This keeps both lengths below defined and always sends two strings.
            if (string.IsNullOrEmpty(parms.Play.StartTime))
                parms.Play.StartTime = "";

            if (string.IsNullOrEmpty(parms.Play.EndTime))
                parms.Play.EndTime = "";

            IntPtr cpData = (IntPtr)0;
            IntPtr strPtr = (IntPtr)0;

            int cpDataLen = Marshal.SizeOf(typeof(MM_CLIENT_PLAY));
            // The block holds the MM_CLIENT_PLAY struct followed by both strings, allowing two
            // bytes per character plus a terminator each. StartTime "12" with EndTime "" gives
            // 2*(2+1+0+1) = 8 bytes after the struct.
            int strLen = 2 * (parms.Play.StartTime.Length + 1 + parms.Play.EndTime.Length + 1);

            try
            {
                cpData = Marshal.AllocHGlobal(cpDataLen + strLen);
                // The strings start right after the struct inside the same allocation, and the
                // length sent below covers struct and strings together.
                strPtr = new IntPtr(cpData.ToInt64() + cpDataLen);
                Marshal.StructureToPtr(parms.Play.PlayParms, cpData, false);
                MMInterop.StringArrayToPtr(strPtr, new string[] { parms.Play.StartTime, parms.Play.EndTime });
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MMMessageBase.EC_MM_REQ_OPEN_SEGMENT_AND_PLAY, cpData, cpDataLen + strLen);
            }
            catch { return mmStatus.ERROR_UNEXPECTED; }
            finally
            {
                // A failure while packing or sending is reported as ERROR_UNEXPECTED.
                if (cpData != (IntPtr)0) Marshal.FreeHGlobal(cpData);
            }

            // inform SDK of status
            return mmStatus.SUCCESS;
        }

        public override mmStatus Pause(MMParameters parms)
        {
            // Pause carries no payload, only the child marker and the message id.
            MMSendMessage.SendMessage(
                parms.ChildMarker,
                GetHWND(),
                (uint) MMMessageBase.EC_MM_REQ_PAUSE,
                (IntPtr) 0,
                0
                );
            return mmStatus.SUCCESS;
        }

        public override mmStatus Close(MMParameters parms)
        {
            // Close goes through MMInterop.SendMessage with the child marker as the first message
            // parameter, unlike the other requests. The process object itself is not released
            // here.
            if (_process != null)
            {
                MMInterop.SendMessage(
                    GetHWND(),
                    (uint) MMMessageBase.EC_MM_REQ_CLOSE,
                    (IntPtr)parms.ChildMarker,
                    (IntPtr) 0
                    );
            }
            else
            {
                return mmStatus.ERROR_MISSING_HWND;
            }

            return mmStatus.SUCCESS;
        }

        public override mmStatus Release()
        {
            // Returns ERROR_MISSING_HWND when nothing was opened. Open calls this first and
            // ignores that result.
            if (_process != null)
                _process.Release(false);
            else
                return mmStatus.ERROR_MISSING_HWND;

            return mmStatus.SUCCESS;
        }

        public override mmStatus UpdateWindow(MMParameters parms, bool bfirstChild)
        {
            // There is no catch, so a failure while marshaling or sending propagates to the
            // caller, while the finally still frees the buffer.
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_WINDOW)));
            try
            {
                Marshal.StructureToPtr(parms.Window.WindowParms, buffer, false);
                // The first child gets the main-window update message; any other child gets the
                // plain window update.
                if (bfirstChild)
                    MMSendMessage.SendMessage(parms.ChildMarker,
                        GetHWND(),
                        (uint) MMMessageBase.EC_MM_REQ_UPDATE_MAIN_WINDOW,
                        buffer,
                        Marshal.SizeOf(typeof(MM_WINDOW))
                    );
                else
                    MMSendMessage.SendMessage(parms.ChildMarker,
                        GetHWND(),
                        (uint) MMMessageBase.EC_MM_REQ_UPDATE_WINDOW,
                        buffer,
                        Marshal.SizeOf(typeof(MM_WINDOW))
                    );
            }
            finally
            {
                if (buffer != (IntPtr)0) Marshal.FreeHGlobal(buffer);
            }

            return mmStatus.SUCCESS;
        }

        public override mmStatus UpdateOpen(MMParameters parms)
        {
            // ensure no nulls are passed as strings
            if (string.IsNullOrEmpty(parms.Open.UserName)) parms.Open.UserName = "";
            if (string.IsNullOrEmpty(parms.Open.PassWord)) parms.Open.PassWord = "";
            if (string.IsNullOrEmpty(parms.Open.URL))      parms.Open.URL = "";

            mmStatus status = mmStatus.SUCCESS;

            IntPtr cpData = (IntPtr)0;
            IntPtr strPtr = (IntPtr)0;

            int cpDataLen = Marshal.SizeOf(typeof(MM_CLIENT_OPEN));
            int strLen = 2 * (parms.Open.URL.Length + 1 + parms.Open.UserName.Length + 1 + parms.Open.PassWord.Length + 1);

            try
            {
                cpData = Marshal.AllocHGlobal(cpDataLen + strLen);
                strPtr = new IntPtr(cpData.ToInt64() + cpDataLen);
                Marshal.StructureToPtr(parms.Open.OpenParms, cpData, false);
                MMInterop.StringArrayToPtr(strPtr, new string[] { parms.Open.URL, parms.Open.UserName, parms.Open.PassWord });
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint) MMMessageBase.EC_MM_REQ_UPDATE_OPEN, cpData, cpDataLen + strLen);
            }
            catch { status = mmStatus.ERROR_UNEXPECTED; }
            finally
            {
                if (cpData != (IntPtr)0) Marshal.FreeHGlobal(cpData);
            }

            return status;
        }

        public override mmStatus UpdateDewarp(MMParameters parms)
        {
            mmStatus status = mmStatus.SUCCESS;

            // A fixed-size payload with no trailing strings. The allocation happens outside the
            // try, so an allocation failure propagates instead of becoming ERROR_UNEXPECTED.
            IntPtr cpData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_CLIENT_DEWARP)));

            try
            {
                Marshal.StructureToPtr(parms.Dewarp.DewarpParms, cpData, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint) MMMessageBase.EC_MM_REQ_UPDATE_DEWARP, cpData, Marshal.SizeOf(typeof(MM_CLIENT_DEWARP)));
            }
            catch { status = mmStatus.ERROR_UNEXPECTED; }
            finally
            {
                if (cpData != (IntPtr)0) Marshal.FreeHGlobal(cpData);
            }

            return status;
        }

        public override mmStatus UpdateTitleText(string text)
        {
            // The title and the on-screen text share one send routine and differ only in the flag.
            MMSendMessage.SendWindowText(GetHWND(), text, MMSendMessage.MM_WIN_TXT_FLAG.MM_TITLE);
            return mmStatus.SUCCESS;
        }

        public override mmStatus UpdateOSDText(string text)
        {
            MMSendMessage.SendWindowText(GetHWND(), text, MMSendMessage.MM_WIN_TXT_FLAG.MM_OSD);
            return mmStatus.SUCCESS;
        }

        public override mmStatus UpdateSource(MMParameters parms)
        {
            mmStatus status = mmStatus.SUCCESS;

            // Same fixed-size pattern as UpdateDewarp, with the MM_CLIENT_SOURCE struct.
            IntPtr cpData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_CLIENT_SOURCE)));

            try
            {
                Marshal.StructureToPtr(parms.Source.SourceParms, cpData, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint) MMMessageBase.EC_MM_REQ_UPDATE_SOURCE, cpData, Marshal.SizeOf(typeof(MM_CLIENT_SOURCE)));
            }
            catch { status = mmStatus.ERROR_UNEXPECTED; }
            finally
            {
                if (cpData != (IntPtr)0) Marshal.FreeHGlobal(cpData);
            }

            return status;
        }

        public override mmStatus UpdateZoom(MMParameters parms)
        {
            mmStatus status = mmStatus.SUCCESS;

            // Unlike dewarp and source updates there is no catch, so marshaling or send failures
            // reach the caller; otherwise the result is SUCCESS.
            IntPtr cpData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_RECT)));

            try
            {
                Marshal.StructureToPtr(parms.Zoom.ZoomParms, cpData, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint) MMMessageBase.EC_MM_REQ_UPDATE_ZOOM, cpData, Marshal.SizeOf(typeof(MM_RECT)));
            }
            finally
            {
                if (cpData != (IntPtr)0) Marshal.FreeHGlobal(cpData);
            }

            return status;
        }

        public override mmStatus UpdateAudio(MMParameters parms)
        {
            // Nothing is sent; audio updates always report ERROR_UNEXPECTED in this class.
            return mmStatus.ERROR_UNEXPECTED;
        }

        public override mmStatus ProcessExitEvent(EventHandler handler)
        {
            // The handler is registered on the process object, so it can only be attached after a
            // successful Open.
            if (_process == null)
                return mmStatus.ERROR_MISSING_HWND;

            _process.AddProcessExitEvent(handler);

            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// A value as one quoted argument, so spaces or quotes in it cannot split it or add a
        /// switch: backslashes before a quote are doubled and the quote is escaped.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // The first replacement doubles backslashes that precede a quote and escapes the
            // quote. The second doubles trailing backslashes so the closing quote stays unescaped.
            // For example, C:\dir\ becomes "C:\dir\\" and a"b becomes "a\"b".
            return "\"" + Regex.Replace(Regex.Replace(value, "(\\\\*)\"", "$1$1\\\""), "(\\\\+)$", "$1$1") + "\"";
        }

        public static string ParmsToCmdline(MMParameters parms, bool addDewarp)
        {
            string cmdline = "-url=" + Uri.EscapeDataString(parms.Open.URL.TrimStart('\"').TrimEnd('\"'));
            cmdline += " -x=" + parms.Window.WindowParms.Placement.Left;
            cmdline += " -y=" + parms.Window.WindowParms.Placement.Top;
            // The placement rectangle's Right and Bottom values are passed as they stand, as -w
            // and -h.
            cmdline += " -w=" + parms.Window.WindowParms.Placement.Right;
            cmdline += " -h=" + parms.Window.WindowParms.Placement.Bottom;
            cmdline += " -cache_video=" + parms.Open.OpenParms.CacheVideo;
            // Converted with Convert.ToUInt32, so a negative value throws OverflowException out of
            // this method.
            cmdline += " -speed=" + Convert.ToUInt32(parms.Play.PlayParms.Speed);
            cmdline += " -repeat=" + parms.Open.OpenParms.BRepeat;
            cmdline += " -net_tcp=" + parms.Open.OpenParms.BNetTCP;
            cmdline += " -reverse=" + parms.Play.PlayParms.BReverse;
            cmdline += " -borders=" + Convert.ToUInt32(parms.Window.WindowParms.BorderAndTitleBar);
            cmdline += " -window=" + Convert.ToUInt32(parms.Window.WindowParms.ShowState);
            cmdline += " -aspect_ratio=" + parms.Source.SourceParms.BEnforceAR;
            cmdline += " -argb=" + parms.ARGBTheme;
            cmdline += " -timeout=" + parms.TimeoutMS;

            // Start and end times appear only when non-empty; a null EndTime, for example, adds no
            // -end_time switch.
            if (!string.IsNullOrEmpty(parms.Play.StartTime))
            {
                cmdline += " -start_time=" + parms.Play.StartTime;
            }

            if (!string.IsNullOrEmpty(parms.Play.EndTime))
            {
                cmdline += " -end_time=" + parms.Play.EndTime;
            }

            if (!string.IsNullOrEmpty(parms.Logpath))
            {
                // The log path is wrapped in quotes so that a path with spaces stays one argument.
                cmdline += " -logpath=\"" + parms.Logpath + "\"";
            }

            // avoid dewarping excess cameras..
            if (parms.Dewarp.DewarpParms.BSessionEnabled == 1 && addDewarp == true)
            {
                // Dewarp switches are written only when the session flag is exactly 1 and the
                // caller asks for them; Open always asks.
                cmdline += " -se=" + parms.Dewarp.DewarpParms.BSessionEnabled;
                cmdline += " -pf=" + parms.Dewarp.DewarpParms.PanoFactor;
                cmdline += " -fov=" + parms.Dewarp.DewarpParms.FOV;
                cmdline += " -xa=" + parms.Dewarp.DewarpParms.XAngle;
                cmdline += " -xab=" + parms.Dewarp.DewarpParms.XAngleB;
                cmdline += " -ya=" + parms.Dewarp.DewarpParms.YAngle;
                cmdline += " -hv=" + parms.Dewarp.DewarpParms.BHorViewMode;
                cmdline += " -fovr=" + parms.Dewarp.DewarpParms.FOVRot;
                cmdline += " -xc=" + parms.Dewarp.DewarpParms.XCenter;
                cmdline += " -yc=" + parms.Dewarp.DewarpParms.YCenter;
                cmdline += " -ra=" + parms.Dewarp.DewarpParms.Radius;
                cmdline += " -hs=" + parms.Dewarp.DewarpParms.HStretch;
            }

            // Zoom switches appear only when the zoom rectangle's right or bottom edge is
            // positive, so an all-zero rectangle adds none.
            if (parms.Zoom.ZoomParms.Right > 0 || parms.Zoom.ZoomParms.Bottom > 0)
            {
                cmdline += " -zt=" + parms.Zoom.ZoomParms.Top;
                cmdline += " -zl=" + parms.Zoom.ZoomParms.Left;
                cmdline += " -zr=" + parms.Zoom.ZoomParms.Right;
                cmdline += " -zb=" + parms.Zoom.ZoomParms.Bottom;
            }

            // -top is a bare flag with no value.
            if (parms.Window.WindowParms.TopMost) cmdline += " -top";

            return cmdline;
        }
    }
}
