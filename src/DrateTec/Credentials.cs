/*
 * Compares the typed user name and password with the session's _parms values. An exact,
 * case-sensitive match of both closes with OK. Anything else closes with Cancel, the same result
 * as Escape or the Cancel button.
 */
using System;
using System.Windows.Forms;

namespace DrateTec
{
	/// <summary>
	/// Asks for the user name and password; OK only for the ones the session was configured
	/// with, any other answer closes as Cancel.
	/// </summary>
	internal class Credentials : System.Windows.Forms.Form
	{
		MMServerSession _session;
		private System.Windows.Forms.Label labelUser;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.TextBox textBoxUser;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		public Credentials(MMServerSession session)
		{
			this._session = session;
			InitializeComponent();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// TextBox.Text is never null, so a null configured value can never match.
			if (this.textBoxUser.Text == this._session._parms._userName && this.textBoxPassword.Text == this._session._parms._password)
				this.DialogResult = DialogResult.OK;
			else
				this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void InitializeComponent()
		{
			this.labelUser = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxUser = new System.Windows.Forms.TextBox();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelUser.AutoSize = true;
			this.labelUser.Location = new System.Drawing.Point(15, 18);
			this.labelUser.Text = "User Name";
			this.labelPassword.AutoSize = true;
			this.labelPassword.Location = new System.Drawing.Point(15, 48);
			this.labelPassword.Text = "Password";
			this.textBoxUser.Location = new System.Drawing.Point(100, 15);
			this.textBoxUser.Name = "textBoxUser";
			this.textBoxUser.Size = new System.Drawing.Size(150, 20);
			this.textBoxPassword.Location = new System.Drawing.Point(100, 45);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(150, 20);
			this.textBoxPassword.UseSystemPasswordChar = true;
			this.okButton.Location = new System.Drawing.Point(94, 80);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(175, 80);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "&Cancel";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(265, 115);
			this.Controls.Add(this.labelUser);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.textBoxUser);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Credentials";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Administrator Mode";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
