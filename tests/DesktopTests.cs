using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DrateTec;
using Xunit;

namespace MultiMedia.Enc.Tests
{
    public class DesktopTests : EncoderTest
    {
        private static Process ShowWindow(string title)
        {
            // xmessage shows its title as its text too. Process.Start returns before the window
            // exists, hence the wait for it.
            Process window = Process.Start("xmessage", "-title " + title + " " + title);
            Until(() => Window(title));
            return window;
        }

        private static void SetTitleTemplate(string slot, string title)
        {
            // The title goes into the JSON unescaped, so test titles hold no quote or backslash.
            SetDrateTecValue(slot, "{\"ApplicationTitleText\":\"" + title + "\"}");
        }

        [Fact]
        public void AnApplicationSessionIsBoundToItsTemplatesWindowAtStartAndByTheWatchdog()
        {
            SetTitleTemplate("application1", "mm-early");
            SetTitleTemplate("application2", "mm-late");
            using (Process early = ShowWindow("mm-early"))
            {
                try
                {
                    // mm-early is shown before Start and is bound at once. mm-late does not exist
                    // yet, so its session starts with no handle.
                    Start(apps: 2);
                    Assert.Equal(Window("mm-early"), Session("Application-1")._parms._open.OpenParms.HWnd);
                    Assert.Equal(IntPtr.Zero, Session("Application-2")._parms._open.OpenParms.HWnd);

                    using (Process late = ShowWindow("mm-late"))
                    {
                        try
                        {
                            IntPtr hWnd = Window("mm-late");
                            // The watchdog sets the handle, then opens the session.
                            Until(() => Session("Application-2")._parms._open.OpenParms.HWnd == hWnd && Session("Application-2")._parms._online, 15000);
                            MMServerSession bound = Session("Application-2");
                            Assert.True(bound._parms._online);

                            // Once stopped, the encoder's watchdog re-opens nothing for another
                            // window of that title.
                            mmMethodsEnc.Stop();
                            using (Process again = Process.Start("xmessage", "-title mm-late again"))
                            {
                                // A fixed wait, because the check is that nothing happens during
                                // it.
                                Thread.Sleep(12000);
                                again.Kill();
                            }
                            Assert.False(bound._parms._online);
                        }
                        finally { late.Kill(); }
                    }
                }
                finally { early.Kill(); }
            }
        }

        [Fact]
        public void TheSettingsOfAnApplicationSessionListTheWindowTitlesAfterEmpty()
        {
            using (Process window = ShowWindow("mm-listed"))
            {
                try
                {
                    Start();
                    List<string> items = null;
                    // Set up before ShowSettings so that it is waiting when the Settings dialog
                    // opens. Clicking OK closes the dialog.
                    Task dialog = On<Settings>(s =>
                    {
                        items = Find<ListBox>(s, "listBoxApplications").Items.Cast<object>().Select(i => i.ToString()).ToList();
                        Click(s, "okButton");
                    });
                    mmMethodsEnc.ShowSettings(Session("Application-1"));
                    dialog.Wait();

                    // The list starts with "Empty", and the window titles follow it.
                    Assert.Equal("Empty", items[0]);
                    Assert.Contains("mm-listed", items.Skip(1));
                }
                finally { window.Kill(); }
            }
        }
    }
}
