/*
 * A WinForms dialog for editing the session's encode settings (JPEG or AVC codec, AVC profile,
 * target usage, bit rate, rate method and key-frame interval). The constructor takes the settings
 * from the session into a working field and fills the controls through UpdateControls. Each
 * control's event handler then writes its choice back into that field. OK stores the field back
 * into the session only if it differs, and closes with OK, otherwise with Cancel.
 */
using MultiMedia;
using System;
using System.Windows.Forms;


namespace DrateTec
{
	internal partial class Encoder : Form
	{
		private MMServerSession _session;

		/// <summary>
		/// Working set of encode settings that every handler edits and that OKbutton_Click compares
		/// with and stores into the session.
		/// </summary>
		private MM_SERVER_ENCODE _EncodeParams;

		public Encoder(MMServerSession session)
		{
			InitializeComponent();

			Text = $"Encoder - {Global._versionString}";

			_session = session;

			_EncodeParams = _session._parms._open.OpenParms.EncodeParams;

			comboBoxUsage.Items.Add("Quality");

			comboBoxUsage.Items.Add("Balanced");

			comboBoxUsage.Items.Add("Speed");

			comboBoxProfile.Items.Add("Baseline");

			comboBoxProfile.Items.Add("Main");

			comboBoxProfile.Items.Add("Extended");

			comboBoxProfile.Items.Add("High");

			comboBoxBitRate.Items.Add("100 Kbs");

			comboBoxBitRate.Items.Add("500 Kbs");

			comboBoxBitRate.Items.Add("1 Mbs");

			comboBoxBitRate.Items.Add("5 Mbs");

			comboBoxBitRate.Items.Add("10 Mbs");

			UpdateControls();
		}

		/// <summary>
		/// Shows _EncodeParams in the controls. Setting SelectedIndex or Checked can raise the
		/// matching changed handlers, which write the shown value back into _EncodeParams.
		/// </summary>
		private void UpdateControls()
		{
			// Enum values count from 1 in the order the items were added, so TargetUsage 2 selects
			// index 1, "Balanced".
			comboBoxUsage.SelectedIndex = (int)(_EncodeParams.AVCParams.TargetUsage - 1);

			comboBoxProfile.SelectedIndex = (int)(_EncodeParams.AVCParams.Profile - 1);

			textBoxGOP.Text = _EncodeParams.AVCParams.KeyFrameInterval.ToString();

			switch (_EncodeParams.AVCParams.TargetKbps)
			{
				case 100:
					comboBoxBitRate.SelectedIndex = 0;
					break;

				case 500:
					comboBoxBitRate.SelectedIndex = 1;
					break;

				case 1000:
					comboBoxBitRate.SelectedIndex = 2;
					break;

				case 5000:
					comboBoxBitRate.SelectedIndex = 3;
					break;

				case 10000:
					comboBoxBitRate.SelectedIndex = 4;
					break;

				// A rate not in the list, such as 2000, shows as "5 Mbs". If the index changes,
				// the bit-rate handler then stores 5000.
				default:
					comboBoxBitRate.SelectedIndex = 3;
					break;
			}

			if (_EncodeParams.AVCParams.RateMethod == MM_ENC_RATE_METHOD.RATE_METHOD_VBR)
			{
				radioButtonVBR.Checked = true;
				radioButtonCBR.Checked = false;
			}
			else
			{
				radioButtonVBR.Checked = false;
				radioButtonCBR.Checked = true;
			}

			if (_EncodeParams.CODEC == MM_CODEC_ENCODE.CODEC_JPEG)
			{
				radioButtonJPEG.Checked = true;
				radioButtonAVC.Checked = false;
			}
			else
			{
				radioButtonJPEG.Checked = false;
				radioButtonAVC.Checked = true;
			}
		}

		private void radioButtonJPEG_CheckedChanged(object sender, EventArgs e)
		{
			_EncodeParams.CODEC = MM_CODEC_ENCODE.CODEC_JPEG;
			groupBoxAVC.Enabled = false;
		}

