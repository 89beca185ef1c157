/*
 * Shows one grabber's profile in a modal form and, on OK, writes the edited values back to that
 * profile and has the GrabControl save its configuration. The constructor fills the encoder combo
 * box from GrabControl.EncoderProfiles in that list's own value order. OnBtnOK turns the selected
 * combo index straight back into a list index to read the key and name, so both sides depend on
 * that order staying the same.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Edits a grabber's profile. OK applies the values and saves the profiles; the caption then
	/// follows the alias. A failed save is reported through UIReflectionRequired. Cancel changes
	/// nothing.
	/// </summary>
	public class GrabberProfileDlg : System.Windows.Forms.Form
	{
		public event UICallbackEventHandler UIReflectionRequired;

		private GrabControl _grabControl;
		private Grabber _grabber;

		public GrabberProfileDlg(GrabControl grabControl, Grabber grabber)
		{
			InitializeComponent();
			_grabControl = grabControl;
			_grabber = grabber;

			GrabberProfile profile = _grabber.Profile;
			this.Text = profile.Alias;
			_txtAlias.Text = profile.Alias;
			foreach(string name in _grabControl.EncoderProfiles.Values)
				_cmbEncoderProfile.Items.Add(name);
			// IndexOfValue gives -1 when the stored profile name is no longer in the list; the
			// next line then picks the first entry, or leaves nothing selected if the list is
			// empty.
			_cmbEncoderProfile.SelectedIndex = _grabControl.EncoderProfiles.IndexOfValue(profile.EncoderProfile.Value);
			if(_cmbEncoderProfile.SelectedIndex < 0 && _cmbEncoderProfile.Items.Count > 0)
				_cmbEncoderProfile.SelectedIndex = 0;
			_chkSaveCapture.Checked = profile.SaveCapture;
			_txtCaptureDir.Text = profile.CaptureDir;
			_chkAlwaysOn.Checked = profile.AlwaysOn;
			// The stored time of day is moved onto today's date, so a time whose date is
			// DateTime.MinValue does not fall below the picker's MinDate and throw; the profile's
			// date part is dropped.
			_dtpOn.Value = DateTime.Today.Add(profile.On.TimeOfDay);
			_dtpOff.Value = DateTime.Today.Add(profile.Off.TimeOfDay);
		}

		#region Components designer initiated code
		private void InitializeComponent()
		{
			this._lblAlias = new System.Windows.Forms.Label();
			this._txtAlias = new System.Windows.Forms.TextBox();
			this._lblEncoderProfile = new System.Windows.Forms.Label();
			this._cmbEncoderProfile = new System.Windows.Forms.ComboBox();
			this._chkSaveCapture = new System.Windows.Forms.CheckBox();
			this._lblCaptureDir = new System.Windows.Forms.Label();
			this._txtCaptureDir = new System.Windows.Forms.TextBox();
			this._chkAlwaysOn = new System.Windows.Forms.CheckBox();
			this._lblOn = new System.Windows.Forms.Label();
			this._dtpOn = new System.Windows.Forms.DateTimePicker();
			this._lblOff = new System.Windows.Forms.Label();
			this._dtpOff = new System.Windows.Forms.DateTimePicker();
			this._btnOK = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _lblAlias
			// 
			this._lblAlias.Location = new System.Drawing.Point(12, 15);
			this._lblAlias.Name = "_lblAlias";
			this._lblAlias.Size = new System.Drawing.Size(100, 20);
			this._lblAlias.Text = "Alias";
			this._lblAlias.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtAlias
			// 
			this._txtAlias.Location = new System.Drawing.Point(115, 15);
			this._txtAlias.Name = "_txtAlias";
			this._txtAlias.Size = new System.Drawing.Size(220, 20);
			this._txtAlias.TabIndex = 0;
			// 
			// _lblEncoderProfile
			// 
			this._lblEncoderProfile.Location = new System.Drawing.Point(12, 45);
			this._lblEncoderProfile.Name = "_lblEncoderProfile";
			this._lblEncoderProfile.Size = new System.Drawing.Size(100, 20);
			this._lblEncoderProfile.Text = "Encoder profile";
			this._lblEncoderProfile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _cmbEncoderProfile
			// 
			this._cmbEncoderProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbEncoderProfile.Location = new System.Drawing.Point(115, 45);
			this._cmbEncoderProfile.Name = "_cmbEncoderProfile";
			this._cmbEncoderProfile.Size = new System.Drawing.Size(220, 21);
			this._cmbEncoderProfile.TabIndex = 1;
			// 
			// _chkSaveCapture
			// 
			this._chkSaveCapture.Location = new System.Drawing.Point(12, 75);
			this._chkSaveCapture.Name = "_chkSaveCapture";
			this._chkSaveCapture.Size = new System.Drawing.Size(200, 20);
			this._chkSaveCapture.TabIndex = 2;
			this._chkSaveCapture.Text = "Save capture";
			// 
			// _lblCaptureDir
			// 
			this._lblCaptureDir.Location = new System.Drawing.Point(12, 105);
			this._lblCaptureDir.Name = "_lblCaptureDir";
			this._lblCaptureDir.Size = new System.Drawing.Size(100, 20);
			this._lblCaptureDir.Text = "Capture folder";
			this._lblCaptureDir.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtCaptureDir
			// 
			this._txtCaptureDir.Location = new System.Drawing.Point(115, 105);
			this._txtCaptureDir.Name = "_txtCaptureDir";
			this._txtCaptureDir.Size = new System.Drawing.Size(220, 20);
			this._txtCaptureDir.TabIndex = 3;
			// 
			// _chkAlwaysOn
			// 
			this._chkAlwaysOn.Location = new System.Drawing.Point(12, 135);
			this._chkAlwaysOn.Name = "_chkAlwaysOn";
			this._chkAlwaysOn.Size = new System.Drawing.Size(200, 20);
			this._chkAlwaysOn.TabIndex = 4;
			this._chkAlwaysOn.Text = "Always on";
			// 
			// _lblOn
			// 
			this._lblOn.Location = new System.Drawing.Point(12, 165);
			this._lblOn.Name = "_lblOn";
			this._lblOn.Size = new System.Drawing.Size(100, 20);
			this._lblOn.Text = "On at";
			this._lblOn.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _dtpOn
			// 
			this._dtpOn.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this._dtpOn.Location = new System.Drawing.Point(115, 165);
			this._dtpOn.Name = "_dtpOn";
			this._dtpOn.ShowUpDown = true;
			this._dtpOn.Size = new System.Drawing.Size(100, 20);
			this._dtpOn.TabIndex = 5;
			// 
			// _lblOff
			// 
			this._lblOff.Location = new System.Drawing.Point(12, 195);
			this._lblOff.Name = "_lblOff";
			this._lblOff.Size = new System.Drawing.Size(100, 20);
			this._lblOff.Text = "Off at";
			this._lblOff.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _dtpOff
			// 
			this._dtpOff.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this._dtpOff.Location = new System.Drawing.Point(115, 195);
			this._dtpOff.Name = "_dtpOff";
			this._dtpOff.ShowUpDown = true;
			this._dtpOff.Size = new System.Drawing.Size(100, 20);
			this._dtpOff.TabIndex = 6;
			// 
			// _btnOK
			// 
			this._btnOK.Location = new System.Drawing.Point(180, 235);
			this._btnOK.Name = "_btnOK";
			this._btnOK.TabIndex = 7;
			this._btnOK.Text = "OK";
			this._btnOK.Click += new System.EventHandler(this.OnBtnOK);
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.Location = new System.Drawing.Point(260, 235);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.TabIndex = 8;
			this._btnCancel.Text = "Cancel";
			// 
			// GrabberProfileDlg
			// 
			this.AcceptButton = this._btnOK;
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(350, 270);
			this.Controls.Add(this._lblAlias);
			this.Controls.Add(this._txtAlias);
			this.Controls.Add(this._lblEncoderProfile);
			this.Controls.Add(this._cmbEncoderProfile);
			this.Controls.Add(this._chkSaveCapture);
			this.Controls.Add(this._lblCaptureDir);
			this.Controls.Add(this._txtCaptureDir);
			this.Controls.Add(this._chkAlwaysOn);
			this.Controls.Add(this._lblOn);
			this.Controls.Add(this._dtpOn);
			this.Controls.Add(this._lblOff);
			this.Controls.Add(this._dtpOff);
			this.Controls.Add(this._btnOK);
			this.Controls.Add(this._btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GrabberProfileDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion

		#region Internal fields
		private Label _lblAlias;
		private TextBox _txtAlias;
		private Label _lblEncoderProfile;
		private ComboBox _cmbEncoderProfile;
		private CheckBox _chkSaveCapture;
		private Label _lblCaptureDir;
		private TextBox _txtCaptureDir;
		private CheckBox _chkAlwaysOn;
		private Label _lblOn;
		private DateTimePicker _dtpOn;
		private Label _lblOff;
		private DateTimePicker _dtpOff;
		private Button _btnOK;
		private Button _btnCancel;
		#endregion

		private void OnBtnOK(object sender, System.EventArgs e)
		{
			GrabberProfile profile = _grabber.Profile;
			profile.Alias = _txtAlias.Text;
			// With an empty list SelectedIndex is -1, and the profile keeps its previous encoder
			// profile.
			if(_cmbEncoderProfile.SelectedIndex >= 0)
				profile.EncoderProfile = new KeyValue(_grabControl.EncoderProfiles.GetKey(_cmbEncoderProfile.SelectedIndex).ToString(),
					(string)_grabControl.EncoderProfiles.GetByIndex(_cmbEncoderProfile.SelectedIndex));
			profile.SaveCapture = _chkSaveCapture.Checked;
			profile.CaptureDir = _txtCaptureDir.Text;
			profile.AlwaysOn = _chkAlwaysOn.Checked;
			profile.On = _dtpOn.Value;
			profile.Off = _dtpOff.Value;
			// The save runs only after every field is set; if it fails, the new values stay on the
			// profile and the dialog still closes with OK.
			if(!_grabControl.SaveConfiguration() && UIReflectionRequired != null)
				UIReflectionRequired(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tShowPopupNotifier,
					new Notification("The grabber profiles could not be saved", Notification.eType.tError)));
			this.Text = profile.Alias;
			this.DialogResult = DialogResult.OK;
		}
	}
}
