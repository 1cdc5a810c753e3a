/*
 * Calls the encoder's static API directly and checks its answers. It covers the sessions and URLs
 * that Start creates, the replies of DrawText, PrivacyMode, Activate and Stop in each state, the
 * template kept across a stop and start, the wait for a missing URL, and the registry settings
 * that Start reads.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DrateTec;
using Xunit;

namespace MultiMedia.Enc.Tests
{
    public class EncoderTests : EncoderTest
    {
        [Fact]
        public void StartMakesASessionPerScreenThenPerApplicationSlotWithTheirUrls()
        {
            // Start is called directly because the helper takes no port offset. With an offset of
            // 10 the URLs use port 564, the 554 seen in the other tests plus 10.
            Assert.Null(mmMethodsEnc.Start(new MM_SERVER_INIT { URLID = "cam", RTSPPortOffset = 10, ApplicationCount = 1 }));

            // The README's display has two X screens.
            MM_SERVER_SESSION[] sessions = mmMethodsEnc.GetSessionList();
            // Screen sessions come first, then one session per application slot, as
            // ApplicationCount asks.
            Assert.Equal(new[] { "Display-1", "Display-2", "Application-1" }, sessions.Select(s => s.FriendlyName));
            Assert.Equal(new[] { "rtsp://127.0.0.1:564/cam/display1", "rtsp://127.0.0.1:564/cam/display2", "rtsp://127.0.0.1:564/cam/application1" },
                sessions.Select(s => s.URL));
            Assert.All(sessions, s => Assert.True(s.Active && s.Status == 0));
        }

        [Fact]
        public void DrawTextAndPrivacyModeAnswerNullOnAnOpenSessionAndAnErrorOtherwise()
        {
            Start();
            MMServerSession session = Session("Display-1");

            // A null reply means the engine accepted the call.
            Assert.Null(mmMethodsEnc.DrawText(session, new MM_OVERLAY_TEXT { Text = "hello", AlignTop = false, Color = 0xFF0000 }));
            Assert.Null(mmMethodsEnc.PrivacyMode(session, true));
            Assert.Equal("hello", session._parms._overlay.OverlayText);
            Assert.Equal(93, session._parms._overlay.OverlayParams.Position.Top);
            Assert.Equal(98, session._parms._overlay.OverlayParams.Position.Bottom);

            // A closed session is refused by the engine, and the text is kept for the template.
            session.CloseSession();
            Assert.StartsWith("Error: ", mmMethodsEnc.DrawText(session, new MM_OVERLAY_TEXT { Text = "kept" }));
            Assert.StartsWith("Error: ", mmMethodsEnc.PrivacyMode(session, false));
            Assert.Equal("kept", session._parms._overlay.OverlayText);

            mmMethodsEnc.Stop();
            // After Stop the session object still exists, but calls made with it answer a fixed
            // uninitialized error.
            Assert.Equal("Error: uninitialized", mmMethodsEnc.DrawText(session, new MM_OVERLAY_TEXT { Text = "late" }));
            Assert.Equal("Error: uninitialized", mmMethodsEnc.PrivacyMode(session, true));
        }

        [Fact]
        public void StopIfAdminRefusesAfterAStartWithCredentials()
        {
            Start("user", "secret");
            // With credentials given at start, Stop(true) returns false and leaves the sessions
            // running, while a plain Stop still stops them.
            Assert.False(mmMethodsEnc.Stop(true));
            Assert.NotEmpty(mmMethodsEnc.GetSessionList());
            Assert.True(mmMethodsEnc.Stop());
            Assert.Empty(mmMethodsEnc.GetSessionList());

            Start();
            // Without credentials, the same call succeeds.
            Assert.True(mmMethodsEnc.Stop(true));
            Assert.Empty(mmMethodsEnc.GetSessionList());
        }

        [Fact]
        public void StopSavesEachSessionsTemplateAndTheNextStartReadsIt()
        {
            Start();
            mmMethodsEnc.DrawText(Session("Display-1"), new MM_OVERLAY_TEXT { Text = "hello", AlignTop = false, Color = 0x0000FF });
            mmMethodsEnc.PrivacyMode(Session("Application-1"), true);
            // Stop saves each session's template to the registry, which the base constructor
            // emptied. The next Start can therefore only read what this test wrote.
            mmMethodsEnc.Stop();

            Start();
            ServerParms display = Session("Display-1")._parms;
            Assert.Equal("hello", display._overlay.OverlayText);
            Assert.Equal(0x0000FFu, display._overlay.OverlayParams.TextColor);
            Assert.False(display._overlay.OverlayAlignTop);
            Assert.True(Session("Application-1")._parms._privacyMode);
            Assert.False(display._privacyMode);
        }

        [Fact]
        public void GetSessionListWaitsAboutThreeSecondsForAUrlThatIsNotReported()
        {
            Start();
            // With no URL reported, the session-list lookup waits and then gives null. The range
            // allows about three seconds plus scheduling delay.
            Session("Display-1")._parms._url = null;

            Stopwatch watch = Stopwatch.StartNew();
            Assert.Null(mmMethodsEnc.GetSessionList()[0].URL);
            Assert.InRange(watch.ElapsedMilliseconds, 2900, 6000);
        }

        [Fact]
        public void ActivateAnswersTheRefusalAndDoesNotRestart()
        {
            Start();
            DrateTecObject encoder = Global._encoderObj;

            // A failed activation leaves the running encoder in place rather than restarting it.
            Assert.Equal("Error: unable to determine hardware hash or key", mmMethodsEnc.Activate("ABC"));
            Assert.Same(encoder, Global._encoderObj);
            Assert.False(Global._activated);
        }

        [Fact]
        public void StartTakesTheIPAddressSettingIntoEveryUrlAndDropsALogoThatIsNotThere()
        {
            // Written before Start because Start reads these values from the registry.
            SetDrateTecValue("IPAddress", "127.0.0.2");
            SetDrateTecValue("LogoPath", "/nonexistent/logo.png");
            try
            {
                Start();
                Assert.All(mmMethodsEnc.GetSessionList(), s => Assert.StartsWith("rtsp://127.0.0.2:554/", s.URL));
                Assert.Null(Global._logoPath);
            }
            finally
            {
                // The next test's constructor clears the registry but not this static copy of the
                // address, so it is reset here.
                Global._ipaddress = "";
            }
        }
    }
}
