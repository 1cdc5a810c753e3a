/*
 * Edits one session's Overlay in place. The constructor loads the text, the three colour channels
 * and the alignment from _parms._overlay, and OK writes them back through ServerParms helpers;
 * Cancel leaves the overlay untouched. The dialog makes no engine call, so the stored text reaches
 * the stream only when AddSessionText or OpenSession uses it.
 */
using System;
using System.Windows.Forms;

namespace DrateTec
{
	/// <summary>
	/// Edits the session's overlay text, its colour and whether it sits at the top or the bottom;
	/// OK stores them in the session's overlay.
	/// </summary>
	internal class OverlayTxT : System.Windows.Forms.Form
	{
		MMServerSession _session;
		private System.Windows.Forms.TextBox textBoxText;
		private System.Windows.Forms.Label labelColour;
		private System.Windows.Forms.NumericUpDown numericRed;
		private System.Windows.Forms.NumericUpDown numericGreen;
		private System.Windows.Forms.NumericUpDown numericBlue;
		private System.Windows.Forms.RadioButton radioButtonTop;
		private System.Windows.Forms.RadioButton radioButtonBottom;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		public OverlayTxT(MMServerSession session)
		{
			this._session = session;
			InitializeComponent();
			Overlay overlay = this._session._parms._overlay;
			this.textBoxText.Text = overlay.OverlayText;
			// The colour is held as 0xRRGGBB.
			this.numericRed.Value = (overlay.OverlayParams.TextColor >> 16) & 0xFF;
			// For 0x12A0FF, shifting 8 and masking gives 0xA0 = 160 green, with red 0x12 = 18 and
			// blue 0xFF = 255, so each value fits a box's 0–255 range.
			this.numericGreen.Value = (overlay.OverlayParams.TextColor >> 8) & 0xFF;
			this.numericBlue.Value = overlay.OverlayParams.TextColor & 0xFF;
			this.radioButtonTop.Checked = overlay.OverlayAlignTop;
			// Exactly one radio button is checked, so OK always reads a defined alignment.
			this.radioButtonBottom.Checked = !overlay.OverlayAlignTop;
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			this._session._parms._overlay.OverlayText = this.textBoxText.Text;
			// The decimal values cast to uint cleanly because each box is limited to whole numbers
			// from 0 to 255.
			this._session._parms._overlay.OverlayParams.TextColor = ServerParms.RGBColor((uint)this.numericRed.Value,
				(uint)this.numericGreen.Value, (uint)this.numericBlue.Value);
			ServerParms.SetOSDAlignment(ref this._session._parms._overlay, this.radioButtonTop.Checked);
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private System.Windows.Forms.NumericUpDown ColourBox(string name, int left)
		{
			System.Windows.Forms.NumericUpDown box = new System.Windows.Forms.NumericUpDown();
			box.Location = new System.Drawing.Point(left, 45);
			// Minimum stays at the default 0, so each box holds one byte; assigning a Value
			// outside 0–255 would throw, which the constructor's masking prevents.
			box.Maximum = 255;
			box.Name = name;
			box.Size = new System.Drawing.Size(50, 20);
			return box;
		}

		private void InitializeComponent()
		{
			this.textBoxText = new System.Windows.Forms.TextBox();
			this.labelColour = new System.Windows.Forms.Label();
			this.numericRed = ColourBox("numericRed", 100);
			this.numericGreen = ColourBox("numericGreen", 155);
			this.numericBlue = ColourBox("numericBlue", 210);
			this.radioButtonTop = new System.Windows.Forms.RadioButton();
			this.radioButtonBottom = new System.Windows.Forms.RadioButton();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.textBoxText.Location = new System.Drawing.Point(15, 15);
			this.textBoxText.Name = "textBoxText";
			this.textBoxText.Size = new System.Drawing.Size(245, 20);
			this.labelColour.AutoSize = true;
			this.labelColour.Location = new System.Drawing.Point(15, 48);
			this.labelColour.Text = "Colour (R, G, B)";
			this.radioButtonTop.AutoSize = true;
			this.radioButtonTop.Location = new System.Drawing.Point(15, 78);
			this.radioButtonTop.Name = "radioButtonTop";
			this.radioButtonTop.Text = "Top";
			this.radioButtonBottom.AutoSize = true;
			this.radioButtonBottom.Location = new System.Drawing.Point(100, 78);
			this.radioButtonBottom.Name = "radioButtonBottom";
			this.radioButtonBottom.Text = "Bottom";
			this.okButton.Location = new System.Drawing.Point(104, 110);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(185, 110);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "&Cancel";
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(275, 145);
			this.Controls.Add(this.textBoxText);
			this.Controls.Add(this.labelColour);
			this.Controls.Add(this.numericRed);
			this.Controls.Add(this.numericGreen);
			this.Controls.Add(this.numericBlue);
			this.Controls.Add(this.radioButtonTop);
			this.Controls.Add(this.radioButtonBottom);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OverlayTxT";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Overlay Settings";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
