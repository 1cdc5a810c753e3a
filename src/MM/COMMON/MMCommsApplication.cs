/*
 * Runs an external program as a display source. Open starts it through an MMProcess wrapper, and
 * UpdateWindow shows and places its window. A short background task then re-applies the placement
 * for several seconds while the window differs from it. Release and that task share _openLock, so
 * a release waits for a running check and the task stops once the wrapper is gone. Playback and
 * the content update calls return mmStsNotSupportedError.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;

namespace MM.COMMON
{
    /// <summary>
    /// MM Application
    /// </summary>
    class MMCommsApplication : MMComms
    {
        public override IntPtr Alive()
        {
            return GetHWND();
        }

        private IntPtr GetHWND()
        {
            if (_process != null)
                return _process.GetHWND();

            return IntPtr.Zero;
        }

        public override MultiMedia.mmStatus Open(SDK.MMParameters parms)
        {
            MultiMedia.mmStatus sts = MultiMedia.mmStatus.SUCCESS;

            // A new process wrapper replaces any earlier one, which is released first.
            Release();
            _process = new MMProcess(true, ProcessWindowStyle.Normal, true);

            //resource monitor takes its placement as arguments
            if (parms.Open.URL.Contains("app_resource_monitor"))
                parms.Open.Arguments = String.Format("{0} {1} {2} {3}", parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Left,
                    parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom);

            // Load gets the argument string and the URL as the program to start. For the resource
            // monitor the arguments are the placement in the order top, left, right, bottom, e.g.
            // "0 0 800 600". On failure the wrapper is dropped, so Alive then returns IntPtr.Zero.
            if (!_process.Load(parms.Open.Arguments, parms.Open.URL, false))
                sts = MultiMedia.mmStatus.mmStsBadProcessError;

            //error
            if (sts != MultiMedia.mmStatus.SUCCESS)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Failed to Creating Application Window. Error: " + sts);
                _process = null;
            }

            return sts;
        }

        public override MultiMedia.mmStatus Play(SDK.MMParameters parms)
        {
            //not supported - handled at inject level
            return MultiMedia.mmStatus.mmStsNotSupportedError;
        }

        public override MultiMedia.mmStatus Pause(SDK.MMParameters parms)
        {
            //not supported - handled at inject level
            return MultiMedia.mmStatus.mmStsNotSupportedError;
        }

        /// <summary>
        /// Releases the wrapper but keeps the reference. Release, by contrast, also clears it and
        /// takes _openLock.
        /// </summary>
        public override MultiMedia.mmStatus Close(SDK.MMParameters parms)
        {
            //close
            if (_process != null) _process.Release();

            return MultiMedia.mmStatus.SUCCESS;
        }

        private Object _openLock = new Object();
        private MMProcess _process = null;

        /// <summary>
        /// Runs under _openLock, so it cannot interleave with a position check. It reports
        /// mmStsNotFoundError when nothing was open, and afterwards GetHWND returns IntPtr.Zero.
        /// </summary>
        public override MultiMedia.mmStatus Release()
        {
            lock (_openLock)
            {
                MultiMedia.mmStatus sts = MultiMedia.mmStatus.SUCCESS;

                if (_process != null) _process.Release();
                else sts = MultiMedia.mmStatus.mmStsNotFoundError;
                _process = null;

                return sts;
            }
        }

        /// <summary>
        /// Right and Bottom go into SetWindowPos's width and height slots, so in Placement they
        /// hold a size, not far edges; the position task compares them the same way.
        /// </summary>
        public override MultiMedia.mmStatus UpdateWindow(SDK.MMParameters parms, Boolean bfirstChild)
        {
            int show; int hwndInsertAfter = 0;

            // A hidden source is only moved and sized with the given flags; no show command or
            // foreground change is issued.
            if (parms.Window.WindowParms.ShowState == SDK.SHOWSTATE.HIDE)
            {
                //do not use SWP_SHOWWINDOW!! ... 
                SDK.MMInterop.SetWindowPos(GetHWND(), -2, parms.Window.WindowParms.Placement.Left,
                    parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Right,
                    parms.Window.WindowParms.Placement.Bottom, 0x0004 | 0x0080);

            }
            else
            {
                // Maximize and minimize map to their own show codes; every other state restores.
                switch (parms.Window.WindowParms.ShowState)
                {
                    case SDK.SHOWSTATE.MAXIMIZE:
                        show = 3;
                        break;

                    case SDK.SHOWSTATE.MINIMIZE:
                        show = 6;
                        break;

                    default:
                        show = 9; //restore - preserves orginial setting
                        break;
                }
      
                // No state yields 0 here, so ShowWindow is always called on this path.
                switch (show)
                {
                    case 0: break;
                    default: SDK.MMInterop.ShowWindow(GetHWND(), show); break;
                }

                // TopMost also brings the window to the foreground before it is placed.
                if (parms.Window.WindowParms.TopMost)
                {
                    SDK.MMInterop.SetForegroundWindow(GetHWND());
                    hwndInsertAfter = -1; //HWND_TOPMOST
                }
                else hwndInsertAfter = -2; //HWND_NOTOPMOST

                //do not use SWP_SHOWWINDOW!! ... 
                SDK.MMInterop.SetWindowPos(GetHWND(), hwndInsertAfter, 
                    parms.Window.WindowParms.Placement.Left, 
                    parms.Window.WindowParms.Placement.Top,
                    parms.Window.WindowParms.Placement.Right, 
                    parms.Window.WindowParms.Placement.Bottom, 
                    0x0040);
               

            }
            // Every update, hidden or shown, starts the position check unless one is already
            // running.
            PositionWatchDog(parms);
            return MultiMedia.mmStatus.SUCCESS;
        }
   
        //poor mans SetWindowPos 
        private Task _positioning = null;
        /// <summary>
        /// Checks the window seven times at one-second intervals, about seven seconds in all, and
        /// calls UpdateWindow again whenever the rectangle differs from Placement. A new task
        /// starts only if none exists or the last one ran to completion. UpdateWindow's own call
        /// from inside the task therefore finds it still running and does not start another.
        /// </summary>
        private void PositionWatchDog(SDK.MMParameters parms)
        {
            if (_positioning == null || _positioning.Status == TaskStatus.RanToCompletion)
            {
                _positioning = Task.Run(async () =>
                {
                    int delay = 1000;
                    int counter = 0;

                    MultiMedia.MM_RECT rect;

                    while (counter < 7)
                    {
                        counter += 1;
                        await Task.Delay(delay);

                        lock (_openLock)
                        {
                            // A released wrapper ends the task early.
                            if (_process == null) break;

                            if (SDK.MMInterop.GetWindowRect(GetHWND(), out rect))
                            {
                                // Width and height come from the rectangle: Left 100 and Right 900
                                // give width 800, which must equal Placement.Right for the window
                                // to count as placed.
                                if (rect.Left != parms.Window.WindowParms.Placement.Left
                                    || rect.Top != parms.Window.WindowParms.Placement.Top
                                    || (rect.Right - rect.Left) != parms.Window.WindowParms.Placement.Right
                                    || (rect.Bottom - rect.Top) != parms.Window.WindowParms.Placement.Bottom)
                                {
                                    UpdateWindow(parms, false);
                                }
                            }
                        }
                    }
                });
            }
        }

        public override MultiMedia.mmStatus UpdateOpen(SDK.MMParameters parms)
        {
            //not supported - handled at inject level
            return MultiMedia.mmStatus.mmStsNotSupportedError;
        }

        public override MultiMedia.mmStatus UpdateDewarp(SDK.MMParameters parms)
        {
            //not supported - handled at inject level
            return MultiMedia.mmStatus.mmStsNotSupportedError;
        }

        public override MultiMedia.mmStatus UpdateTitleText(String text)
        {
            //not supported - handled at inject level
            return MultiMedia.mmStatus.mmStsNotSupportedError;
        }

        public override MultiMedia.mmStatus UpdateOSDText(String text)
        {
            //not supported - handled at inject level
            return MultiMedia.mmStatus.mmStsNotSupportedError;
        }

        public override MultiMedia.mmStatus UpdateSource(SDK.MMParameters parms)
        {
            //not supported - handled at inject level
            return MultiMedia.mmStatus.mmStsNotSupportedError;
        }

        public override MultiMedia.mmStatus UpdateZoom(SDK.MMParameters parms)
        {
            //not supported - handled at inject level
            return MultiMedia.mmStatus.mmStsNotSupportedError;
        }

        public override MultiMedia.mmStatus UpdateAudio(SDK.MMParameters parms)
        {
            //not supported - handled at inject level
            return MultiMedia.mmStatus.mmStsNotSupportedError;
        }

        /// <summary>
        /// The handler attaches only to the current wrapper. After a failed Open or a Release this
        /// returns mmStsNotFoundError.
        /// </summary>
        public override MultiMedia.mmStatus ProcessExitEvent(EventHandler handler)
        {
            if (_process == null) return MultiMedia.mmStatus.mmStsNotFoundError;
            _process.AddProcessExitEvent(handler);
            return MultiMedia.mmStatus.SUCCESS;
        }
    }
}