		private void radioButtonAVC_CheckedChanged(object sender, EventArgs e)
		{
			_EncodeParams.CODEC = MM_CODEC_ENCODE.CODEC_AVC;
			groupBoxAVC.Enabled = true;
		}

		private void Resetbutton_Click(object sender, EventArgs e)
		{
			_EncodeParams.CODEC = MM_CODEC_ENCODE.CODEC_AVC;
			_EncodeParams.AVCParams.KeyFrameInterval = 30;
			_EncodeParams.AVCParams.Profile = MM_ENC_PROFILE.PROFILE_BASELINE;
			_EncodeParams.AVCParams.TargetUsage = MM_ENC_TARGET_USAGE.TARGET_BALANCED;
			_EncodeParams.AVCParams.RateMethod = MM_ENC_RATE_METHOD.RATE_METHOD_VBR;
			_EncodeParams.AVCParams.TargetKbps = 5000;

			UpdateControls();
		}

		private void radioButtonVBR_CheckedChanged(object sender, EventArgs e)
		{
			_EncodeParams.AVCParams.RateMethod = MM_ENC_RATE_METHOD.RATE_METHOD_VBR;
		}

		private void radioButtonCBR_CheckedChanged(object sender, EventArgs e)
		{
			_EncodeParams.AVCParams.RateMethod = MM_ENC_RATE_METHOD.RATE_METHOD_CBR;
		}

		private void textBoxGOP_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Lets digits through and blocks every other key except backspace (char 8).
			if (Char.IsNumber(e.KeyChar)) { return; }

			e.Handled = e.KeyChar != (char)8;
		}

		private void textBoxGOP_TextChanged(object sender, EventArgs e)
		{
			uint gop;

			// If parsing fails, for example on empty text, gop is 0, so the stored interval
			// becomes 0.
			uint.TryParse(textBoxGOP.Text, out gop);

			if (gop < 10000)
			{
				_EncodeParams.AVCParams.KeyFrameInterval = gop;
				return;
			}

			// For a value of 10000 or more, such as 12345, the text becomes "9999". This raises
			// TextChanged again, which then stores 9999.
			textBoxGOP.Text = "9999";
		}

		private void comboBoxUsage_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Reverses the index offset used in UpdateControls, so index 0 ("Quality") stores
			// value 1.
			_EncodeParams.AVCParams.TargetUsage = (MM_ENC_TARGET_USAGE)(comboBoxUsage.SelectedIndex + 1);
		}

		private void comboBoxProfile_SelectedIndexChanged(object sender, EventArgs e)
		{
			_EncodeParams.AVCParams.Profile = (MM_ENC_PROFILE)(comboBoxProfile.SelectedIndex + 1);
		}

		private void comboBoxBitRate_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (comboBoxBitRate.SelectedIndex)
			{
				case 0:
					_EncodeParams.AVCParams.TargetKbps = 100;
					break;

				case 1:
					_EncodeParams.AVCParams.TargetKbps = 500;
					break;

				case 2:
					_EncodeParams.AVCParams.TargetKbps = 1000;
					break;

				case 3:
					_EncodeParams.AVCParams.TargetKbps = 5000;
					break;

				case 4:
					_EncodeParams.AVCParams.TargetKbps = 10000;
					break;

				default:
					_EncodeParams.AVCParams.TargetKbps = 5000;
					break;
			}
		}

		/// <summary>
		/// Returns Cancel when nothing differs from the session's settings, so the caller sees OK
		/// only when something was changed.
		/// </summary>
		private void OKbutton_Click(object sender, EventArgs e)
		{
			if (!_EncodeParams.Equals(_session._parms._open.OpenParms.EncodeParams))
			{
				_session._parms._open.OpenParms.EncodeParams = _EncodeParams;

				DialogResult = DialogResult.OK;
			}
			else
			{
				DialogResult = DialogResult.Cancel;
			}
			Close();
		}

		private void Cancelbutton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;

			Close();
		}
	}
}
