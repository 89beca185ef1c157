/*
 * A registration form control that loads its fields from the user settings reached through the
 * main frame and writes them back when the user registers. A click on Register, or Enter in any
 * wired field, runs the same handler. That handler checks that the two password boxes match,
 * copies every field into the settings, raises a register UI event on the main frame and then
 * disables the form. Combo box indexes are cast to and from the user enums, so item order matters.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FenviVo.Events;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	public class RegistrationPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Gives access to the shared settings, which are read in the constructor and written on
		/// Register, and receives the register UI event.
		/// </summary>
		MainFrame _mainFrame;
		private System.Windows.Forms.GroupBox _groupBox;
		private System.Windows.Forms.Label _lblLogin;
		private System.Windows.Forms.TextBox _txtLogin;
		private System.Windows.Forms.TextBox _txtPassword;
		private System.Windows.Forms.Label _lblPassword;
		private System.Windows.Forms.TextBox _txtPasswordConfirm;
		private System.Windows.Forms.Label _lblPasswordConfirm;
		private System.Windows.Forms.TextBox _txtFirstName;
		private System.Windows.Forms.Label _lblFirstName;
		private System.Windows.Forms.TextBox _txtLastName;
		private System.Windows.Forms.Label _lblLastName;
		private System.Windows.Forms.TextBox _txtEmail;
		private System.Windows.Forms.Label _lblEmail;
		private System.Windows.Forms.Label _lblGender;
		private System.Windows.Forms.Label _lblCountry;
		private System.Windows.Forms.ComboBox _cmbGender;
		private System.Windows.Forms.ComboBox _cmbCountry;
		private System.Windows.Forms.Button _btnRegister;
		private System.Windows.Forms.Label _lblLoginSuffix;
		private System.Windows.Forms.ComboBox _cmbAccessType;
		private System.Windows.Forms.Label _lblAccessType;
		/// <summary>
		/// Sits at the same spot as the login box but is wider, behind both it and the suffix
		/// label, so the two look like one field.
		/// </summary>
		private System.Windows.Forms.TextBox _txtLoginBackground;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RegistrationPanel(MainFrame mainFrame)
		{
			InitializeComponent();

			_mainFrame = mainFrame;
			// the box holds the part before the suffix that the label beside it shows
			_txtLogin.Text = _mainFrame.Control.Settings.User.Login.Replace("@members.example", "");
			_txtFirstName.Text = _mainFrame.Control.Settings.User.FirstName;
			_txtLastName.Text = _mainFrame.Control.Settings.User.LastName;
			_txtEmail.Text = _mainFrame.Control.Settings.User.Email;

			_cmbAccessType.Items.AddRange(new string[] {"Private", "Public"});
			// The index is cast back to the enum on Register. The combo is sorted, so the item
			// order must stay alphabetical for index and enum value to agree.
			_cmbAccessType.SelectedIndex = (int)_mainFrame.Control.Settings.User.AccessType;

			_cmbGender.Items.AddRange(new string[] {"Unspecified", "Male", "Female"});
			// Not sorted, so index 0, 1 and 2 round-trip to the gender enum in the order they are
			// added.
			_cmbGender.SelectedIndex = (int)_mainFrame.Control.Settings.User.Gender;

			// The combo is sorted, so index 0 is the alphabetically first country. An empty list
			// would make this assignment throw.
			_cmbCountry.Items.AddRange(new CountryListResolver().CountryList.ToArray(typeof(string)) as string[]);
			_cmbCountry.SelectedIndex = 0;
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._groupBox = new System.Windows.Forms.GroupBox();
			this._lblLoginSuffix = new System.Windows.Forms.Label();
			this._cmbCountry = new System.Windows.Forms.ComboBox();
			this._cmbGender = new System.Windows.Forms.ComboBox();
			this._lblCountry = new System.Windows.Forms.Label();
			this._lblGender = new System.Windows.Forms.Label();
			this._txtEmail = new System.Windows.Forms.TextBox();
			this._lblEmail = new System.Windows.Forms.Label();
			this._txtLastName = new System.Windows.Forms.TextBox();
			this._lblLastName = new System.Windows.Forms.Label();
			this._txtFirstName = new System.Windows.Forms.TextBox();
			this._lblFirstName = new System.Windows.Forms.Label();
			this._txtPasswordConfirm = new System.Windows.Forms.TextBox();
			this._lblPasswordConfirm = new System.Windows.Forms.Label();
			this._txtPassword = new System.Windows.Forms.TextBox();
			this._lblPassword = new System.Windows.Forms.Label();
			this._txtLogin = new System.Windows.Forms.TextBox();
			this._lblLogin = new System.Windows.Forms.Label();
			this._lblAccessType = new System.Windows.Forms.Label();
			this._cmbAccessType = new System.Windows.Forms.ComboBox();
			this._txtLoginBackground = new System.Windows.Forms.TextBox();
			this._btnRegister = new System.Windows.Forms.Button();
			this._groupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _groupBox
			// 
			this._groupBox.BackColor = System.Drawing.SystemColors.Control;
			this._groupBox.Controls.Add(this._lblLoginSuffix);
			this._groupBox.Controls.Add(this._cmbCountry);
			this._groupBox.Controls.Add(this._cmbGender);
			this._groupBox.Controls.Add(this._lblCountry);
			this._groupBox.Controls.Add(this._lblGender);
			this._groupBox.Controls.Add(this._txtEmail);
			this._groupBox.Controls.Add(this._lblEmail);
			this._groupBox.Controls.Add(this._txtLastName);
			this._groupBox.Controls.Add(this._lblLastName);
			this._groupBox.Controls.Add(this._txtFirstName);
			this._groupBox.Controls.Add(this._lblFirstName);
			this._groupBox.Controls.Add(this._txtPasswordConfirm);
			this._groupBox.Controls.Add(this._lblPasswordConfirm);
			this._groupBox.Controls.Add(this._txtPassword);
			this._groupBox.Controls.Add(this._lblPassword);
			this._groupBox.Controls.Add(this._txtLogin);
			this._groupBox.Controls.Add(this._lblLogin);
			this._groupBox.Controls.Add(this._lblAccessType);
			this._groupBox.Controls.Add(this._cmbAccessType);
			this._groupBox.Controls.Add(this._txtLoginBackground);
			this._groupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupBox.Location = new System.Drawing.Point(14, 8);
			this._groupBox.Name = "_groupBox";
			this._groupBox.Size = new System.Drawing.Size(410, 255);
			this._groupBox.TabIndex = 0;
			this._groupBox.TabStop = false;
			this._groupBox.Text = "Registration Info";
			// 
			// _lblLoginSuffix
			// 
			this._lblLoginSuffix.BackColor = System.Drawing.SystemColors.Window;
			this._lblLoginSuffix.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblLoginSuffix.Location = new System.Drawing.Point(292, 35);
			this._lblLoginSuffix.Name = "_lblLoginSuffix";
			this._lblLoginSuffix.Size = new System.Drawing.Size(93, 15);
			this._lblLoginSuffix.TabIndex = 15;
			this._lblLoginSuffix.Text = "@members.example";
			this._lblLoginSuffix.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _cmbCountry
			// 
			this._cmbCountry.BackColor = System.Drawing.SystemColors.Window;
			this._cmbCountry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbCountry.Location = new System.Drawing.Point(190, 211);
			this._cmbCountry.Name = "_cmbCountry";
			this._cmbCountry.Size = new System.Drawing.Size(197, 21);
			this._cmbCountry.Sorted = true;
			this._cmbCountry.TabIndex = 8;
			this._cmbCountry.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _cmbGender
			// 
			this._cmbGender.BackColor = System.Drawing.SystemColors.Window;
			this._cmbGender.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbGender.Location = new System.Drawing.Point(190, 188);
			this._cmbGender.Name = "_cmbGender";
			this._cmbGender.Size = new System.Drawing.Size(197, 21);
			this._cmbGender.TabIndex = 7;
			this._cmbGender.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblCountry
			// 
			this._lblCountry.BackColor = System.Drawing.SystemColors.Control;
			this._lblCountry.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblCountry.Location = new System.Drawing.Point(17, 211);
			this._lblCountry.Name = "_lblCountry";
			this._lblCountry.Size = new System.Drawing.Size(159, 20);
			this._lblCountry.TabIndex = 14;
			this._lblCountry.Text = "Country";
			this._lblCountry.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _lblGender
			// 
			this._lblGender.BackColor = System.Drawing.SystemColors.Control;
			this._lblGender.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblGender.Location = new System.Drawing.Point(17, 188);
			this._lblGender.Name = "_lblGender";
			this._lblGender.Size = new System.Drawing.Size(159, 20);
			this._lblGender.TabIndex = 12;
			this._lblGender.Text = "Gender";
			this._lblGender.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtEmail
			// 
			this._txtEmail.BackColor = System.Drawing.SystemColors.Window;
			this._txtEmail.Location = new System.Drawing.Point(190, 166);
			this._txtEmail.Name = "_txtEmail";
			this._txtEmail.Size = new System.Drawing.Size(197, 20);
			this._txtEmail.TabIndex = 6;
			this._txtEmail.Text = "";
			this._txtEmail.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblEmail
			// 
			this._lblEmail.BackColor = System.Drawing.SystemColors.Control;
			this._lblEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblEmail.Location = new System.Drawing.Point(17, 166);
			this._lblEmail.Name = "_lblEmail";
			this._lblEmail.Size = new System.Drawing.Size(159, 20);
			this._lblEmail.TabIndex = 10;
			this._lblEmail.Text = "Email";
			this._lblEmail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtLastName
			// 
			this._txtLastName.BackColor = System.Drawing.SystemColors.Window;
			this._txtLastName.Location = new System.Drawing.Point(190, 144);
			this._txtLastName.Name = "_txtLastName";
			this._txtLastName.Size = new System.Drawing.Size(197, 20);
			this._txtLastName.TabIndex = 5;
			this._txtLastName.Text = "";
			this._txtLastName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblLastName
			// 
			this._lblLastName.BackColor = System.Drawing.SystemColors.Control;
			this._lblLastName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblLastName.Location = new System.Drawing.Point(17, 144);
			this._lblLastName.Name = "_lblLastName";
			this._lblLastName.Size = new System.Drawing.Size(159, 20);
			this._lblLastName.TabIndex = 8;
			this._lblLastName.Text = "Last Name";
			this._lblLastName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtFirstName
			// 
			this._txtFirstName.BackColor = System.Drawing.SystemColors.Window;
			this._txtFirstName.Location = new System.Drawing.Point(190, 122);
			this._txtFirstName.Name = "_txtFirstName";
			this._txtFirstName.Size = new System.Drawing.Size(197, 20);
			this._txtFirstName.TabIndex = 4;
			this._txtFirstName.Text = "";
			this._txtFirstName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblFirstName
			// 
			this._lblFirstName.BackColor = System.Drawing.SystemColors.Control;
			this._lblFirstName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblFirstName.Location = new System.Drawing.Point(17, 122);
			this._lblFirstName.Name = "_lblFirstName";
			this._lblFirstName.Size = new System.Drawing.Size(159, 20);
			this._lblFirstName.TabIndex = 6;
			this._lblFirstName.Text = "First Name";
			this._lblFirstName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtPasswordConfirm
			// 
			this._txtPasswordConfirm.BackColor = System.Drawing.SystemColors.Window;
			this._txtPasswordConfirm.Location = new System.Drawing.Point(190, 77);
			this._txtPasswordConfirm.Name = "_txtPasswordConfirm";
			this._txtPasswordConfirm.PasswordChar = '*';
			this._txtPasswordConfirm.Size = new System.Drawing.Size(197, 20);
			this._txtPasswordConfirm.TabIndex = 2;
			this._txtPasswordConfirm.Text = "";
			this._txtPasswordConfirm.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblPasswordConfirm
			// 
			this._lblPasswordConfirm.BackColor = System.Drawing.SystemColors.Control;
			this._lblPasswordConfirm.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblPasswordConfirm.Location = new System.Drawing.Point(17, 77);
			this._lblPasswordConfirm.Name = "_lblPasswordConfirm";
			this._lblPasswordConfirm.Size = new System.Drawing.Size(159, 20);
			this._lblPasswordConfirm.TabIndex = 4;
			this._lblPasswordConfirm.Text = "Password Confirmation";
			this._lblPasswordConfirm.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtPassword
			// 
			this._txtPassword.BackColor = System.Drawing.SystemColors.Window;
			this._txtPassword.Location = new System.Drawing.Point(190, 55);
			this._txtPassword.Name = "_txtPassword";
			this._txtPassword.PasswordChar = '*';
			this._txtPassword.Size = new System.Drawing.Size(197, 20);
			this._txtPassword.TabIndex = 1;
			this._txtPassword.Text = "";
			this._txtPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblPassword
			// 
			this._lblPassword.BackColor = System.Drawing.SystemColors.Control;
			this._lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblPassword.Location = new System.Drawing.Point(17, 55);
			this._lblPassword.Name = "_lblPassword";
			this._lblPassword.Size = new System.Drawing.Size(159, 20);
			this._lblPassword.TabIndex = 2;
			this._lblPassword.Text = "Password";
			this._lblPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtLogin
			// 
			this._txtLogin.BackColor = System.Drawing.SystemColors.Window;
			this._txtLogin.Location = new System.Drawing.Point(190, 33);
			this._txtLogin.Name = "_txtLogin";
			this._txtLogin.Size = new System.Drawing.Size(102, 20);
			this._txtLogin.TabIndex = 0;
			this._txtLogin.Text = "";
			this._txtLogin.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _lblLogin
			// 
			this._lblLogin.BackColor = System.Drawing.SystemColors.Control;
			this._lblLogin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblLogin.Location = new System.Drawing.Point(17, 33);
			this._lblLogin.Name = "_lblLogin";
			this._lblLogin.Size = new System.Drawing.Size(159, 20);
			this._lblLogin.TabIndex = 0;
			this._lblLogin.Text = "Login";
			this._lblLogin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _lblAccessType
			// 
			this._lblAccessType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblAccessType.Location = new System.Drawing.Point(17, 99);
			this._lblAccessType.Name = "_lblAccessType";
			this._lblAccessType.Size = new System.Drawing.Size(159, 20);
			this._lblAccessType.TabIndex = 41;
			this._lblAccessType.Text = "Access Type";
			this._lblAccessType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _cmbAccessType
			// 
			this._cmbAccessType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbAccessType.Enabled = false;
			this._cmbAccessType.Location = new System.Drawing.Point(190, 99);
			this._cmbAccessType.Name = "_cmbAccessType";
			this._cmbAccessType.Size = new System.Drawing.Size(197, 21);
			this._cmbAccessType.Sorted = true;
			this._cmbAccessType.TabIndex = 3;
			this._cmbAccessType.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// _txtLoginBackground
			// 
			this._txtLoginBackground.BackColor = System.Drawing.SystemColors.Window;
			this._txtLoginBackground.Location = new System.Drawing.Point(190, 33);
			this._txtLoginBackground.Name = "_txtLoginBackground";
			this._txtLoginBackground.Size = new System.Drawing.Size(197, 20);
			this._txtLoginBackground.TabIndex = 42;
			this._txtLoginBackground.Text = "";
			// 
			// _btnRegister
			// 
			this._btnRegister.BackColor = System.Drawing.SystemColors.Control;
			this._btnRegister.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnRegister.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnRegister.Location = new System.Drawing.Point(349, 274);
			this._btnRegister.Name = "_btnRegister";
			this._btnRegister.TabIndex = 1;
			this._btnRegister.Text = "&Register";
			this._btnRegister.Click += new System.EventHandler(this.OnBtnRegister);
			this._btnRegister.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			// 
			// RegistrationPanel
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this._btnRegister);
			this.Controls.Add(this._groupBox);
			this.Name = "RegistrationPanel";
			this.Size = new System.Drawing.Size(437, 308);
			this._groupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			// Any exception from disposal, including the base call, is caught and ignored.
			try
			{
				if( disposing )
				{
					if(components != null)
						components.Dispose();
				}
			    base.Dispose( disposing );
			}
			catch(Exception)
			{
			} 
		}
		

		private void OnBtnRegister(object sender, System.EventArgs e)
		{
			// Exact, case-sensitive comparison; two empty boxes also pass.
			if(_txtPassword.Text.Equals(_txtPasswordConfirm.Text))
			{
				_mainFrame.Control.Settings.User.Guid = _mainFrame.Control.Settings.Guid;
				_mainFrame.Control.Settings.User.Login = _txtLogin.Text + "@members.example";
				_mainFrame.Control.Settings.User.Password = _txtPassword.Text;
				_mainFrame.Control.Settings.User.AccessType = (UserInfo.eAccessType)_cmbAccessType.SelectedIndex;
				_mainFrame.Control.Settings.User.FirstName = _txtFirstName.Text;
				_mainFrame.Control.Settings.User.LastName = _txtLastName.Text;
				_mainFrame.Control.Settings.User.Email = _txtEmail.Text;
				_mainFrame.Control.Settings.User.Gender = (UserInfo.eGender)_cmbGender.SelectedIndex;
				_mainFrame.Control.Settings.User.Country = (string)_cmbCountry.SelectedItem;
				// Raised only after every field is written, so a handler reading the settings sees
				// the new values.
				_mainFrame.HandleUIEvent(this, new UIEventArgs(UIEventArgs.eType.tRegister));
				// The form stays disabled until something calls SetEnabledMode(true).
				SetEnabledMode(false);
			}
			else
				MessageBox.Show("Invalid password confirmation", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		/// <summary>
		/// Setting Components in the View to given state
		/// </summary>
		/// <param name="enable">new state of components</param>
		public void SetEnabledMode(bool enable)
		{
			// The access type combo is not in this list, so it keeps the disabled state set in
			// InitializeComponent.
			_groupBox.Enabled = enable;
			_lblLogin.Enabled = enable;
			_txtLogin.Enabled = enable;
			_txtPassword.Enabled = enable;
			_lblPassword.Enabled = enable;
			_txtPasswordConfirm.Enabled = enable;
			_lblPasswordConfirm.Enabled = enable;
			_lblAccessType.Enabled = enable;
			_txtFirstName.Enabled = enable;
			_lblFirstName.Enabled = enable;
			_txtLastName.Enabled = enable;
			_lblLastName.Enabled = enable;
			_txtEmail.Enabled = enable;
			_lblEmail.Enabled = enable;
			_lblGender.Enabled = enable;
			_lblCountry.Enabled = enable;
			_cmbGender.Enabled = enable;
			_cmbCountry.Enabled = enable;
			_btnRegister.Enabled = enable;
		}
		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			// Enter runs the full Register path, password check included, from any control wired
			// to this handler.
			if(e.KeyCode == Keys.Enter)
			{
				OnBtnRegister(sender, EventArgs.Empty);
			}
		}
	}
}
