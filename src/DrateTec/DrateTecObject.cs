/*
 * Publishes the monitors and a configured number of applications as streaming sessions. Open
 * builds one session per monitor and then one per application, loads each stored template, opens
 * the enabled streams and starts a ten-second watchdog. GetURLs reports each session's state from
 * that same list. The dialog, overlay and privacy methods change one session's parameters, and
 * Close saves every template and closes each session. The watchdog tick and the two dialogs share
 * _dialogueLock, so at most one of them runs at a time; the tick reopens any display or
 * application session whose monitor or window handle has changed.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Newtonsoft.Json;
using MM.COMMON;

namespace DrateTec
{
    public class DrateTecObject
    {
        /// <summary>
        /// Shared by Open, GetURLs, Close and the watchdog tick. GetURLs returns this same list
        /// instance, so the entries it updates are the ones its caller reads.
        /// </summary>
        public List<MultiMedia.Enc.MM_SERVER_SESSION> _sessionList;

        /// <summary>
        /// Only stores init and prepares the timer. A System.Timers.Timer built with an interval
        /// starts disabled, and Open enables it once every session exists, so no tick runs over a
        /// half-built list.
        /// </summary>
        public DrateTecObject(MultiMedia.Enc.MM_SERVER_INIT init)
        {
            _init = init;
            _sessionList = new List<MultiMedia.Enc.MM_SERVER_SESSION>();

            // Ticks are 10000 ms apart. Each tick switches the timer off while it works and back
            // on at the end.
            _streamingWatchDog = new Timer(10000);
            _streamingWatchDog.Elapsed += new ElapsedEventHandler(MonitorsAndApplications);
        }

        /// <summary>
        /// Opens sessions on first wait for a stream request
        /// </summary>     
        public void Open()
        {

            //create sessions for all monitors
            MM.COMMON.MMMonitor mmMonitor = new MM.COMMON.MMMonitor();
            List<MM.COMMON.MMMonitor.MonitorInfo> monitorExInfo = mmMonitor.GetMonitors();

            //enumerated available applications
            List<MM.COMMON.MMWindowEnum.AppWindow> windowList = MM.COMMON.MMWindowEnum.GetWindowList();

            MMServerSession mmServerSession;
            MultiMedia.Enc.MM_SERVER_SESSION svrSession;

            // Session ids start at 101 because the counter is raised before each use: first
            // through the displays, then on through the applications. With two monitors and one
            // application the ids are 101, 102 and 103.
            uint sessionCount = 100;
            string urlTag;
            // i numbers the displays from 1 and is reset to 0 before the application loop, so both
            // display1 and application1 exist.
            int i = 0;

            //build display sessions
            foreach (MM.COMMON.MMMonitor.MonitorInfo monitorInfo in monitorExInfo)
            {
                sessionCount++; i++;

                svrSession = new MultiMedia.Enc.MM_SERVER_SESSION();
                // Every session is created with the global user name and password.
                mmServerSession = new MMServerSession(Global._userName, Global._password);

                //build session access url
                urlTag = "";
                // The tag is the optional IP prefix with a slash, then either URLID/displayN or
                // displayN. With no IP set and URLID "cam", the second monitor gets
                // "cam/display2".
                if (!String.IsNullOrEmpty(Global._ipaddress)) urlTag += Global._ipaddress + "/";
                if (!String.IsNullOrEmpty(_init.URLID)) urlTag += String.Format("{0}/display{1}", _init.URLID, i);
                else urlTag += String.Format("display{0}", i);

                // The lowercased device name is also the registry value name the template is read
                // from just below. The watchdog later finds this display's monitor by comparing
                // _urlTag with the same lowercased form.
                mmServerSession.CreateSession(sessionCount, urlTag, monitorInfo.DeviceName.ToLower(), _init.RTSPPortOffset, monitorInfo.HMonitor, IntPtr.Zero);

                //Open Template
                OpenTemplate.Open(monitorInfo.DeviceName.ToLower(), ref mmServerSession._parms);
                
                //Open Session
                if (mmServerSession._parms._streamEnabled) mmServerSession._parms._sts = mmServerSession.OpenSession();
   
                // Every display gets an entry even when its stream is disabled and OpenSession was
                // never called; _sts then keeps whatever CreateSession left in it.
                svrSession.HSession = mmServerSession; svrSession.FriendlyName = String.Format("Display-{0}", i);
                _sessionList.Add(svrSession);
            }

            //build application sessions
            i = 0;
            // Global._appCount alone decides how many application sessions exist, whether or not a
            // matching window is running.
            while (i < Global._appCount)
            {
                sessionCount++; i++;

                svrSession = new MultiMedia.Enc.MM_SERVER_SESSION();
                mmServerSession = new MMServerSession(Global._userName, Global._password);

                //build session access url
                urlTag = "";
                if (!String.IsNullOrEmpty(Global._ipaddress)) urlTag += Global._ipaddress + "/";
                if (!String.IsNullOrEmpty(_init.URLID)) urlTag += String.Format("{0}/application{1}", _init.URLID, i);
                else urlTag += String.Format("application{0}", i);

                // Application sessions get no monitor handle. Their template is read by
                // _parms._urlTag rather than by the name passed here.
                mmServerSession.CreateSession(sessionCount, urlTag, String.Format("application{0}", i), _init.RTSPPortOffset, IntPtr.Zero, IntPtr.Zero);

                //Open Template
                OpenTemplate.Open(mmServerSession._parms._urlTag, ref mmServerSession._parms);

                //set window handle of the matching application
                foreach (MM.COMMON.MMWindowEnum.AppWindow window in windowList)
                {
                    // The loop does not break, so when several windows share the title the last
                    // one in the list wins. With no match the handle stays as CreateSession set
                    // it.
                    if (window.WindowText == mmServerSession._parms._applicationTitleText)
                        mmServerSession._parms._open.OpenParms.HWnd = window.HWnd;
                }

                //Open Session
                if (mmServerSession._parms._streamEnabled) mmServerSession._parms._sts = mmServerSession.OpenSession();

                svrSession.HSession = mmServerSession; svrSession.FriendlyName = String.Format("Application-{0}", i);
                _sessionList.Add(svrSession);
            }

            // From here on MonitorsAndApplications runs on a timer thread, at the same time as
            // calls to GetURLs, the dialogs and the overlay methods.
            _streamingWatchDog.Enabled = true;
        }

        /// <summary>
        /// Returns Video URLs 
        /// </summary> 
        public List<MultiMedia.Enc.MM_SERVER_SESSION> GetURLs()
        {
            //return session list
            for (int i = 0; i < _sessionList.Count; i++)
            {
                // HSession holds the MMServerSession stored by Open; the cast fails for any other
                // object.
                MMServerSession mms = (MMServerSession)_sessionList[i].HSession;

                //wait for threaded session to timeout
                if (mms._parms._online && mms._parms._sts == 0)
                {
                    // Only sessions that are online with status 0 are waited on; all others report
                    // their current values at once. N such sessions that never get a URL delay the
                    // call by about 3 × N seconds.
                    int waitedMs = 0;
                    // Waits in steps of 100 ms, so one session blocks about 3 seconds at most.
                    while (mms._parms._url == null && waitedMs < 3000)
                    {
                        waitedMs += 100; System.Threading.Thread.Sleep(100);
                    }
                }

                // These three values are written into the shared list entries themselves, not into
                // copies.
                _sessionList[i].Active = mms._parms._online;
                _sessionList[i].URL = mms._parms._url;
                // The status is the session's last open result as an int; 0 is the value the wait
                // above treats as a started session.
                _sessionList[i].Status = (Int32)mms._parms._sts;
            }

            return _sessionList;
        }

        /// <summary>
        /// One flag serialises the dialogs and the watchdog tick: while a dialog is open the
        /// watchdog skips its work, and the reverse. It is taken in one atomic step.
        /// </summary>
        private int   _dialogueLock = 0;

        /// <summary>
        /// show about dialog (location modal from and kill switch)
        /// </summary>
        public Boolean ShowAbout(int left, int top)
        {
            Boolean restart = false;
            // CompareExchange sets the flag to 1 only if it was 0. If another dialog or a watchdog
            // tick holds it, the method returns false without showing anything.
            if (System.Threading.Interlocked.CompareExchange(ref _dialogueLock, 1, 0) != 0) return restart;

            About about = new About();
            // A value of -1 for either coordinate keeps the form's default position. For example,
            // (-1, 200) does not move the form; only two real values place it at that point.
            if (left != -1 && top != -1)
            {
                about.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                about.Location = new System.Drawing.Point(left, top);
            }
            about.ShowDialog();
            // The flag is read before Dispose; the caller gets true only when the dialog asked for
            // a restart.
            if (about.restartOnExit) restart = true;
            about.Dispose();

            // A plain write releases the flag for the next dialog or tick.
            _dialogueLock = 0;
            return restart;
        }

        /// <summary>
        /// show settings dialogue
        /// </summary>
        public Boolean ShowSettings(MMServerSession svrSession, int left, int top)
        {
            Boolean restart = false;
            // Same guard and placement rules as ShowAbout; the settings form is given the session
            // to edit.
            if (System.Threading.Interlocked.CompareExchange(ref _dialogueLock, 1, 0) != 0) return restart;

            Settings settings = new Settings(svrSession);
            if (left != -1 && top != -1)
            {
                settings.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                settings.Location = new System.Drawing.Point(left, top);
            }
            settings.ShowDialog();
            // restartedBeforeExit is read before the form is disposed.
            if (settings.restartedBeforeExit) restart = true;
            settings.Dispose();

            _dialogueLock = 0;
            return restart;
        }

        /// <summary>
        /// Draw text (assuming OSD)
        /// </summary>
        public String DrawText(MMServerSession svrSession, MultiMedia.Enc.MM_OVERLAY_TEXT overlay)
        {
            // Text and colour are stored in the session's parameters before the encoder call. They
            // therefore stay even if AddSessionText fails, and Close saves them.
            svrSession._parms._overlay.OverlayText = overlay.Text;
            svrSession._parms._overlay.OverlayParams.TextColor = overlay.Color;
            ServerParms.SetOSDAlignment(ref svrSession._parms._overlay, overlay.AlignTop);

            // The position passed is the one held in the overlay after SetOSDAlignment has run.
            MultiMedia.mmStatus sts = svrSession.AddSessionText(
                svrSession._parms._overlay.OverlayText,
                svrSession._parms._overlay.OverlayParams.Position,
                svrSession._parms._overlay.OverlayParams.TextColor);

            // A null return means success. Any other status comes back as text, "Error: " followed
            // by the status name.
            if (sts != MultiMedia.mmStatus.SUCCESS) return String.Format("Error: {0}", sts);
            return null;
        }

        /// <summary>
        /// Set Privacy Mode
        /// </summary>
        public String PrivacyMode(MMServerSession svrSession, Boolean bEnable)
        {
            // UpdatePrivacyMode takes no argument, so the flag must be in _parms before the call.
            // The flag stays set even when the call fails, and Close stores it.
            svrSession._parms._privacyMode = bEnable;
            MultiMedia.mmStatus sts = svrSession.UpdatePrivacyMode();
            if (sts != MultiMedia.mmStatus.SUCCESS) return String.Format("Error: {0}", sts);
            return null;
        }

        /// <summary>
        /// close sessions
        /// </summary>  
        public void Close()
        {
            // A closed encoder's watchdog must not re-open its sessions: once disposed, a tick
            // that is running cannot enable it again.
            _streamingWatchDog.Dispose();
            // Each session's URL is blanked before its template is saved, so templates written
            // here carry an empty URL. Saving happens before CloseSession.
            foreach (var svrSession in _sessionList)
            {
                MMServerSession mmServerSession = (MMServerSession)svrSession.HSession;

                mmServerSession._parms._url = "";
                SaveTemplate.Save(mmServerSession._parms._urlTag, mmServerSession._parms);
                mmServerSession.CloseSession();
            }
        }

        /// <summary>
        /// Automatic handling of displays - detect changed displays
        /// or unexpectedly terminated applications
        /// </summary>
        private void MonitorsAndApplications(Object source, ElapsedEventArgs e)
        {
            // A tick that finds a dialog open, or an earlier tick still running, is skipped
            // entirely.
            if (System.Threading.Interlocked.CompareExchange(ref _dialogueLock, 1, 0) != 0) return;
            // Stopping the timer keeps further ticks from queuing while sessions are closed and
            // reopened.
            _streamingWatchDog.Enabled = false;

            // Both lists are fetched lazily, at most once per tick, and only when an enabled
            // session of that kind needs them.
            List<MM.COMMON.MMWindowEnum.AppWindow> windowList = null;
            List<MM.COMMON.MMMonitor.MonitorInfo> monitorExInfo = null;

            foreach (MultiMedia.Enc.MM_SERVER_SESSION svrSession in _sessionList)
            {
                MMServerSession mmServerSession = (MMServerSession)svrSession.HSession;

                // Sessions with streaming disabled match neither branch and are left alone.
                if (mmServerSession._parms._isSessionApplication && mmServerSession._parms._streamEnabled)
                {
                    //get list of running apps
                    if (windowList == null)
                    {
                        windowList = MM.COMMON.MMWindowEnum.GetWindowList();
                    }

                    // An application session with an empty title is never reopened.
                    if (mmServerSession._parms._applicationTitleText.Length > 0)
                    { 
                        foreach (MM.COMMON.MMWindowEnum.AppWindow window in windowList)
                        {
                            //search for window text match ... change handle
                            if (window.WindowText == mmServerSession._parms._applicationTitleText && window.HWnd != mmServerSession._parms._open.OpenParms.HWnd)
                            {
                                // Only a window with the same title but a different handle
                                // triggers a restart: close, swap the handle, reopen, then stop at
                                // that first match.
                                mmServerSession.CloseSession();
                                mmServerSession._parms._open.OpenParms.HWnd = window.HWnd;
                                mmServerSession.OpenSession();
                                break;
                            }
                        }
                    }
                }
                else if (!mmServerSession._parms._isSessionApplication && mmServerSession._parms._streamEnabled)
                {
                    //get list of displays
                    if (monitorExInfo == null)
                    {
                        MM.COMMON.MMMonitor mmMonitor = new MM.COMMON.MMMonitor();
                        monitorExInfo = mmMonitor.GetMonitors();
                    }

                    foreach (MM.COMMON.MMMonitor.MonitorInfo monitorInfo in monitorExInfo)
                    {
                        //set correct monitor
                        if (mmServerSession._parms._urlTag == monitorInfo.DeviceName.ToLower() && mmServerSession._parms._open.OpenParms.HMonitor != monitorInfo.HMonitor)
                        {
                            // A display is restarted when the monitor whose lowercased device name
                            // equals its _urlTag now reports a different handle.
                            mmServerSession.CloseSession();
                            mmServerSession._parms._open.OpenParms.HMonitor = monitorInfo.HMonitor;
                            mmServerSession.OpenSession();
                            break;
                        }
                    }
                }
            }

            // The timer is re-armed before the flag is released, so the next tick comes ten
            // seconds after this point.
            _streamingWatchDog.Enabled = true;
            _dialogueLock = 0;
        }

        #region workers

        /// <summary>
        /// The tick source for MonitorsAndApplications; Close disposes it.
        /// </summary>
        private Timer _streamingWatchDog;
        /// <summary>
        /// Supplies URLID and RTSPPortOffset when Open builds each session.
        /// </summary>
        private MultiMedia.Enc.MM_SERVER_INIT _init;

        #endregion
    }
}
