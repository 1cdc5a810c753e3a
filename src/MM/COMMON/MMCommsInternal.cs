/*
 * Hosts the player window inside this process. Open starts a single-threaded-apartment thread that
 * creates a WindowParent and its MMInterface, signals back through a monitor, and then runs the
 * window's message loop until it ends. Requests are sent as messages to that window's handle,
 * using the same payload layouts as the external variant. When no status callback was supplied, a
 * static callback is installed whose user data is a GCHandle to the window. That callback logs
 * each status and, for session-opened and error statuses, updates the window's paint lock and
 * watchdog on a pool thread. Handlers from ProcessExitEvent run once when the loop ends, unless
 * Close cleared them first.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;

using MM.SDK;
using MultiMedia;

namespace MM.COMMON
{
    class MMCommsInternal : MMComms
    {
        /// <summary>
        /// The window thread started by Open; it lives as long as the window's message loop.
        /// </summary>
        protected Thread _thread = null;
        /// <summary>
        /// Monitor on which Open waits until the window thread has created the window and
        /// interface.
        /// </summary>
        private object _openLock = new object();
        /// <summary>
        /// Created on the window thread; GetHWND returns IntPtr.Zero until then.
        /// </summary>
        private WindowParent _window = null;
        /// <summary>
        /// Keeps the window reachable from the native status callback. It is allocated at most once
        /// on the window thread and freed when the message loop ends.
        /// </summary>
        private GCHandle _GCHandle;
        /// <summary>
        /// Handlers added by ProcessExitEvent, invoked once after the message loop returns and
        /// cleared by Close.
        /// </summary>
        private EventHandler _exit_early_handler = null;
        /// <summary>
        /// Static, so status callbacks from all instances pass through the marshaling step one at a
        /// time.
        /// </summary>
        static private object _statusLock = new object();

        public MMCommsInternal()
        {
        }

        private IntPtr GetHWND()
        {
            if (_window != null)
                return _window.GetHWND();
            else
                return IntPtr.Zero;
        }

        public override IntPtr Alive()
        {
            return GetHWND();
        }

        private void ThreadInternalWindow(MMParameters parms)
        {
            // Runs on the thread started by Open and returns only when the window's message loop
            // ends.
            _window = new WindowParent(parms.ARGBTheme);

            // The static callback is installed only when the caller gave none. Its user data is a
            // handle to this window, so StatusCallbackFN can find the window again.
            if (parms.Open.OpenParms.PStatusCBKFN == null)
            {
                // IsAllocated keeps a second handle from being allocated over one still held.
                if (!_GCHandle.IsAllocated)
                {
                    _GCHandle = GCHandle.Alloc(_window);
                }

                parms.Open.OpenParms.PStatusCBKFN = new MM_STATUS_CBKFN(StatusCallbackFN);
                parms.Open.OpenParms.PStatusUserData = GCHandle.ToIntPtr(_GCHandle);
            }

            // pulse for interface
            MMInterface iface = new MMInterface(parms, _window);
            _window.SetInterface(iface);

            // Open is blocked in Monitor.Wait on this lock. Pulsing only after the window and
            // interface exist means Open returns with both already set.
            lock (_openLock)
            {
                Monitor.PulseAll(_openLock);
            }

            // enters message loop
            Application.Run(_window);

            // The message loop has ended, so the window no longer needs to be reachable from
            // native callbacks.
            if (_GCHandle.IsAllocated)
            {
                _GCHandle.Free();
            }

            // notify of exit
            if (_exit_early_handler != null)
            {
                // Handlers run on the window thread, after the loop has ended and the handle has
                // been freed.
                _exit_early_handler(this, EventArgs.Empty);

                // remove all handlers..
                _exit_early_handler -= _exit_early_handler;
            }
        }

        public override mmStatus Open(MMParameters parms)
        {
            mmStatus status = mmStatus.SUCCESS;

            // The lambda captures parms, so the thread works on the caller's parameter object and
            // may fill in its status callback fields.
            _thread = new Thread(() => ThreadInternalWindow(parms));
            // The window and its message loop run on an STA thread, as Windows Forms requires.
            _thread.SetApartmentState(ApartmentState.STA);
            lock (_openLock)
            {
                // The lock is taken before Start, so the thread's PulseAll cannot happen before
                // Wait: the thread blocks on the same lock until Monitor.Wait releases it.
                _thread.Start();

                Monitor.Wait(_openLock);
            }
            // status is never changed, so Open reports SUCCESS once the thread has signalled.
            return status;
        }

        public override mmStatus Play(MMParameters parms)
        {
            // Null times become empty strings on the caller's parameters, giving two defined
            // strings after the struct.
            if (string.IsNullOrEmpty(parms.Play.StartTime))
                parms.Play.StartTime = "";

            if (string.IsNullOrEmpty(parms.Play.EndTime))
                parms.Play.EndTime = "";

            IntPtr cpData = (IntPtr)0;
            IntPtr strPtr = (IntPtr)0;

            int cpDataLen = Marshal.SizeOf(typeof(MM_CLIENT_PLAY));
            // Two bytes are allowed per character and per terminator. StartTime "00:01" with
            // EndTime "00:02" gives 2*(5+1+5+1) = 24 bytes.
            int strLen = 2 * (parms.Play.StartTime.Length + 1 + parms.Play.EndTime.Length + 1);

            try
            {
                cpData = Marshal.AllocHGlobal(cpDataLen + strLen);
                strPtr = new IntPtr(cpData.ToInt64() + cpDataLen);
                Marshal.StructureToPtr(parms.Play.PlayParms, cpData, false);
                MMInterop.StringArrayToPtr(strPtr, new string[] { parms.Play.StartTime, parms.Play.EndTime });
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MMMessageBase.EC_MM_REQ_OPEN_SEGMENT_AND_PLAY, cpData, cpDataLen + strLen);
            }
            catch { return mmStatus.ERROR_UNEXPECTED; }
            finally
            {
                if (cpData != (IntPtr)0) Marshal.FreeHGlobal(cpData);
            }

            // inform SDK of status
            return mmStatus.SUCCESS;
        }

        public override mmStatus Pause(MMParameters parms)
        {
            // No payload; only the message id and the child marker.
            MMSendMessage.SendMessage(
                parms.ChildMarker,
                GetHWND(),
                (uint)MMMessageBase.EC_MM_REQ_PAUSE,
                (IntPtr)0,
                0
                );
            return mmStatus.SUCCESS;
        }

        public override mmStatus Close(MMParameters parms)
        {
            // Handlers are cleared before the close request, so a later end of the message loop no
            // longer invokes handlers registered through ProcessExitEvent.
            _exit_early_handler -= _exit_early_handler;
            if (_window != null)
            {
                // Sent with the child marker as the first message parameter, through MMInterop
                // rather than MMSendMessage.
                MMInterop.SendMessage(
                    GetHWND(),
                    (uint)MMMessageBase.EC_MM_REQ_CLOSE,
                    (IntPtr)parms.ChildMarker,
                    (IntPtr)0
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
            // Nothing is released here, and the result is always ERROR_MISSING_HWND.
            return mmStatus.ERROR_MISSING_HWND;
        }

        public override mmStatus UpdateWindow(MMParameters parms, bool bfirstChild)
        {
            // There is no catch, so failures propagate after the finally frees the buffer.
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_WINDOW)));
            try
            {
                Marshal.StructureToPtr(parms.Window.WindowParms, buffer, false);
                // bfirstChild selects the main-window update message over the plain window update.
                if (bfirstChild)
                    MMSendMessage.SendMessage(parms.ChildMarker,
                        GetHWND(),
                        (uint)MMMessageBase.EC_MM_REQ_UPDATE_MAIN_WINDOW,
                        buffer,
                        Marshal.SizeOf(typeof(MM_WINDOW))
                    );
                else
                    MMSendMessage.SendMessage(parms.ChildMarker,
                        GetHWND(),
                        (uint)MMMessageBase.EC_MM_REQ_UPDATE_WINDOW,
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
            if (string.IsNullOrEmpty(parms.Open.URL)) parms.Open.URL = "";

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
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MMMessageBase.EC_MM_REQ_UPDATE_OPEN, cpData, cpDataLen + strLen);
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

            // Allocated before the try, so an allocation failure propagates instead of returning
            // ERROR_UNEXPECTED.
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
            // Sent to the window handle with the title flag; UpdateOSDText differs only in the
            // flag.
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

            // A fixed-size MM_CLIENT_SOURCE payload with no trailing strings.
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

            // There is no catch, so failures reach the caller; otherwise the result is SUCCESS.
            IntPtr cpData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MM_RECT)));

            try
            {
                Marshal.StructureToPtr(parms.Zoom.ZoomParms, cpData, false);
                MMSendMessage.SendMessage(parms.ChildMarker, GetHWND(), (uint)MMMessageBase.EC_MM_REQ_UPDATE_ZOOM, cpData, Marshal.SizeOf(typeof(MM_RECT)));
            }
            finally
            {
                if (cpData != (IntPtr)0) Marshal.FreeHGlobal(cpData);
            }

            return status;
        }

        public override mmStatus UpdateAudio(MMParameters parms)
        {
            // No message is sent; audio updates are reported as ERROR_UNEXPECTED.
            return mmStatus.ERROR_UNEXPECTED;
        }

        public override mmStatus ProcessExitEvent(EventHandler handler)
        {
            // Unlike the external variant, this needs no open window. Handlers can be added before
            // Open and accumulate until the loop ends or Close clears them.
            _exit_early_handler += handler;
            return mmStatus.SUCCESS;
        }

        /// <summary>
        /// Called with the native session handle, a status code, an ANSI message and the user data
        /// set in ThreadInternalWindow. Under _statusLock it only converts the message and recovers
        /// the window, then hands the work to StatusCallbackFNEx.
        /// </summary>
        static private void StatusCallbackFN(IntPtr hSession, uint status, IntPtr pMessage, IntPtr pUserData)
        {
            lock (_statusLock)
            {
                string message;
                WindowParent window = null;
                try
                {
                    message = Marshal.PtrToStringAnsi(pMessage);
                    // The user data must be a GCHandle to a WindowParent; a freed or foreign
                    // handle throws, and the call is then logged and dropped.
                    window = (WindowParent)GCHandle.FromIntPtr(pUserData).Target;
                }
                catch (Exception e)
                {
                    MMDebug.ConsoleWriteLineDbg(
                        MMDebug.DEBUG_TRACE_PRINT_LEVEL_ERROR,
                        ConsoleColor.Black,
                        String.Format("{0} StatusCallbackFN Exception caught. ", e)
                        );
                    MMDebug.ConsoleWriteLineDbg(
                        MMDebug.DEBUG_TRACE_PRINT_LEVEL_ERROR,
                        ConsoleColor.Black,
                        String.Format("StatusCallbackFN session: {0} user data: {1} handle: {2} ", hSession, pUserData, window)
                        );
                    return;
                }

                // dispatch the call in a new thread as poor code on the other end can cause a dead lock to this thread!.
                Task.Run(() => StatusCallbackFNEx(hSession, status, window, message));
            }
        }

        /// <summary>
        /// Runs on a pool thread and classifies the status by its flag bits. The first matching
        /// branch wins, so a status carrying both info and error bits is handled as info. A status
        /// with none of the checked bits is ignored.
        /// </summary>
        static private void StatusCallbackFNEx(IntPtr hSession, uint status, WindowParent window, string message)
        {
            try
            {
                string msg = "";

                // Widened to long for hex formatting; a session handle of 4096, for example,
                // prints as Session 0x1000.
                long longSession = hSession.ToInt64();

                // Success status messages
                if ((status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_INFO) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_INFO ||
                    (status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_TRACE) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_TRACE)
                {
                    // Send to Console log
                    msg = string.Format("INFO - Session 0x{0:X} Status 0x{1:X} - {2}", longSession, status, message);
                    // Only the exact session-opened status, not other info statuses, unlocks
                    // painting and enables the watchdog.
                    if (status == EMMessageBase.MM_STATUS_SESSION_OPENED)
                    {
                        // unlock / allow painting
                        window.LockPaintSessionStatus(msg);
                        window._watchDog.Enabled = true;
                    }
                    MMDebug.ConsoleWriteLineDbg(MMDebug.DEBUG_TRACE_PRINT_LEVEL_INFO, ConsoleColor.Black, msg);
                }
                // Warning status messages
                else if ((status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_WARN) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_WARN ||
                    (status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_DEBUG) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_DEBUG)
                {
                    // Send to Console log
                    msg = string.Format("WARNING - Session 0x{0:X} Status 0x{1:X} - {2}", longSession, status, message);

                    MMDebug.ConsoleWriteLineDbg(MMDebug.DEBUG_TRACE_PRINT_LEVEL_ERROR, ConsoleColor.Black, msg);
                }
                // Error status messages
                else if ((status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_ERROR) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_ERROR ||
                    (status & STATUS_MM_SERVER.MM_STATUS_MM_SRV_CRITICAL) ==
                    STATUS_MM_SERVER.MM_STATUS_MM_SRV_CRITICAL)
                {
                    // Send to Console log
                    msg = string.Format("ERROR - Session 0x{0:X} Status 0x{1:X} - {2}", longSession, status, message);

                    // Error and critical statuses also pass their text to the window's paint lock
                    // and enable the watchdog, like the session-opened case.
                    window.LockPaintSessionStatus(msg);
                    window._watchDog.Enabled = true;
                    MMDebug.ConsoleWriteLineDbg(MMDebug.DEBUG_TRACE_PRINT_LEVEL_ERROR, ConsoleColor.Black, msg);
                }
            }
            catch(Exception e)
            {
                // Any exception, including one from a null window, is logged here and goes no
                // further.
                MMDebug.ConsoleWriteLineDbg(
                    MMDebug.DEBUG_TRACE_PRINT_LEVEL_ERROR,
                    ConsoleColor.Black,
                    "{0} StatusCallbackFNEx Exception caught.", e
                    );
            }
        }
    }
}
