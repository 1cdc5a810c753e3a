using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DrateTec;
using Microsoft.Win32;
using MM.COMMON;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiMedia.Enc.Tests
{
    /// <summary>
    /// Each test starts from a stopped encoder and no saved settings, in the folder the program
    /// runs from, and drives the dialogs the way a user does.
    /// </summary>
    public abstract class EncoderTest : IDisposable
    {
        protected EncoderTest()
        {
            mmMethodsEnc.Stop();
            // The last test's template saves may still run on their tasks.
            lock (MMRegistry._keyLock)
            using (RegistryKey key = MMRegistry.OpenBBSubKey("DrateTec"))
                foreach (string name in key.GetValueNames()) key.DeleteValue(name);
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The pointer rests in a corner, away from the windows that the tests open: under
            // Mono, windows of two threads that open under the pointer break their shared hover
            // timer, and a dialog's message loop ends with an exception.
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            Cursor.Position = new Point(screen.Right - 1, screen.Bottom - 1);
        }

        public void Dispose()
        {
            mmMethodsEnc.Stop();
        }

        protected static void Start(string user = null, string pass = null, uint apps = 1, string urlId = null)
        {
            Assert.Null(mmMethodsEnc.Start(new MM_SERVER_INIT { UserName = user, Password = pass, ApplicationCount = apps, URLID = urlId, BCreateLog = 1 }));
        }

        protected static MMServerSession Session(string friendlyName)
        {
            return (MMServerSession)mmMethodsEnc.GetSessionList().Single(s => s.FriendlyName == friendlyName).HSession;
        }

        protected static void SetDrateTecValue(string name, string value)
        {
            lock (MMRegistry._keyLock)
            using (RegistryKey key = MMRegistry.OpenBBSubKey("DrateTec")) key.SetValue(name, value);
        }

        /// <summary>
        /// The probe's first value other than its type's default, or a TimeoutException.
        /// </summary>
        protected static T Until<T>(Func<T> probe, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                try
                {
                    T value = probe();
                    if (!EqualityComparer<T>.Default.Equals(value, default(T))) return value;
                }
                catch (InvalidOperationException) { }
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }

        protected static IntPtr Window(string title)
        {
            return MMWindowEnum.GetWindowList().Where(w => w.WindowText == title).Select(w => w.HWnd).FirstOrDefault();
        }

        /// <summary>
        /// Once a form of type T shows, runs the action on that form's thread; the task ends with
        /// the action.
        /// </summary>
        protected static Task On<T>(Action<T> action) where T : Form
        {
            return Task.Run(() =>
            {
                T form = Until(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.IsHandleCreated));
                ExceptionDispatchInfo error = null;
                form.Invoke(new MethodInvoker(() =>
                {
                    try { action(form); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                }));
                if (error != null) error.Throw();
            });
        }

        protected static TControl Find<TControl>(Form form, string name) where TControl : Control
        {
            return (TControl)form.Controls.Find(name, true).Single();
        }

        protected static void Click(Form form, string name)
        {
            Find<Button>(form, name).PerformClick();
        }
    }
}
