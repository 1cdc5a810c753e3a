/*
 * A fixed about box that reads the version and licence state from Global once, in the constructor.
 * Restart sets restartOnExit before closing, so after the dialog ends the caller reads that field
 * to tell a restart from OK.
 */
using System;
using System.Windows.Forms;

namespace DrateTec
{
	/// <summary>
	/// About dialog: the engine's version and licence state, and the restart ("kill switch")
	/// button that closes it with restartOnExit set.
	/// </summary>
	internal class About : System.Windows.Forms.Form
	{
		public bool restartOnExit = false;

		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Label labelActivation;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button restartButton;

		public About()
		{
			InitializeComponent();
			this.labelVersion.Text = string.Format("Version: {0}", Global._versionString);
			this.labelActivation.Text = Global._activated ? "Licence: activated" : "Licence: not activated";
		}

		private void restartButton_Click(object sender, EventArgs e)
		{
			this.restartOnExit = true;
			this.Close();
		}

		private void InitializeComponent()
		{
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelActivation = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.restartButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelVersion.AutoSize = true;
			this.labelVersion.Location = new System.Drawing.Point(15, 15);
			this.labelVersion.Name = "labelVersion";
			this.labelActivation.AutoSize = true;
			this.labelActivation.Location = new System.Drawing.Point(15, 40);
			this.labelActivation.Name = "labelActivation";
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(175, 75);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.Text = "&OK";
			this.restartButton.Location = new System.Drawing.Point(15, 75);
			this.restartButton.Name = "restartButton";
			this.restartButton.Size = new System.Drawing.Size(75, 23);
			this.restartButton.Text = "&Restart";
			this.restartButton.Click += new System.EventHandler(this.restartButton_Click);
			this.AcceptButton = this.okButton;
			this.ClientSize = new System.Drawing.Size(265, 110);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.labelActivation);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.restartButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
