/*
 * Shows the main frame's log time format in a modal form and, on OK, tests it by formatting the
 * current time, then stores it in the frame's settings and writes them to their file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Preferences: the time format of the status log. OK saves it to the window's settings file.
	/// </summary>
	public class SettingsDlg : System.Windows.Forms.Form
	{
		private MainFrame _mainFrame;

		public SettingsDlg(MainFrame mainFrame)
		{
			InitializeComponent();
			_mainFrame = mainFrame;
			_txtTimeFormat.Text = _mainFrame.Settings.TimeFormat;
		}

		#region Components designer initiated code
		private void InitializeComponent()
		{
			this._lblTimeFormat = new System.Windows.Forms.Label();
			this._txtTimeFormat = new System.Windows.Forms.TextBox();
			this._btnOK = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _lblTimeFormat
			// 
			this._lblTimeFormat.Location = new System.Drawing.Point(12, 20);
			this._lblTimeFormat.Name = "_lblTimeFormat";
			this._lblTimeFormat.Size = new System.Drawing.Size(100, 20);
			this._lblTimeFormat.Text = "Log time format";
			this._lblTimeFormat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtTimeFormat
			// 
			this._txtTimeFormat.Location = new System.Drawing.Point(115, 20);
			this._txtTimeFormat.Name = "_txtTimeFormat";
			this._txtTimeFormat.Size = new System.Drawing.Size(190, 20);
			this._txtTimeFormat.TabIndex = 0;
			// 
			// _btnOK
			// 
			this._btnOK.Location = new System.Drawing.Point(150, 60);
			this._btnOK.Name = "_btnOK";
			this._btnOK.TabIndex = 1;
			this._btnOK.Text = "OK";
			this._btnOK.Click += new System.EventHandler(this.OnBtnOK);
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.Location = new System.Drawing.Point(230, 60);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.TabIndex = 2;
			this._btnCancel.Text = "Cancel";
			// 
			// SettingsDlg
			// 
			this.AcceptButton = this._btnOK;
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 100);
			this.Controls.Add(this._lblTimeFormat);
			this.Controls.Add(this._txtTimeFormat);
			this.Controls.Add(this._btnOK);
			this.Controls.Add(this._btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Preferences";
			this.ResumeLayout(false);
		}
		#endregion

		#region Internal fields
		private Label _lblTimeFormat;
		private TextBox _txtTimeFormat;
		private Button _btnOK;
		private Button _btnCancel;
		#endregion

		/// <summary>
		/// A format that DateTime cannot use keeps the dialog open.
		/// </summary>
		private void OnBtnOK(object sender, System.EventArgs e)
		{
			try
			{
				// The formatted text is thrown away; the call only makes a format that DateTime
				// rejects raise FormatException before the settings change.
				DateTime.Now.ToString(_txtTimeFormat.Text);
			}
			catch(FormatException ex)
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			_mainFrame.Settings.TimeFormat = _txtTimeFormat.Text;
			_mainFrame.Settings.Save();
			this.DialogResult = DialogResult.OK;
		}
	}
}
