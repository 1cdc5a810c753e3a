/*
 * Shows a WebBrowser in a new form on its own STA thread, which then runs that form's message
 * loop. Open blocks until the thread has built the form or failed, and returns which. _form and
 * _hWnd are shared across threads: Close posts the close to the form's own thread, and _hWnd drops
 * back to zero when the loop ends.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using MultiMedia;

namespace MM.COMMON
{
    /// <summary>
    /// The embedded browser: a window of its own, on its own thread, showing one URL.
    /// </summary>
    public class MMEdge
    {
        private Form _form = null;
        private IntPtr _hWnd = IntPtr.Zero;

        public mmStatus Open(string url)
        {
            object ready = new object();
            Thread thread = new Thread(() =>
            {
                Form form = new Form();
                try
                {
                    WebBrowser browser = new WebBrowser();
                    browser.Dock = DockStyle.Fill;
                    form.Controls.Add(browser);
                    browser.Navigate(url);
                    // Reading Handle creates the window here, so it belongs to this thread's
                    // message loop.
                    _hWnd = form.Handle;
                }
                catch
                {
                    form = null;
                }
                lock (ready)
                {
                    _form = form;
                    Monitor.PulseAll(ready);
                }
                if (form != null) Application.Run(form);
                _hWnd = IntPtr.Zero;
            });
            // WebBrowser is an ActiveX control and needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            // The lock is held before Start, so the worker cannot pulse before Wait, which
            // releases the lock while waiting.
            lock (ready)
            {
                thread.Start();
                Monitor.Wait(ready);
            }
            return _form != null ? mmStatus.SUCCESS : mmStatus.mmStsNotSupportedError;
        }

        public mmStatus Close()
        {
            // After a Close, or a failed Open, this reports not found.
            if (_form == null) return mmStatus.mmStsNotFoundError;
            _form.BeginInvoke(new MethodInvoker(_form.Close));
            _form = null;
            return mmStatus.SUCCESS;
        }

        public IntPtr GetHWND()
        {
            return _hWnd;
        }
    }
}
