/*
 * Checks viewer sessions: the settings dialog's test-URL viewer, viewers opened in the internal,
 * application and external contexts, and the command line built for the decode client. Log checks
 * point the console at a synchronized StringWriter, poll its text with Until, and restore the
 * console afterwards. Process checks read /proc for the launched program's arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using DrateTec;
using MM.COMMON;
using MM.SDK;
using MultiMedia;
using Xunit;

namespace MultiMedia.Enc.Tests
{
    public class ViewerTests : EncoderTest
    {
        private static MMSession TestSession()
        {
            // Reads the private static field through reflection to reach the viewer that the
            // test-URL button opened. The field is null until a viewer exists, which the Until
            // call below relies on.
            return (MMSession)typeof(ManageTestURL).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static string ProcessArguments(string procFolder)
        {
            // Reads /proc/<pid>/cmdline, whose arguments are separated by NUL characters. A
            // process that has exited or cannot be read gives an empty string, so the scan can go
            // on.
            try { return File.ReadAllText(Path.Combine(procFolder, "cmdline")); }
            catch (IOException) { return ""; }
            catch (UnauthorizedAccessException) { return ""; }
        }

        /// <summary>
        /// The console's text so far, read under the lock that its writers take.
        /// </summary>
        private static Func<string> CaptureLog()
        {
            StringWriter log = new StringWriter();
            TextWriter writer = TextWriter.Synchronized(log);
            Console.SetOut(writer);
            return () => { lock (writer) return log.ToString(); };
        }

        [Fact]
        public void TestUrlOpensOneViewerThatLogsTheStreamAndStopsWhenClosed()
        {
            TextWriter console = Console.Out;
            Func<string> log = CaptureLog();
            try
            {
                Start();
                MMSession viewer = null, second = null;
                int viewers = 0;
                // The dialog is driven from a task because ShowSettings below blocks this thread.
                // The finally clicks OK so the settings form closes and ShowSettings returns even
                // when a check fails.
                Task run = Task.Run(() =>
                {
                    try
                    {
                        On<Settings>(s => Click(s, "TestURLbutton")).Wait();
                        viewer = Until(TestSession);
                        Assert.NotEqual(IntPtr.Zero, viewer.Alive());
                        Until(() => log().Contains("- width=640 height=480 fourcc=828601953 framerate=10 duration=0"));
                        Until(() => log().Contains("Media source sample time stamp second 1 of 0"));

                        // A second click while the viewer is open must reuse it: the field keeps
                        // the same session and only one viewer window exists.
                        On<Settings>(s => Click(s, "TestURLbutton")).Wait();
                        second = TestSession();
                        viewers = Application.OpenForms.OfType<WindowParent>().Count();

                        WindowParent window = Application.OpenForms.OfType<WindowParent>().Single();
                        // Close is invoked on the window's own thread, as WinForms requires, and
                        // the viewer's session then moves to STOPPED.
                        window.Invoke(new MethodInvoker(window.Close));
                        Until(() => viewer._SessionState == STATE.STOPPED);
                    }
                    finally
                    {
                        On<Settings>(s => Click(s, "okButton")).Wait();
                    }
                });
                mmMethodsEnc.ShowSettings(Session("Display-1"));
                run.Wait();

                Assert.Same(viewer, second);
                Assert.Equal(1, viewers);
                Assert.Equal(IntPtr.Zero, viewer.Alive());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void AViewerWithNoCallbackOfItsOwnLogsTheEngineSessionAndItsErrors()
        {
            TextWriter console = Console.Out;
            Func<string> log = CaptureLog();
            try
            {
                Start();
                // One session opens the first display's real URL and the other a path that no
                // stream serves, so the log gets one success line and one error line.
                MMSession known = new MMSession(1), unknown = new MMSession(1);
                known._Parms.Open.URL = Session("Display-1")._parms._url;
                unknown._Parms.Open.URL = "rtsp://127.0.0.1:554/nothing";
                Assert.Equal(mmStatus.SUCCESS, known.Open(CONTEXT.INTERNAL, MM_INPUT_TYPE.MM_STREAM));
                Assert.Equal(mmStatus.SUCCESS, unknown.Open(CONTEXT.INTERNAL, MM_INPUT_TYPE.MM_STREAM));

                Until(() => log().Contains("Status 0x1400000A - Session opened"));
                Until(() => log().Contains("ERROR - Session 0x0 Status 0x11000007 - Error: no stream at rtsp://127.0.0.1:554/nothing"));
                // The failed session shows as 0x0 in its error line, but no INFO line is written
                // for it.
                Assert.DoesNotContain("INFO - Session 0x0 ", log());

                // Each opened session, even the failing one, shows a viewer window, and closing
                // both windows stops both sessions.
                Until(() => Application.OpenForms.OfType<WindowParent>().Count(w => w.Visible) == 2);
                foreach (WindowParent window in Application.OpenForms.OfType<WindowParent>().ToList())
                    window.Invoke(new MethodInvoker(window.Close));
                Until(() => known._SessionState == STATE.STOPPED && unknown._SessionState == STATE.STOPPED);
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void AnApplicationSessionStartsItsProgramAndStopsWhenItEnds()
        {
            string started = Path.Combine(Path.GetTempPath(), "mm-application-started");
            // Deleted first so a file left by an earlier run cannot satisfy the wait.
            File.Delete(started);
            MMSession session = new MMSession(1);
            session._Parms.Open.URL = "/bin/sh";
            // The shell writes the marker and then sleeps a second, so the session is OPEN right
            // after Open and becomes STOPPED once the shell exits.
            session._Parms.Open.Arguments = "-c \"echo started > " + started + "; sleep 1\"";

            Assert.Equal(mmStatus.SUCCESS, session.Open(CONTEXT.APPLICATION, MM_INPUT_TYPE.MM_STREAM));
            Assert.Equal(STATE.OPEN, session._SessionState);
            Until(() => File.Exists(started));
            Until(() => session._SessionState == STATE.STOPPED);

            MMSession missing = new MMSession(1);
            missing._Parms.Open.URL = "/nonexistent/program";
            Assert.Equal(mmStatus.mmStsBadProcessError, missing.Open(CONTEXT.APPLICATION, MM_INPUT_TYPE.MM_STREAM));
            Assert.Equal(STATE.STOPPED, missing._SessionState);
        }

        [Fact]
        public void AnExternalSessionStartsTheDecodeClientWithItsCommandLine()
        {
            // The client is found in the program's folder, whatever the working folder.
            Environment.CurrentDirectory = Path.GetTempPath();
            MMSession session = new MMSession(1);
            session._Parms.Open.URL = "rtsp://127.0.0.1:554/display1";
            session._Parms.Open.UserName = "the user";
            session._Parms.Open.PassWord = "pass word";
            Assert.Equal(mmStatus.SUCCESS, session.Open(CONTEXT.EXTERNAL, MM_INPUT_TYPE.MM_STREAM));

            // The expected title is the client name, then the ParmsToCmdline output, then the
            // credentials and reserved flag appended as separate arguments.
            string title = "app_decode_client " + MMCommsExternal.ParmsToCmdline(session._Parms, true) + " -user=the user -pass=pass word -reserved=0";
            Until(() => Window(title));
            // The stand-in shows one argument a line: each credential is one argument.
            string shown = Until(() => Directory.GetDirectories("/proc").Select(ProcessArguments).FirstOrDefault(a => a.StartsWith("xmessage\0-title\0" + title + "\0")));
            Assert.EndsWith("\n-user=the user\n-pass=pass word\n-reserved=0\0", shown);
            session.Close();
            Until(() => Window(title) == IntPtr.Zero);
        }

        [Fact]
        public void TheDecodeClientsCommandLineEscapesTheUrlAndDewarpsOnlyWhenAsked()
        {
            MMParameters parms = new MMParameters();
            parms.Open.URL = "\"rtsp://host/a b\"";
            Assert.StartsWith("-url=rtsp%3A%2F%2Fhost%2Fa%20b -x=0 ", MMCommsExternal.ParmsToCmdline(parms, true));
            Assert.DoesNotContain(" -se=", MMCommsExternal.ParmsToCmdline(parms, true));

            // The -se dewarp options appear only when the session has dewarping enabled and the
            // second argument is true.
            parms.Dewarp.DewarpParms.BSessionEnabled = 1;
            Assert.Contains(" -se=1 -pf=", MMCommsExternal.ParmsToCmdline(parms, true));
            Assert.DoesNotContain(" -se=", MMCommsExternal.ParmsToCmdline(parms, false));
        }
    }
}
