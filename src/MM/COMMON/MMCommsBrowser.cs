/*
 * Shows a web page as a display source. It prefers an external helper program when Web2Runtime
 * finds the registry value, and otherwise uses an in-process MMEdge browser. GetHWND, Close and
 * ProcessExitEvent act on the helper process when it exists and otherwise on the browser. Window
 * placement follows the same show and SetWindowPos steps as MMCommsApplication, without the
 * follow-up position task, and the other update calls return mmStsNotSupportedError.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Diagnostics;
using System.IO;

using MM.SDK;
using Microsoft.Win32;

namespace MM.COMMON
{
    /// <summary>
    /// MM Browser
    /// </summary>
    class MMCommsBrowser : MMComms
    {
        private MMEdge _browser = null;
        private MMProcess _webView = null;
        private String _url = null;
        /// <summary>
        /// The helper executable is looked up in the program's folder.
        /// </summary>
        private static String _externalExecName = "app_web_view";
        private Object _openLock = new Object();

        private IntPtr GetHWND()
        {
            if (_webView != null)
                return _webView.GetHWND();
            else if (_browser != null)
                return _browser.GetHWND();

            return IntPtr.Zero;
        }

        public override IntPtr Alive()
        {
            return GetHWND();
        }

        public override MultiMedia.mmStatus Open(SDK.MMParameters parms)
        {
            MultiMedia.mmStatus sts = MultiMedia.mmStatus.SUCCESS;

            _url = parms.Open.URL;

            if (Web2Runtime())
            {
                _webView = new MMProcess(false, ProcessWindowStyle.Normal, true);
                // The helper's command line is the URL followed by the four placement values, e.g.
                // "page 0 0 800 600", in the same left, top, width, height order used by
                // UpdateWindow.
                string cmdWebView = String.Format("{0} {1} {2} {3} {4}", _url, parms.Window.WindowParms.Placement.Left, parms.Window.WindowParms.Placement.Top,
                    parms.Window.WindowParms.Placement.Right, parms.Window.WindowParms.Placement.Bottom);

                // Credentials are appended only as a pair; if either is empty, neither is passed.
                if (!String.IsNullOrEmpty(parms.Open.UserName) && !String.IsNullOrEmpty(parms.Open.PassWord))
                    cmdWebView += String.Format(" {0} {1}", parms.Open.UserName, parms.Open.PassWord);
   
                // If the helper fails to start, _webView is cleared so the browser fallback below
                // runs. Only the browser path can return a status other than success.
                if (!_webView.Load(cmdWebView, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _externalExecName), false))
                    _webView = null;
            }

            if (_webView == null)
            {
                _browser = new MMEdge();
                sts = _browser.Open(_url);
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
        /// The helper takes precedence. With neither open the result is mmStsNotFoundError.
        /// </summary>
        public override MultiMedia.mmStatus Close(SDK.MMParameters parms)
        {
            //close
            if (_webView != null)
            { 
                _webView.Release();
                return MultiMedia.mmStatus.SUCCESS;
            }
            else if(_browser != null) 
                return _browser.Close();
            else return MultiMedia.mmStatus.mmStsNotFoundError;
        }

        /// <summary>
        /// Nothing is released here; Close is what ends the helper or the browser.
        /// </summary>
        public override MultiMedia.mmStatus Release()
        {
            return MultiMedia.mmStatus.SUCCESS;
        }

        /// <summary>
        /// Same show and placement steps as MMCommsApplication.UpdateWindow, with Right and Bottom
        /// again passed as width and height, but no follow-up position check.
        /// </summary>
        public override MultiMedia.mmStatus UpdateWindow(SDK.MMParameters parms, Boolean bfirstChild)
        {
            int show; int hwndInsertAfter = 0;

            if (parms.Window.WindowParms.ShowState == SDK.SHOWSTATE.HIDE)
            {
                //do not use SWP_SHOWWINDOW!! ... 
                SDK.MMInterop.SetWindowPos(GetHWND(), -2, parms.Window.WindowParms.Placement.Left,
                    parms.Window.WindowParms.Placement.Top, parms.Window.WindowParms.Placement.Right,
                    parms.Window.WindowParms.Placement.Bottom, 0x0004 | 0x0080);

            }
            else
            {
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

                switch (show)
                {
                    case 0: break;
                    default: SDK.MMInterop.ShowWindow(GetHWND(), show); break;
                }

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

            return MultiMedia.mmStatus.SUCCESS;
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
        /// Exit events are available only for the helper process, not for the in-process browser.
        /// </summary>
        public override MultiMedia.mmStatus ProcessExitEvent(EventHandler handler)
        {
            if (_webView == null) return MultiMedia.mmStatus.mmStsNotFoundError;
            _webView.AddProcessExitEvent(handler);
            return MultiMedia.mmStatus.SUCCESS;
        }

        /// <summary>
        /// Returns true only when the value "pv" under the fixed HKLM path exists and is non-empty.
        /// A missing key, a missing value or any exception gives false, and the key is closed in
        /// finally on every path.
        /// </summary>
        public static Boolean Web2Runtime()
        {
            RegistryKey subKey = null;
            try
            {
                subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", false);
                if (subKey != null)
                {
                    String pv = (String)subKey.GetValue("pv", null);
                    if (!String.IsNullOrEmpty(pv)) return true;
                }
            }
            catch { }
            finally
            {
                if (subKey != null) subKey.Close();
            }
            return false;
        }
    }
}
