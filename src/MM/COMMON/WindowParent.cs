using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MM.SDK;
using MultiMedia;

namespace MM.COMMON
{
    /// <summary>
    /// The viewer window a client session draws into. It paints the session's last status text
    /// and carries out the requests that MMSession sends to it.
    /// </summary>
    public class WindowParent : Form
    {
        /// <summary>
        /// Repaints the status text once a second while enabled; the status callback enables it.
        /// </summary>
        public System.Timers.Timer _watchDog;
        private IntPtr _hWnd;
        private MMInterface _interface = null;
        private string _sessionStatus = "";
        private readonly object _paintLock = new object();

        public WindowParent(uint argbTheme)
        {
            Text = "MultiMedia";
            // Alpha is forced to 0xFF because a Form rejects a transparent BackColor. For example,
            // 0x202020 becomes 0xFF202020.
            BackColor = Color.FromArgb(unchecked((int)(0xFF000000 | argbTheme)));
            ForeColor = Color.White;
            ClientSize = new Size(640, 480);
            _watchDog = new System.Timers.Timer(1000);
            // Elapsed runs on a pool thread, so the repaint is posted to the window's thread.
            _watchDog.Elapsed += (sender, e) => BeginInvoke(new MethodInvoker(Invalidate));
            // The handle is made here, on the window's own thread, so other threads can read it.
            _hWnd = Handle;
        }

        public IntPtr GetHWND()
        {
            return _hWnd;
        }

        public void SetInterface(MMInterface iface)
        {
            _interface = iface;
        }

        /// <summary>
        /// Called off the UI thread; the text shows at the next paint.
        /// </summary>
        public void LockPaintSessionStatus(string status)
        {
            // The status is written from other threads while OnPaint reads it.
            lock (_paintLock)
            {
                _sessionStatus = status;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string status;
            lock (_paintLock)
            {
                status = _sessionStatus;
            }
            TextRenderer.DrawText(e.Graphics, status, Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer is disposed first so that no Elapsed posts to a closing window.
            _watchDog.Dispose();
            // Closing the window also closes the session's interface.
            if (_interface != null) _interface.Close();
            _hWnd = IntPtr.Zero;
            base.OnFormClosed(e);
        }

        protected override void WndProc(ref Message m)
        {
            // The close request arrives as a message number of its own, not through WM_COPYDATA.
            if (m.Msg == (int)MMMessageBase.EC_MM_REQ_CLOSE)
            {
                Close();
                return;
            }
            if (m.Msg == (int)MMInterop.WM_COPYDATA)
            {
                // The block behind LParam is only valid during the sender's SendMessage call, so
                // it is read here before returning. dwData carries the request code.
                MMInterop.COPYDATASTRUCT cds = (MMInterop.COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(MMInterop.COPYDATASTRUCT));
                CarryOut((uint)cds.dwData, cds.lpData);
                // Returning 1 tells the sender the data was handled.
                m.Result = (IntPtr)1;
                return;
            }
            base.WndProc(ref m);
        }

        private void CarryOut(uint request, IntPtr data)
        {
            switch (request)
            {
                case (uint)MMMessageBase.EC_MM_REQ_UPDATE_MAIN_WINDOW:
                case (uint)MMMessageBase.EC_MM_REQ_UPDATE_WINDOW:
                    MM_WINDOW window = (MM_WINDOW)Marshal.PtrToStructure(data, typeof(MM_WINDOW));
                    SetBounds(window.Placement.Left, window.Placement.Top, window.Placement.Right, window.Placement.Bottom);
                    TopMost = window.TopMost;
                    FormBorderStyle = window.BorderAndTitleBar ? FormBorderStyle.Sizable : FormBorderStyle.None;
                    switch (window.ShowState)
                    {
                        // Hide leaves WindowState as it was. Every other state shows the window.
                        case SHOWSTATE.HIDE: Hide(); break;
                        case SHOWSTATE.MAXIMIZE: WindowState = FormWindowState.Maximized; break;
                        case SHOWSTATE.MINIMIZE: WindowState = FormWindowState.Minimized; break;
                        default: WindowState = FormWindowState.Normal; Show(); break;
                    }
                    break;

                case (uint)MMMessageBase.EC_MM_REQ_UPDATE_OPEN:
                    // The URL, user name and password follow the open struct, each with its NUL.
                    IntPtr text = new IntPtr(data.ToInt64() + Marshal.SizeOf(typeof(MM_CLIENT_OPEN)));
                    string url = Marshal.PtrToStringUni(text);
                    // Each string takes 2 bytes per character plus 2 for its NUL, so "abc"
                    // advances 8 bytes. This matches StringArrayToPtr's layout.
                    text = new IntPtr(text.ToInt64() + 2 * (url.Length + 1));
                    string user = Marshal.PtrToStringUni(text);
                    text = new IntPtr(text.ToInt64() + 2 * (user.Length + 1));
                    // SetInterface must have been called before an open request arrives.
                    _interface.Update(url, user, Marshal.PtrToStringUni(text));
                    break;

                // The text flags share this switch with the request codes, so their values must
                // stay distinct. The compiler rejects duplicate case labels.
                case (uint)MMSendMessage.MM_WIN_TXT_FLAG.MM_TITLE:
                    Text = Marshal.PtrToStringUni(data);
                    break;

                case (uint)MMSendMessage.MM_WIN_TXT_FLAG.MM_WT_MW:
                    LockPaintSessionStatus(Marshal.PtrToStringUni(data));
                    // WndProc runs on the window's thread, so Invalidate can be called directly.
                    Invalidate();
                    break;
            }
        }
    }
}
