/*
 * Drives the settings, credentials, encoder, overlay and about dialogs as a user would, then
 * checks what reached the running encoder's session parameters and global state. Each test
 * registers an On handler before the call that shows a dialog, because that call blocks while the
 * dialog is open. The handler waits for its form, acts on that form's thread and clicks the button
 * that closes it. A child dialog's handler is registered inside the parent's action, before the
 * click that opens the child.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DrateTec;
using MultiMedia;
using Xunit;

namespace MultiMedia.Enc.Tests
{
    public class DialogTests : EncoderTest
    {
        [Fact]
        public void SettingsAppliesANewFrameRateAndADisabledStreamAndReportsTheRestart()
        {
            Start();
            MMServerSession session = Session("Display-1");
            Task dialog = On<Settings>(s =>
            {
                ComboBox fps = Find<ComboBox>(s, "comboBoxFPS");
                // FindStringExact gives the index of the item whose text is exactly "25", so the
                // frame rate is chosen by its label rather than by its position.
                fps.SelectedIndex = fps.FindStringExact("25");
                Find<CheckBox>(s, "checkBoxEnable").Checked = false;
                Click(s, "okButton");
            });

            Assert.True(mmMethodsEnc.ShowSettings(session));
            // Wait rethrows any assertion failure captured inside the handler, so a failed check
            // inside the dialog fails the test.
            dialog.Wait();
            Assert.Equal(25u, session._parms._open.OpenParms.EncodeParams.FrameRate);
            Assert.False(session._parms._streamEnabled);
            Assert.False(mmMethodsEnc.GetSessionList()[0].Active);
        }

        [Fact]
        public void AdminModeIsRefusedForAWrongPasswordAndGivenForTheRightOne()
        {
            Start("user", "secret");
            bool refused = false;
            Task dialog = On<Settings>(s =>
            {
                CheckBox admin = Find<CheckBox>(s, "checkBoxAdmin");
                foreach (string password in new[] { "wrong", "secret" })
                {
                    // Registered before the checkbox is ticked, because ticking it opens the
                    // credentials dialog, possibly modally on this same thread.
                    Task credentials = On<Credentials>(c =>
                    {
                        Find<TextBox>(c, "textBoxUser").Text = "user";
                        Find<TextBox>(c, "textBoxPassword").Text = password;
                        Click(c, "okButton");
                    });
                    admin.Checked = true;
                    credentials.Wait();
                    // Only the wrong password is judged here: it must leave admin mode off and
                    // untick the checkbox again. The right password's result is checked after the
                    // dialog closes.
                    if (password == "wrong") refused = !Global._adminMode && !admin.Checked;
                }
                Click(s, "okButton");
            });

            Assert.False(Global._adminMode);
            mmMethodsEnc.ShowSettings(Session("Display-1"));
            dialog.Wait();
            Assert.True(refused);
            Assert.True(Global._adminMode);
        }

        [Fact]
        public void TheEncoderDialogStoresBitRateAndProfileOnOkAndLeavesThemOnCancel()
        {
            Start();
            MMServerSession session = Session("Display-1");
            MM_ENCODE_AVC afterOk = default(MM_ENCODE_AVC);
            Task dialog = On<Settings>(s =>
            {
                Task encoder = On<Encoder>(e =>
                {
                    Find<ComboBox>(e, "comboBoxBitRate").SelectedIndex = 2;
                    Find<ComboBox>(e, "comboBoxProfile").SelectedIndex = 1;
                    Click(e, "OKbutton");
                });
                Click(s, "Encoderbutton");
                encoder.Wait();
                // Read inside the settings dialog, after the encoder dialog's OK but before the
                // settings OK. This shows that the encoder dialog itself writes the session's AVC
                // parameters.
                afterOk = session._parms._open.OpenParms.EncodeParams.AVCParams;

                encoder = On<Encoder>(e =>
                {
                    Find<ComboBox>(e, "comboBoxBitRate").SelectedIndex = 0;
                    Click(e, "Cancelbutton");
                });
                Click(s, "Encoderbutton");
                encoder.Wait();
                Click(s, "okButton");
            });

            Assert.True(mmMethodsEnc.ShowSettings(session));
            dialog.Wait();
            // Bit-rate index 2 and profile index 1 are expected to map to 1000 kbps and the main
            // profile.
            Assert.Equal(1000u, afterOk.TargetKbps);
            Assert.Equal(MM_ENC_PROFILE.PROFILE_MAIN, afterOk.Profile);
            // Still equal after the cancelled dialog and the settings OK, so Cancel dropped the
            // change to bit-rate index 0.
            Assert.Equal(afterOk, session._parms._open.OpenParms.EncodeParams.AVCParams);
        }

        [Fact]
        public void TheOverlayDialogsOkChangesTheSessionsOverlay()
        {
            Start();
            MMServerSession session = Session("Display-1");
            Task dialog = On<Settings>(s =>
            {
                Task overlay = On<OverlayTxT>(o =>
                {
                    Find<TextBox>(o, "textBoxText").Text = "hi";
                    Find<NumericUpDown>(o, "numericRed").Value = 255;
                    Find<NumericUpDown>(o, "numericGreen").Value = 0;
                    Find<RadioButton>(o, "radioButtonBottom").Checked = true;
                    Click(o, "okButton");
                });
                Click(s, "Overlaybutton");
                overlay.Wait();
                Click(s, "okButton");
            });

            mmMethodsEnc.ShowSettings(session);
            dialog.Wait();
            Assert.Equal("hi", session._parms._overlay.OverlayText);
            Assert.Equal(0xFF0000u, session._parms._overlay.OverlayParams.TextColor);
            Assert.False(session._parms._overlay.OverlayAlignTop);
            // Bottom alignment puts the top position at 93, the same value DrawText gives a
            // bottom-aligned text in the encoder tests.
            Assert.Equal(93, session._parms._overlay.OverlayParams.Position.Top);
        }

        [Fact]
        public void AboutsRestartRestartsTheEncoderWithTheSameSettings()
        {
            Start("user", "secret", urlId: "cam");
            DrateTecObject before = Global._encoderObj;
            Task dialog = On<About>(a =>
            {
                Assert.Contains(Global._versionString, Find<Label>(a, "labelVersion").Text);
                Click(a, "restartButton");
            });

            Assert.True(mmMethodsEnc.ShowAbout());
            dialog.Wait();
            Assert.NotSame(before, Global._encoderObj);
            // The restarted encoder keeps the URL id given at start, so the first session's URL
            // still has the cam segment.
            Assert.Equal("rtsp://127.0.0.1:554/cam/display1", mmMethodsEnc.GetSessionList()[0].URL);
            // Stop(true) is still refused, so the restart also kept the credentials.
            Assert.False(mmMethodsEnc.Stop(true));
        }
    }
}
