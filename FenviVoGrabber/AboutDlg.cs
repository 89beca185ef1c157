/*
 * Shows the program name and the version reported by the main frame's control, closing with a
 * single OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenviVo.Grabber
{
	/// <summary>
	/// The program's name and version.
	/// </summary>
	public class AboutDlg : System.Windows.Forms.Form
	{
		public AboutDlg(MainFrame mainFrame)
		{
			InitializeComponent();
			// The version is read once, when the dialog is built.
			_lblVersion.Text = "Version " + mainFrame.Control.Version;
		}

		#region Components designer initiated code
		private void InitializeComponent()
		{
			this._lblName = new System.Windows.Forms.Label();
			this._lblVersion = new System.Windows.Forms.Label();
			this._btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _lblName
			// 
			this._lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this._lblName.Location = new System.Drawing.Point(12, 15);
			this._lblName.Name = "_lblName";
			this._lblName.Size = new System.Drawing.Size(256, 23);
			this._lblName.Text = "FenviVo Grabber";
			this._lblName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// _lblVersion
			// 
			this._lblVersion.Location = new System.Drawing.Point(12, 42);
			this._lblVersion.Name = "_lblVersion";
			this._lblVersion.Size = new System.Drawing.Size(256, 20);
			this._lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// _btnOK
			// 
			this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOK.Location = new System.Drawing.Point(102, 75);
			this._btnOK.Name = "_btnOK";
			this._btnOK.TabIndex = 0;
			this._btnOK.Text = "OK";
			// 
			// AboutDlg
			// 
			this.AcceptButton = this._btnOK;
			this.CancelButton = this._btnOK;
			this.ClientSize = new System.Drawing.Size(280, 110);
			this.Controls.Add(this._lblName);
			this.Controls.Add(this._lblVersion);
			this.Controls.Add(this._btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.ResumeLayout(false);
		}
		#endregion

		#region Internal fields
		private Label _lblName;
		private Label _lblVersion;
		private Button _btnOK;
		#endregion
	}
}
