/*
 * Shows a notification as a topmost, borderless popup. Popup loads the background and a type icon
 * from files under res/, sets the label text, lets a subclass add content, and then starts a
 * fade-in. Each fade runs on a new background thread whose name carries the direction, and it
 * sends every location and opacity change to the window's thread with Invoke. A WinForms timer on
 * the window's thread ends the display by starting a fade-out; the close button, Escape, Enter and
 * Hide start one too. Starting a fade aborts any fade still running, so only one runs at a time.
 */
namespace FenviVo.Common
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	/// <summary>
	/// Borderless, topmost form that fades in at the bottom-right of the primary screen's working
	/// area. It stays for the display duration and then fades out. A separate worker thread paces
	/// the fade and has the window's thread change the location and opacity.
	/// </summary>
	public class PopupNotifier : Form
	{
		/// <summary>
		/// Opacity moves in steps of 5 percent, so one fade makes 21 updates (0, 5, ..., 100).
		/// </summary>
		private const int OPACITY_MODIFICATION_STEP = 5;

		private string _bgImage = "";
		private System.Threading.Thread _thrdPopup = null;
		/// <summary>
		/// Sets the fade-in pace: each of the 21 steps sleeps PopupVelocity/20 ms, so 500/20 = 25
		/// ms, about half a second in all. Popup also adds this value to the display time.
		/// </summary>
		private int _popupVelocity = 500;
		private int _displayDuration = 5000;
		private System.Windows.Forms.Timer _displayControlTimer = null;
		private Notification _notification = null;
		private System.Windows.Forms.Button _btnClose;
		private System.Windows.Forms.Label _lblNotification;
		private System.Windows.Forms.PictureBox _imageHolder;
	
		[DllImport("User32.dll")] 
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		public PopupNotifier()
		{
			InitializeComponent();
			// init timer
			_displayControlTimer = new Timer();
			_displayControlTimer.Tick += new EventHandler(this.OnDisplayControlTimer);
			// place the popup out of visible screen ared if it gets visibke us error
			this.Location = new Point(this.Location.X, Screen.PrimaryScreen.Bounds.Bottom + 1);
			this.Opacity = 0;
			// Showing the form while it is transparent and below the screen creates its window
			// handle, which the fade thread's Invoke calls need.
			this.Visible = true;
		}

		public void Popup(Notification notification)
		{
			_notification = notification;
			_bgImage = @"res/notifier.png";
			try 
			{
				Image image = Image.FromFile(_bgImage);
				// the previous popup's image is released with its file
				if (null != this.BackgroundImage) this.BackgroundImage.Dispose();
				this.BackgroundImage = image;
				this.Size = new System.Drawing.Size(image.Width, image.Height);
			} 
			catch(Exception) {}

			try 
			{
				// The previous icon is disposed first; a type outside the four cases below leaves
				// no icon.
				if (null != _imageHolder.Image) _imageHolder.Image.Dispose();
				_imageHolder.Image = null;
				switch (_notification.Type)
				{
					case Notification.eType.tError:
						_imageHolder.Image = Image.FromFile(@"res/error.png");
						break;
					case Notification.eType.tWarning:
						_imageHolder.Image = Image.FromFile(@"res/warning.png");
						break;
					case Notification.eType.tInfo:
						_imageHolder.Image = Image.FromFile(@"res/info.png");
						break;
					case Notification.eType.tQuestion:
						_imageHolder.Image = Image.FromFile(@"res/question.png");
						break;
				}
			} 
			catch(Exception) {}

			// Types other than these four keep the label text of the previous popup.
			switch (_notification.Type)
			{
				case Notification.eType.tInfo:
				case Notification.eType.tWarning:
				case Notification.eType.tQuestion:
				case Notification.eType.tError:
					_lblNotification.Text = Convert.ToString(_notification.Data);
					break;
				default:
					break;
			}

			// -1 means stay until closed, because the timer gets int.MaxValue. Otherwise the
			// fade-in time is added: Duration 3000 with velocity 500 gives 3500 ms. A sum of zero
			// or less stops the timer, so the popup stays until closed.
			_displayDuration = (-1 == _notification.Duration) 
				? int.MaxValue : _notification.Duration + _popupVelocity;

			this.SetContent(_notification);
			// Stops a timer left running by an earlier popup before the new fade starts.
			SetDisplayControlTimer(-1);
			ShowWindow(true);
			SetDisplayControlTimer(_displayDuration);
		}

		public void Hide()
		{
			// Fades out only when the popup is at least partly visible.
			if (this.Opacity > 0) this.ShowWindow(false);
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing) 
				if (null != components) 
					components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PopupNotifier));
			this._btnClose = new System.Windows.Forms.Button();
			this._lblNotification = new System.Windows.Forms.Label();
			this._imageHolder = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this._btnClose.BackColor = System.Drawing.Color.Transparent;
			this._btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnClose.ForeColor = System.Drawing.Color.Black;
			this._btnClose.Location = new System.Drawing.Point(307, 11);
			this._btnClose.Name = "_btnClose";
			this._btnClose.Size = new System.Drawing.Size(17, 15);
			this._btnClose.TabIndex = 0;
			this._btnClose.TabStop = false;
			this._btnClose.Text = "X";
			this._btnClose.Click += new System.EventHandler(this.OnBtnClose);
			// 
			// lblNotification
			// 
			this._lblNotification.BackColor = System.Drawing.Color.Transparent;
			this._lblNotification.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblNotification.Location = new System.Drawing.Point(64, 17);
			this._lblNotification.Name = "_lblNotification";
			this._lblNotification.Size = new System.Drawing.Size(231, 109);
			this._lblNotification.TabIndex = 1;
			this._lblNotification.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// imageHolder
			// 
			this._imageHolder.BackColor = System.Drawing.Color.Transparent;
			this._imageHolder.Location = new System.Drawing.Point(11, 18);
			this._imageHolder.Name = "_imageHolder";
			this._imageHolder.Size = new System.Drawing.Size(32, 32);
			this._imageHolder.TabIndex = 2;
			this._imageHolder.TabStop = false;
			// 
			// PopupNotifier
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(329, 137);
			this.Controls.Add(this._imageHolder);
			this.Controls.Add(this._lblNotification);
			this.Controls.Add(this._btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "PopupNotifier";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			this.ResumeLayout(false);
		}
		#endregion
		
		private void OnBtnClose(object sender, EventArgs e)
		{
			ShowWindow(false);
		}

		private void PopupThreadProc()
		{
			try
			{
				// perform correct locating, on the window's thread as every change below
				this.Invoke(new MethodInvoker(delegate {
					this.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - this.Width - 5,
						Screen.PrimaryScreen.WorkingArea.Height - this.Height - 5); }));

				// ShowWindow stores "True" or "False" as the thread name, which is how the
				// direction reaches this thread.
				bool openWindow = bool.Parse(System.Threading.Thread.CurrentThread.Name);
      
				// Fade-out sleeps 0 ms per step, so it ends as fast as the 21 Invoke calls return.
				int velocity = (openWindow) ? (_popupVelocity/20) : 0;
				// bring window on top
				if (openWindow) this.Invoke(new MethodInvoker(delegate { PopupNotifier.SetForegroundWindow(this.Handle); }));
				// change opacity until final desired value is reached
				for (int i = 0; i <= 100; i += OPACITY_MODIFICATION_STEP)
				{
					// Fade-in goes 0.00, 0.05, ... 1.00; fade-out goes from 1.00 down to 0.00.
					this.Invoke(new MethodInvoker(delegate { this.Opacity = openWindow ? (i/100d) : (1 - i/100d); }));
					try 
					{
						System.Threading.Thread.Sleep(velocity);
					} 
					catch (Exception) {}
				}
			}
			catch (Exception) {}
		}

		private void SetDisplayControlTimer(int displayDuration)
		{
			if (displayDuration > 0)
			{
				_displayControlTimer.Interval = displayDuration;
				_displayControlTimer.Start();
			} else
				_displayControlTimer.Stop();
		}

		private void OnDisplayControlTimer(object sender, EventArgs e)
		{
			// Stopped so that the tick fires only once per popup.
			_displayControlTimer.Stop();
			ShowWindow(false);
		}

		private void ShowWindow(bool show)
		{
			// check for window is visible - no hide required
			if (!show)
				SetDisplayControlTimer(-1);
			// stop current tread
			try 
			{
				// Aborting the running fade keeps two threads from setting opacity against each
				// other.
				if (null != _thrdPopup)
				{
					_thrdPopup.Abort();
					_thrdPopup = null;
					// place the popup out of visible screen ared
					this.Location = new Point(this.Location.X, Screen.PrimaryScreen.Bounds.Bottom + 1);
				}
			} 
			catch (Exception) {}
			// start thread
			_thrdPopup = new System.Threading.Thread(new System.Threading.ThreadStart(this.PopupThreadProc));
			// store opening/closing action in thread name
			_thrdPopup.Name = show.ToString();
			// it waits on the window's thread, so it must not keep the program alive at exit
			_thrdPopup.IsBackground = true;
			_thrdPopup.Start();
		}

		/// <summary>
		/// Popup calls this after the label and icon are set and before the fade-in; subclasses
		/// override it to fill extra content.
		/// </summary>
		protected virtual void SetContent(Notification notification)
		{
			// nothing to show
		}

		/// <summary>
		/// Popup resets this to res/notifier.png on each call.
		/// </summary>
		public string BgImage
		{
			get { return _bgImage; }
			set { _bgImage = value; }
		}

		public int PopupVelocity
		{
			get { return _popupVelocity; }
			set { _popupVelocity = value; }
		}

		public Notification Notification
		{
			get { return _notification; }
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode) 
			{
				case Keys.Escape:
				case Keys.Enter:
					// Escape and Enter fade the popup out, as the close button does.
					ShowWindow(false);
					break;
				default:
					break;
			}
		}
	}
}
