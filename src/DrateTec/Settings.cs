/*
 * Shows a stream session's settings in a dialog, lets an administrator edit them and pushes the
 * changes to the MMServerSession. The constructor copies the current session parameters into the
 * controls. A one-second timer then keeps refreshing the URL, the client list, the online status
 * and the admin-gated enabling. OK and Apply both run networkUpdate. It uses updateSession to
 * write edited values back into _session._parms, then reopens or closes the session, or only
 * updates privacy mode. The Encoder and overlay sub-dialogs act on the same session. Admin mode
 * lives in Global._adminMode and is switched through a Credentials dialog.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;

using MM.COMMON;

namespace DrateTec
{
	internal class Settings : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set true when networkUpdate reopened or closed the session, so the code that showed this
		/// dialog can read it after the dialog closes.
		/// </summary>
		public bool restartedBeforeExit = false;

		MMServerSession _session;
		System.Timers.Timer _watchDog;
		/// <summary>
		/// Holds the window list plus a placeholder at index 0, so each index matches the same row
		/// in listBoxApplications; updateSession relies on that match.
		/// </summary>
		System.Collections.Generic.List<MMWindowEnum.AppWindow> _aw;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.GroupBox groupBoxSettings;
		private System.Windows.Forms.ComboBox comboBoxFPS;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBoxEnable;
		private System.Windows.Forms.TextBox urlTextBox;
		private System.Windows.Forms.Label labelConnectedClients;
		private System.Windows.Forms.CheckBox checkBoxAuthentication;
		private System.Windows.Forms.TextBox textBoxClients;
		private System.Windows.Forms.CheckBox checkBoxAdmin;
		private System.Windows.Forms.GroupBox groupBoxConnectedStatus;
		private System.Windows.Forms.Button Encoderbutton;
		private System.Windows.Forms.Button Applybutton;
		private System.Windows.Forms.Label labelApplications;
		private System.Windows.Forms.ListBox listBoxApplications;
		private System.Windows.Forms.Label label2;
		private Button TestURLbutton;
		private Button Overlaybutton;
		private CheckBox checkBoxPrivacy;

		/// <summary>
		/// Set when the Encoder dialog returns OK and cleared by the next updateSession, so an
		/// accepted encoder edit forces exactly one session restart.
		/// </summary>
		private bool _encoderChange = false;
		private bool _ProcessingTestURL = false;
		/// <summary>
		/// Text of the placeholder window entry; updateSession treats selecting it as no change.
		/// </summary>
		private string _empty = "Empty";
		private System.ComponentModel.IContainer components = null;
		private PictureBox pictureBox_logo;

		public Settings(MMServerSession session)
		{
			this._session = session;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.Text = string.Format("Settings - {0}", Global._versionString);
			this.TopMost = true;
			if (Global._logoPath != null)
			{
				// Allow the logo to be resized to fit available space.
				pictureBox_logo.ImageLocation = Global._logoPath;
				pictureBox_logo.SizeMode = PictureBoxSizeMode.StretchImage;
			}
			else
				pictureBox_logo.Hide();

			// The application list appears only for sessions bound to an application window.
			if (this._session._parms._isSessionApplication)
			{
				// Add an empty entry at the beginning
				MMWindowEnum.AppWindow aw = new MMWindowEnum.AppWindow();
				aw.WindowText = _empty;
				aw.HWnd = System.IntPtr.Zero;
				this._aw = MMWindowEnum.GetWindowList();
				this._aw.Insert(0, aw);

				// idx follows the row position; if no window title equals the stored title, no
				// SelectedIndex is assigned here.
				int idx = 0;
				List<string> lb = new List<string>();
				foreach (MMWindowEnum.AppWindow item in this._aw)
				{
					lb.Add(item.WindowText);
				}
				this.listBoxApplications.DataSource = lb;
				foreach (MMWindowEnum.AppWindow item in this._aw)
				{
					if (item.WindowText == this._session._parms._applicationTitleText)
					{
						this.listBoxApplications.SelectedIndex = idx;
						break;
					}
					++idx;
				}
			}
			else
			{
				this.listBoxApplications.Hide();
				this.labelApplications.Hide();
			}

			this.comboBoxFPS.Items.Add("1");
			this.comboBoxFPS.Items.Add("5");
			this.comboBoxFPS.Items.Add("10");
			this.comboBoxFPS.Items.Add("15");
			this.comboBoxFPS.Items.Add("25");
			this.comboBoxFPS.Items.Add("30");
			// FindStringExact returns -1 for a rate that is not one of the six listed, e.g. 20,
			// which leaves no selection; updateSession then keeps the stored rate.
			this.comboBoxFPS.SelectedIndex = this.comboBoxFPS.FindStringExact(this._session._parms._open.OpenParms.EncodeParams.FrameRate.ToString());
			this.checkBoxEnable.Checked = this._session._parms._streamEnabled;
			this.checkBoxAuthentication.Checked = this._session._parms._useAuthentication;
			this.checkBoxPrivacy.Checked = this._session._parms._privacyMode;

			// Fills the status controls once before the first timer tick.
			UpdateReadOnlyControls();

			// Create a watchdog timer in case the server stops with an error...
			this._watchDog = new System.Timers.Timer(1000.0);
			this._watchDog.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
			this._watchDog.Enabled = true;
			this.checkBoxAdmin.Checked = Global._adminMode;
			this.checkBoxAdmin.Enabled = Global._userpassSet;
		}

		/// <summary>
		/// Reads session state into controls, so it must run on the UI thread. Editing needs admin
		/// mode, and the authentication box also needs a username/password to be set; when the
		/// group is disabled its children are disabled with it.
		/// </summary>
		private void UpdateReadOnlyControls()
		{
			this.urlTextBox.Text = this._session._parms._url;
			this.urlTextBox.Update();
			this.textBoxClients.Text = this._session._parms._connectedSessions;
			this.textBoxClients.Update();
			string str = this._session._parms._online ? "Online" : "Offline";
			this.groupBoxConnectedStatus.Text = "Connect Status: " + str;
			this.groupBoxConnectedStatus.Update();
			this.groupBoxSettings.Enabled = Global._adminMode;
			if(this.groupBoxSettings.Enabled)
				this.checkBoxAuthentication.Enabled = Global._userpassSet;
			this.listBoxApplications.Enabled = Global._adminMode && this._session._parms._isSessionApplication;
			this.labelApplications.Enabled = Global._adminMode && this._session._parms._isSessionApplication;
		}

		private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
		{
			// Disable the timer while we update the GUI. Or it gets behind.
			this._watchDog.Enabled = false;
			// BeginInvoke posts the refresh to the UI thread and returns without waiting for it to
			// run.
			this.BeginInvoke(new InvokeDelegate(UpdateReadOnlyControls));
			this._watchDog.Enabled = true;
		}

		/// <summary>
		/// Compares each control with the matching session value, copies any difference into
		/// _session._parms and returns true if anything differed. Example: stored 15 fps with "25"
		/// selected sets FrameRate to 25 and returns true.
		/// </summary>
		private bool updateSession()
		{
			bool sessionChange = false;

			uint fps = this._session._parms._open.OpenParms.EncodeParams.FrameRate;
			if (this.comboBoxFPS.SelectedIndex >= 0)
			{
				string fpsstr = this.comboBoxFPS.Items[this.comboBoxFPS.SelectedIndex].ToString();
				uint.TryParse(fpsstr, out fps);
			}
			if (fps != this._session._parms._open.OpenParms.EncodeParams.FrameRate)
			{
				this._session._parms._open.OpenParms.EncodeParams.FrameRate = fps;
				sessionChange = true;
			}

			if (this.checkBoxEnable.Checked != this._session._parms._streamEnabled)
			{
				this._session._parms._streamEnabled = this.checkBoxEnable.Checked;
				sessionChange = true;
			}

			if (this.checkBoxAuthentication.Checked != this._session._parms._useAuthentication)
			{
				this._session._parms._useAuthentication = this.checkBoxAuthentication.Checked;
				sessionChange = true;
			}
			// Selecting the placeholder or the window already in use changes nothing; choosing
			// another window stores both its handle and its title.
			if (this._session._parms._isSessionApplication && this._aw[this.listBoxApplications.SelectedIndex].WindowText != this._empty &&
				(this._aw[this.listBoxApplications.SelectedIndex].WindowText != this._session._parms._applicationTitleText))
			{
				this._session._parms._open.OpenParms.HWnd = this._aw[this.listBoxApplications.SelectedIndex].HWnd;
				this._session._parms._applicationTitleText = this._aw[this.listBoxApplications.SelectedIndex].WindowText;
				sessionChange = true;
			}

			if (this._encoderChange)
			{
				this._encoderChange = false;
				sessionChange = true;
			}

			return sessionChange;
		}
		/// <summary>
		/// Privacy is written before OpenSession, so a reopened session starts with the current
		/// privacy setting. When nothing else changed, a privacy change alone is applied through
		/// UpdatePrivacyMode without reopening.
		/// </summary>
		private void networkUpdate()
		{
			if (this.updateSession())
			{
				this._session._parms._privacyMode = this.checkBoxPrivacy.Checked;
				if (this._session._parms._streamEnabled)
					this._session.OpenSession();
				else
					this._session.CloseSession();
				this.restartedBeforeExit = true;
			}
			else if (this._session._parms._privacyMode != this.checkBoxPrivacy.Checked)
			{
				this._session._parms._privacyMode = this.checkBoxPrivacy.Checked;
				this._session.UpdatePrivacyMode();
			}
		}
		#region For Admin Mode Enter Username/Password
		/// <summary>
		/// If the Credentials dialog is cancelled, the box is unchecked with this handler detached,
		/// so the uncheck does not run the else branch again. When no username/password is set, the
		/// constructor disables this checkbox.
		/// </summary>
		private void checkBoxAdmin_CheckedChanged(object sender, EventArgs e)
		{
			// Want the user to enter a username/password to enter in admin mode
			if (this.checkBoxAdmin.Checked)
			{
				if (Global._userpassSet && !Global._adminMode)
				{
					Credentials credentials = new Credentials(this._session);
					if (credentials.ShowDialog(this) == DialogResult.OK)
					{
						Global._adminMode = true;
						// The box is already checked, so this assignment raises no further
						// CheckedChanged.
						this.checkBoxAdmin.Checked = true;
					}
					else
					{
						Global._adminMode = false;
						this.checkBoxAdmin.CheckedChanged -= this.checkBoxAdmin_CheckedChanged;
						this.checkBoxAdmin.Checked = false;
						this.checkBoxAdmin.CheckedChanged += this.checkBoxAdmin_CheckedChanged;
					}
					credentials.Dispose();
				}
			}
			else
			{
				if (Global._userpassSet)
					Global._adminMode = false;
			}
		}
		#endregion
		/// <summary>
		/// okButton has DialogResult.OK, so the form closes after this handler runs; Apply leaves
		/// the form open.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e)
		{
			networkUpdate();
		}
		private void Applybutton_Click(object sender, System.EventArgs e)
		{
			networkUpdate();
		}

		private void Encoderbutton_Click(object sender, EventArgs e)
		{
			Encoder encoder = new Encoder(this._session);
			if (encoder.ShowDialog(this) == DialogResult.OK)
				this._encoderChange = true;
			encoder.Dispose();
		}
		private void TestURLbutton_Click(object sender, EventArgs e)
		{
			if (this._ProcessingTestURL)
				return;
			// With no URL, the click does nothing.
			if (this._session._parms._url != null)
			{
				this._ProcessingTestURL = true;
				Global._testURL.UpdateTestURL(this._session._parms._userName, this._session._parms._password, this._session._parms._url);
				this._ProcessingTestURL = false;
			}
		}

		private void Overlaybutton_Click(object sender, EventArgs e)
		{
			OverlayTxT overlaytxt = new OverlayTxT(this._session);
			// On OK, the overlay text, position and colour are read back from
			// _session._parms._overlay and passed to AddSessionText.
			if (overlaytxt.ShowDialog(this) == DialogResult.OK)
			{
				this._session.AddSessionText(this._session._parms._overlay.OverlayText, this._session._parms._overlay.OverlayParams.Position,
					this._session._parms._overlay.OverlayParams.TextColor);
			}
			overlaytxt.Dispose();

		}

		/// <summary>
		/// Disposing the watchdog stops its Elapsed callbacks, which would otherwise keep posting
		/// refreshes to this form.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The status timer ends with the dialog.
				this._watchDog.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The checked defaults set here are replaced by the constructor with the session's values.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Settings));
			this.okButton = new System.Windows.Forms.Button();
			this.groupBoxSettings = new System.Windows.Forms.GroupBox();
			this.checkBoxPrivacy = new System.Windows.Forms.CheckBox();
			this.Overlaybutton = new System.Windows.Forms.Button();
			this.labelApplications = new System.Windows.Forms.Label();
			this.listBoxApplications = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.Encoderbutton = new System.Windows.Forms.Button();
			this.checkBoxAuthentication = new System.Windows.Forms.CheckBox();
			this.comboBoxFPS = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.checkBoxEnable = new System.Windows.Forms.CheckBox();
			this.textBoxClients = new System.Windows.Forms.TextBox();
			this.labelConnectedClients = new System.Windows.Forms.Label();
			this.urlTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.checkBoxAdmin = new System.Windows.Forms.CheckBox();
			this.groupBoxConnectedStatus = new System.Windows.Forms.GroupBox();
			this.TestURLbutton = new System.Windows.Forms.Button();
			this.Applybutton = new System.Windows.Forms.Button();
			this.pictureBox_logo = new System.Windows.Forms.PictureBox();
			this.groupBoxSettings.SuspendLayout();
			this.groupBoxConnectedStatus.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox_logo)).BeginInit();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(240, 461);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// groupBoxSettings
			// 
			this.groupBoxSettings.Controls.Add(this.checkBoxPrivacy);
			this.groupBoxSettings.Controls.Add(this.Overlaybutton);
			this.groupBoxSettings.Controls.Add(this.labelApplications);
			this.groupBoxSettings.Controls.Add(this.listBoxApplications);
			this.groupBoxSettings.Controls.Add(this.label2);
			this.groupBoxSettings.Controls.Add(this.Encoderbutton);
			this.groupBoxSettings.Controls.Add(this.checkBoxAuthentication);
			this.groupBoxSettings.Controls.Add(this.comboBoxFPS);
			this.groupBoxSettings.Controls.Add(this.label1);
			this.groupBoxSettings.Controls.Add(this.checkBoxEnable);
			this.groupBoxSettings.Location = new System.Drawing.Point(12, 45);
			this.groupBoxSettings.Name = "groupBoxSettings";
			this.groupBoxSettings.Size = new System.Drawing.Size(405, 202);
			this.groupBoxSettings.TabIndex = 1;
			this.groupBoxSettings.TabStop = false;
			this.groupBoxSettings.Text = "Settings";
			// 
			// checkBoxPrivacy
			// 
			this.checkBoxPrivacy.AutoSize = true;
			this.checkBoxPrivacy.Checked = true;
			this.checkBoxPrivacy.CheckState = CheckState.Checked;
			this.checkBoxPrivacy.Location = new System.Drawing.Point(15, 80);
			this.checkBoxPrivacy.Name = "checkBoxPrivacy";
			this.checkBoxPrivacy.Size = new System.Drawing.Size(131, 17);
			this.checkBoxPrivacy.TabIndex = 2;
			this.checkBoxPrivacy.Text = "Enable Privacy Mode";
			this.checkBoxPrivacy.UseVisualStyleBackColor = true;
			// 
			// Overlaybutton
			// 
			this.Overlaybutton.Location = new System.Drawing.Point(15, 166);
			this.Overlaybutton.Name = "Overlaybutton";
			this.Overlaybutton.Size = new System.Drawing.Size(136, 23);
			this.Overlaybutton.TabIndex = 7;
			this.Overlaybutton.Text = "Overlay Settings";
			this.Overlaybutton.UseVisualStyleBackColor = true;
			this.Overlaybutton.Click += new System.EventHandler(this.Overlaybutton_Click);
			// 
			// labelApplications
			// 
			this.labelApplications.AutoSize = true;
			this.labelApplications.Location = new System.Drawing.Point(189, 24);
			this.labelApplications.Name = "labelApplications";
			this.labelApplications.Size = new System.Drawing.Size(116, 13);
			this.labelApplications.TabIndex = 8;
			this.labelApplications.Text = "Application Selection";
			// 
			// listBoxApplications
			// 
			this.listBoxApplications.FormattingEnabled = true;
			this.listBoxApplications.HorizontalScrollbar = true;
			this.listBoxApplications.Location = new System.Drawing.Point(189, 43);
			this.listBoxApplications.Name = "listBoxApplications";
			this.listBoxApplications.Size = new System.Drawing.Size(198, 147);
			this.listBoxApplications.TabIndex = 9;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(131, 106);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(25, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "FPS";
			// 
			// Encoderbutton
			// 
			this.Encoderbutton.Location = new System.Drawing.Point(15, 132);
			this.Encoderbutton.Name = "Encoderbutton";
			this.Encoderbutton.Size = new System.Drawing.Size(136, 23);
			this.Encoderbutton.TabIndex = 6;
			this.Encoderbutton.Text = "Encoder Settings";
			this.Encoderbutton.UseVisualStyleBackColor = true;
			this.Encoderbutton.Click += new System.EventHandler(this.Encoderbutton_Click);
			// 
			// checkBoxAuthentication
			// 
			this.checkBoxAuthentication.AutoSize = true;
			this.checkBoxAuthentication.Checked = true;
			this.checkBoxAuthentication.CheckState = CheckState.Checked;
			this.checkBoxAuthentication.Location = new System.Drawing.Point(15, 53);
			this.checkBoxAuthentication.Name = "checkBoxAuthentication";
			this.checkBoxAuthentication.Size = new System.Drawing.Size(141, 17);
			this.checkBoxAuthentication.TabIndex = 1;
			this.checkBoxAuthentication.Text = "Enable Authentication";
			this.checkBoxAuthentication.UseVisualStyleBackColor = true;
			// 
			// comboBoxFPS
			// 
			this.comboBoxFPS.FormattingEnabled = true;
			this.comboBoxFPS.Location = new System.Drawing.Point(84, 103);
			this.comboBoxFPS.Name = "comboBoxFPS";
			this.comboBoxFPS.Size = new System.Drawing.Size(42, 21);
			this.comboBoxFPS.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 107);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Frame Rate";
			// 
			// checkBoxEnable
			// 
			this.checkBoxEnable.AutoSize = true;
			this.checkBoxEnable.Checked = true;
			this.checkBoxEnable.CheckState = CheckState.Checked;
			this.checkBoxEnable.Location = new System.Drawing.Point(15, 26);
			this.checkBoxEnable.Name = "checkBoxEnable";
			this.checkBoxEnable.Size = new System.Drawing.Size(99, 17);
			this.checkBoxEnable.TabIndex = 0;
			this.checkBoxEnable.Text = "Enable Stream";
			this.checkBoxEnable.UseVisualStyleBackColor = true;
			// 
			// textBoxClients
			// 
			this.textBoxClients.Location = new System.Drawing.Point(28, 363);
			this.textBoxClients.Multiline = true;
			this.textBoxClients.Name = "textBoxClients";
			this.textBoxClients.ReadOnly = true;
			this.textBoxClients.ScrollBars = ScrollBars.Both;
			this.textBoxClients.Size = new System.Drawing.Size(371, 81);
			this.textBoxClients.TabIndex = 3;
			// 
			// labelConnectedClients
			// 
			this.labelConnectedClients.AutoSize = true;
			this.labelConnectedClients.Location = new System.Drawing.Point(13, 79);
			this.labelConnectedClients.Name = "labelConnectedClients";
			this.labelConnectedClients.Size = new System.Drawing.Size(107, 13);
			this.labelConnectedClients.TabIndex = 3;
			this.labelConnectedClients.Text = "Connected Client(s)";
			// 
			// urlTextBox
			// 
			this.urlTextBox.Location = new System.Drawing.Point(15, 51);
			this.urlTextBox.Name = "urlTextBox";
			this.urlTextBox.ReadOnly = true;
			this.urlTextBox.Size = new System.Drawing.Size(293, 22);
			this.urlTextBox.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 26);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(71, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "Address URL";
			// 
			// checkBoxAdmin
			// 
			this.checkBoxAdmin.AutoSize = true;
			this.checkBoxAdmin.Location = new System.Drawing.Point(15, 19);
			this.checkBoxAdmin.Name = "checkBoxAdmin";
			this.checkBoxAdmin.Size = new System.Drawing.Size(129, 17);
			this.checkBoxAdmin.TabIndex = 0;
			this.checkBoxAdmin.Text = "Administrator Mode";
			this.checkBoxAdmin.UseVisualStyleBackColor = true;
			this.checkBoxAdmin.CheckedChanged += new System.EventHandler(this.checkBoxAdmin_CheckedChanged);
			// 
			// groupBoxConnectedStatus
			// 
			this.groupBoxConnectedStatus.Controls.Add(this.TestURLbutton);
			this.groupBoxConnectedStatus.Controls.Add(this.label3);
			this.groupBoxConnectedStatus.Controls.Add(this.labelConnectedClients);
			this.groupBoxConnectedStatus.Controls.Add(this.urlTextBox);
			this.groupBoxConnectedStatus.Location = new System.Drawing.Point(12, 261);
			this.groupBoxConnectedStatus.Name = "groupBoxConnectedStatus";
			this.groupBoxConnectedStatus.Size = new System.Drawing.Size(405, 193);
			this.groupBoxConnectedStatus.TabIndex = 2;
			this.groupBoxConnectedStatus.TabStop = false;
			this.groupBoxConnectedStatus.Text = "Status";
			// 
			// TestURLbutton
			// 
			this.TestURLbutton.Location = new System.Drawing.Point(324, 51);
			this.TestURLbutton.Name = "TestURLbutton";
			this.TestURLbutton.Size = new System.Drawing.Size(64, 22);
			this.TestURLbutton.TabIndex = 2;
			this.TestURLbutton.Text = "Test URL";
			this.TestURLbutton.UseVisualStyleBackColor = true;
			this.TestURLbutton.Click += new System.EventHandler(this.TestURLbutton_Click);
			// 
			// Applybutton
			// 
			this.Applybutton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.Applybutton.Location = new System.Drawing.Point(327, 461);
			this.Applybutton.Name = "Applybutton";
			this.Applybutton.Size = new System.Drawing.Size(75, 23);
			this.Applybutton.TabIndex = 5;
			this.Applybutton.Text = "&Apply";
			this.Applybutton.Click += new System.EventHandler(this.Applybutton_Click);
			// 
			// pictureBox_logo
			// 
			this.pictureBox_logo.Location = new System.Drawing.Point(206, 11);
			this.pictureBox_logo.Name = "pictureBox_logo";
			this.pictureBox_logo.Size = new System.Drawing.Size(210, 32);
			this.pictureBox_logo.TabIndex = 5;
			this.pictureBox_logo.TabStop = false;
			// 
			// Settings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(431, 496);
			this.Controls.Add(this.pictureBox_logo);
			this.Controls.Add(this.Applybutton);
			this.Controls.Add(this.textBoxClients);
			this.Controls.Add(this.checkBoxAdmin);
			this.Controls.Add(this.groupBoxSettings);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.groupBoxConnectedStatus);
			this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Settings";
			this.Padding = new System.Windows.Forms.Padding(9);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DrateTec";
			this.groupBoxSettings.ResumeLayout(false);
			this.groupBoxSettings.PerformLayout();
			this.groupBoxConnectedStatus.ResumeLayout(false);
			this.groupBoxConnectedStatus.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox_logo)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		/// <summary>
		/// Parameterless delegate used to marshal UpdateReadOnlyControls onto the UI thread.
		/// </summary>
		private delegate void InvokeDelegate();
	}
}
