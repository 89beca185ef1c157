/*
 * Shows the state of a single GrabControl instance in a tray-backed Windows Forms window and turns
 * the control's worker-thread events into UI changes. Main takes a named mutex so that only one
 * copy runs, then runs the form. The constructor builds the status bar, tray icon and message
 * labels. OnLoad, which runs after construction, gets the control, subscribes to its
 * ConnectivityChanged and UIReflectionRequired events and calls Init. Both events reach
 * ProcessUICallbackEvent on the UI thread, which swaps the centre area (grabber tabs, registration
 * panel or a message label), resizes the window and updates icons; Dispose unhooks the events,
 * destroys the control and saves UI settings.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FenviVo.Common;
using FenviVo.Net;
using FenviVo.Events;
/*******************************************/
namespace FenviVo.Grabber
/*******************************************/
{
	/*******************************************/
	public class MainFrame : System.Windows.Forms.Form
	/*******************************************/
	{
		// basic UI
		private enum eStateIcon {
			/// <summary>
			/// The order is the index into _iconApp: sError 0, sIdle 1, sBroadcast 2, matching the
			/// three files loaded in the constructor.
			/// </summary>
			sError, sIdle, sBroadcast
		};
		/// <summary>
		/// Matches ProcessUICallbackEvent so BeginInvoke can queue that method onto the UI thread
		/// with the event arguments as its one parameter.
		/// </summary>
		private delegate void ProcessEventArgs(System.EventArgs e);
		/// <summary>
		/// Width used for the message labels and for every state except Ready, which sizes the
		/// window from its tab control.
		/// </summary>
		private const int WIDTH = 444;
		/// <summary>
		/// Height for the states that show a one-label message: no device, connecting, recharge and
		/// disabled.
		/// </summary>
		private const int UNSPECIFIED_STATE_HEIGHT = 237;
		private const int REGISTRATION_STATE_HEIGHT = 517;
		/// <summary>
		/// Set in OnLoad and cleared in Dispose; HandleUIEvent checks it for null, while most
		/// handlers dereference it directly.
		/// </summary>
		private GrabControl _grabControl = null;
		/// <summary>
		/// Created on the first sRegistration state and reused after that.
		/// </summary>
		private RegistrationPanel _registrationPanel;
		private System.Windows.Forms.Label _lblMessage;
		private System.Windows.Forms.LinkLabel _lblLinkMessage;
		private System.Windows.Forms.TabControl _tabControlGrabbers;
		private System.Windows.Forms.StatusBar _statusBar;
		private System.Windows.Forms.StatusBarPanel _statusBarPanelInfo;
		private System.Windows.Forms.StatusBarPanel _statusBarPanelConnectivity;
		private System.Windows.Forms.StatusBarPanel _statusBarPanelSchedulerState;
		private System.Windows.Forms.StatusBarPanel _statusBarPanelSettings;
		/// <summary>
		/// Two entries loaded in InitStatusBar, indexed by the integer value of
		/// GrabControl.eSchedulerState.
		/// </summary>
		private System.Drawing.Icon[] _iconSchedulerState;
		/// <summary>
		/// Four entries from high to none, indexed by the integer value of
		/// ConnectivityEventArgs.eLevel.
		/// </summary>
		private System.Drawing.Icon[] _iconConnectivity;
		/// <summary>
		/// Three entries, indexed by the integer value of eStateIcon.
		/// </summary>
		private System.Drawing.Icon[] _iconApp;
		/// <summary>
		/// A synchronized queue created in OnLoad; WndProc empties it in FIFO order when
		/// WM_UI_CALLBACK arrives.
		/// </summary>
		private Queue _uiCallbackMessages;
		private PopupNotifier _notifier;
		/// <summary>
		/// Loaded from grabber_ui.xml in the constructor and saved in Dispose.
		/// </summary>
		private UISettings _settings = null;
		// taskbar_icon
		private NotifyIcon _taskbarIcon = null;
		/// <summary>
		/// The NotifyIcon registers with this container, so disposing it in Dispose also disposes
		/// the tray icon.
		/// </summary>
		private System.ComponentModel.Container components = null;
		// menu
		private System.Windows.Forms.MainMenu _menu;
		private System.Windows.Forms.MenuItem _menuItemFile;
		private System.Windows.Forms.MenuItem _menuItemHelp;
		private System.Windows.Forms.MenuItem _menuItemAbout;
		private System.Windows.Forms.MenuItem _menuItemExit;
		private System.Windows.Forms.MenuItem _menuItemScheduler;
		private System.Windows.Forms.MenuItem _menuItemShowWindow;
		private System.Windows.Forms.MenuItem _menuItemManual;
		private System.Windows.Forms.MenuItem _menuItemHomepage;
		private System.Windows.Forms.MenuItem _menuItemHelpSeparator;
		private System.Windows.Forms.MenuItem _menuItemSupport;
		private System.Windows.Forms.PictureBox _imageHolderLogo;
		private System.Windows.Forms.MenuItem _menuItemPreferences;
		private System.Windows.Forms.MenuItem _menuItemFileSeparator;
		// single instance flag
		private static System.Threading.Mutex _singleInstanceFlag;
		// WM
		private const int WM_USER = 0x0400;
		/// <summary>
		/// A private message id one above WM_USER, so it stays outside the system message range;
		/// WndProc handles it.
		/// </summary>
		private const int WM_UI_CALLBACK = WM_USER + 1;
		/// <summary>
		/// constructor
		/// </summary>
		/// <remarks> constructor </remarks>
		public MainFrame()
		/*******************************************/
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// InitStatusBar adds panels to _statusBar, which InitializeComponent creates, so it
			// must run after that call.
			InitStatusBar();

			// set logo
			try {
				// Replaces the designer's resource logo with the file on disk; if loading fails,
				// the resource image stays.
				_imageHolderLogo.Image = Image.FromFile("res/logo.png");
			} catch (Exception) {
			}
			// inject opacity counter to work with
			// parent screen context
			this.Opacity = 0;
			// allocate notifier
			_notifier = new PopupNotifier();
			// load ui settings 1st
			_settings = new UISettings("grabber_ui.xml");
			// Settings are loaded before the window is shown or any dialog reads them.
			_settings.Load();

			// taskbar icon
			try {
				// The slot order must match eStateIcon, because SetIcon indexes this array by that
				// enum.
				_iconApp = new Icon[3];
				_iconApp[0] = new Icon("res/app_err.ico");
				_iconApp[1] = new Icon("res/app_idle.ico");
				_iconApp[2] = new Icon("res/app-broadcast.ico");
			} catch (Exception) {
			}
			// The NotifyIcon below is tied to this container, which Dispose releases.
			components = new System.ComponentModel.Container();
			_taskbarIcon = new NotifyIcon(components);
			// The tray tooltip mirrors the caption; SetCaptionText keeps the two in step later.
			_taskbarIcon.Text = this.Text;
			_taskbarIcon.Visible = true;
			// Starts with the form's resource icon; the SetIcon call further down switches it to
			// the error icon.
			_taskbarIcon.Icon = this.Icon;
			// click handler
			_taskbarIcon.Click += new System.EventHandler(OnTaskBarIconClick);
			// context menu
			_menuItemExit = new MenuItem("E&xit", new System.EventHandler(OnMenuExit));
			// Its Checked flag follows the scheduler state in ProcessUICallbackEvent.
			_menuItemScheduler = new MenuItem("S&cheduler", new System.EventHandler(OnMenuScheduler));
			_menuItemShowWindow = new MenuItem("&Show Window", new System.EventHandler(OnMenuShowWindow));
			_taskbarIcon.ContextMenu = new ContextMenu();
			_taskbarIcon.ContextMenu.MenuItems.Add(_menuItemShowWindow);
			_taskbarIcon.ContextMenu.MenuItems.Add(new MenuItem("-"));
			// The tray menu holds Show Window, a separator and Exit; a menu item has only one
			// parent, so the File menu gets a clone of Exit.
			_taskbarIcon.ContextMenu.MenuItems.Add(_menuItemExit);
			// file menu
			_menuItemFile.MenuItems.Add(_menuItemExit.CloneMenu());

			// set icon
			SetIcon(eStateIcon.sError);

			// custom UI
			_lblMessage = new Label();
			// Both labels sit in the same area below the logo; ProcessUICallbackEvent adds only
			// one of them at a time, after ClearCenter.
			_lblMessage.BackColor = this.BackColor;
			_lblMessage.Location = new Point(0, _imageHolderLogo.Height+10);
			_lblMessage.Size = new Size(WIDTH, 60);
			_lblMessage.TextAlign = ContentAlignment.MiddleCenter;
			// Keeps the default font family but sets it to 10 points bold.
			_lblMessage.Font = new Font(_lblMessage.Font.Name, 10.0f, FontStyle.Bold);
			//
			_lblLinkMessage = new LinkLabel();
			_lblLinkMessage.BackColor = this.BackColor;
			_lblLinkMessage.Location = new Point(0, _imageHolderLogo.Height+10);
			_lblLinkMessage.Size = new Size(WIDTH, 60);
			_lblLinkMessage.TextAlign = ContentAlignment.MiddleCenter;
			// This label appears only in the recharge state.
			_lblLinkMessage.Font = new Font(_lblLinkMessage.Font.Name, 10.0f, FontStyle.Regular);
			_lblLinkMessage.Click +=new EventHandler(OnLblLinkMessageClick);
		}

		/// <summary>
		/// Appends the stored login as a query parameter to the recharge page address and opens it
		/// with the shell's default handler; any failure is shown as an error popup.
		/// </summary>
		public void OnLblLinkMessageClick(object sender, EventArgs e)
		/*******************************************/
		{
			// open URL
			try {
				Process.Start("http://www.stream-service.example/recharge.aspx?"
							    + "login=" + _grabControl.Settings.User.Login);
			} catch (Exception ex) {
				// Called directly, because click handlers already run on the UI thread.
				ProcessUICallbackEvent(new UICallbackEventArgs(
				                           UICallbackEventArgs.eType.tShowPopupNotifier,
				                           new Notification(ex.Message, Notification.eType.tError)));
			}

		}

		/// <summary>
		/// Passes UI events on to the control; they are dropped until OnLoad has set _grabControl.
		/// </summary>
		public void HandleUIEvent(object sender, UIEventArgs e)
		/*******************************************/
		{
			if(null!=_grabControl)
				_grabControl.OnUIEvent(sender, e);
		}
		/// <summary>
		/// network connectivity changed
		/// </summary>
		private void OnConnectivityChanged(object sender, ConnectivityEventArgs e)
		/*******************************************/
		{
			// check if called from worker thread
			// proceed with UI reflection from
			// parent-thread if needed
			if (this.InvokeRequired) {
				// BeginInvoke posts the call and returns without waiting, so the raising worker
				// thread never blocks on the UI thread.
				this.BeginInvoke(new ProcessEventArgs(this.ProcessUICallbackEvent),
				                 new object[]{e});
			} else {
				// Already on the UI thread, so the event is handled in place.
				ProcessUICallbackEvent(e);
			}
		}
		/// <summary>
		/// ui event to be reflected
		/// </summary>
		private void OnUICallbackEvent(object sender, UICallbackEventArgs e)
		/*******************************************/
		{
			// check if called from worker thread
			// proceed with UI reflection from
			// parent-thread if needed
			if (this.InvokeRequired) {
				// Grabber panels created in the Ready state subscribe to this same handler, so
				// their events go through the same thread check.
				this.BeginInvoke(new ProcessEventArgs(this.ProcessUICallbackEvent),
				                 new object[]{e});
			} else {
				ProcessUICallbackEvent(e);
			}
		}

		/// <summary>
		/// Loads the status bar icons and adds four panels in this order: info, settings, scheduler
		/// state and connectivity. PanelClick then tells them apart by identity.
		/// </summary>
		private void InitStatusBar()
		/*******************************************/
		{

			// scheduler state
			try {
				// Index 0 is the "on" icon and index 1 the "off" icon.
				_iconSchedulerState = new Icon[2];
				_iconSchedulerState[0] = new Icon("res/scheduler_on.ico");
				_iconSchedulerState[1] = new Icon("res/scheduler_off.ico");
			} catch (Exception) {
			}

			// connectivity
			try {
				_iconConnectivity = new Icon[4];
				_iconConnectivity[0] = new Icon("res/conn_high.ico");
				_iconConnectivity[1] = new Icon("res/conn_med.ico");
				_iconConnectivity[2] = new Icon("res/conn_low.ico");
				_iconConnectivity[3] = new Icon("res/conn_none.ico");
			} catch (Exception) {
			}

			// status bar
			_statusBarPanelInfo = new StatusBarPanel();
			// Spring takes all remaining width, so the three icon panels stay at the size of their
			// contents.
			_statusBarPanelInfo.AutoSize = StatusBarPanelAutoSize.Spring;
			_statusBar.Panels.Add(_statusBarPanelInfo);

			_statusBarPanelSettings = new StatusBarPanel();
			_statusBarPanelSettings.ToolTipText = "Preferences";
			_statusBarPanelSettings.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelSettings);
			try {
				// If the file cannot be loaded, the form's own icon is used instead.
				_statusBarPanelSettings.Icon = new Icon("res/settings.ico");
			} catch (Exception) {
				_statusBarPanelSettings.Icon = this.Icon;
			}

			// The initial icon is set from the sManual entry before any scheduler event arrives.
			_statusBarPanelSchedulerState = new StatusBarPanel();
			_statusBarPanelSchedulerState.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelSchedulerState);
			// It starts with the "off" icon.
			_statusBarPanelSchedulerState.Icon = _iconSchedulerState[(int)GrabControl.eSchedulerState.sManual];

			_statusBarPanelConnectivity = new StatusBarPanel();
			_statusBarPanelConnectivity.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelConnectivity);
			// Shows the no-connectivity icon until the first ConnectivityChanged event.
			_statusBarPanelConnectivity.Icon = _iconConnectivity[(int)ConnectivityEventArgs.eLevel.lNone];
			//
			_statusBar.PanelClick +=new StatusBarPanelClickEventHandler(OnStatusBarPanelClick);

			// make UI visible
			_statusBar.ShowPanels = true;
		}

		/// <summary>
		/// left mouse button click
		/// </summary>
		private void OnTaskBarIconClick(object Sender, EventArgs e)
		/*******************************************/
		{
			// ShowWindow fades the window in and adds it to the taskbar; Activate then brings it
			// to the front.
			ShowWindow(true);
			this.Activate();
		}

		///<summary>
		/// Clean up any resources being used
		/// </summary>
		protected override void Dispose(bool disposing)
		/*******************************************/
		{
			try {
				// Event handlers are detached before the control instance is destroyed, so late
				// events do not reach a disposed form. Any exception here, including a null
				// control, is swallowed; the base dispose still runs.
				if (disposing) {
					// unhook events
					_grabControl.ConnectivityChanged -= new ConnectivityEventHandler(OnConnectivityChanged);
					// Removing with a new delegate instance works because delegate equality
					// compares the target and the method.
					_grabControl.UIReflectionRequired -= new UICallbackEventHandler(OnUICallbackEvent);
					// stop timer
					_grabControl.StopScheduledTasks();
					// destroy control 1st
					GrabControl.DestroyInstance();
					// Cleared so that HandleUIEvent ignores any later UI events.
					_grabControl = null;
					// save UI settings
					_settings.Save();
					// releaase stuff
					if(components != null)
						components.Dispose();
				}
			} catch (Exception) {
			}
			// call base
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		/*******************************************/
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainFrame));
			this._statusBar = new System.Windows.Forms.StatusBar();
			this._menu = new System.Windows.Forms.MainMenu();
			this._menuItemFile = new System.Windows.Forms.MenuItem();
			this._menuItemPreferences = new System.Windows.Forms.MenuItem();
			this._menuItemFileSeparator = new System.Windows.Forms.MenuItem();
			this._menuItemHelp = new System.Windows.Forms.MenuItem();
			this._menuItemAbout = new System.Windows.Forms.MenuItem();
			this._menuItemHelpSeparator = new System.Windows.Forms.MenuItem();
			this._menuItemManual = new System.Windows.Forms.MenuItem();
			this._menuItemHomepage = new System.Windows.Forms.MenuItem();
			this._menuItemSupport = new System.Windows.Forms.MenuItem();
			this._imageHolderLogo = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			//
			// _statusBar
			//
			this._statusBar.Location = new System.Drawing.Point(0, 354);
			this._statusBar.Name = "_statusBar";
			this._statusBar.ShowPanels = true;
			this._statusBar.Size = new System.Drawing.Size(438, 22);
			this._statusBar.SizingGrip = false;
			this._statusBar.TabIndex = 2;
			//
			// _menu
			//
			this._menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this._menuItemFile,
				this._menuItemHelp});
			//
			// _menuItemFile
			//
			this._menuItemFile.Index = 0;
			this._menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this._menuItemPreferences,
				this._menuItemFileSeparator});
			this._menuItemFile.Text = "&File";
			//
			// _menuItemPreferences
			//
			this._menuItemPreferences.Index = 0;
			this._menuItemPreferences.Text = "&Preferences";
			this._menuItemPreferences.Click += new System.EventHandler(this.OnMenuPreferences);
			//
			// _menuItemFileSeparator
			//
			this._menuItemFileSeparator.Index = 1;
			this._menuItemFileSeparator.Text = "-";
			//
			// _menuItemHelp
			//
			this._menuItemHelp.Index = 1;
			this._menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this._menuItemAbout,
				this._menuItemHelpSeparator,
				this._menuItemManual,
				this._menuItemHomepage,
				this._menuItemSupport});
			this._menuItemHelp.Text = "&Help";
			//
			// _menuItemAbout
			//
			this._menuItemAbout.Index = 0;
			this._menuItemAbout.Text = "&About";
			this._menuItemAbout.Click += new System.EventHandler(this.OnMenuAbout);
			//
			// _menuItemHelpSeparator
			//
			this._menuItemHelpSeparator.Index = 1;
			this._menuItemHelpSeparator.Text = "-";
			//
			// _menuItemManual
			//
			this._menuItemManual.Index = 2;
			this._menuItemManual.Text = "User &Manual";
			this._menuItemManual.Click += new System.EventHandler(this.OnMenuManual);
			//
			// _menuItemHomepage
			//
			this._menuItemHomepage.Index = 3;
			this._menuItemHomepage.Text = "&Homepage";
			this._menuItemHomepage.Click += new System.EventHandler(this.OnMenuHomepage);
			//
			// _menuItemSupport
			//
			this._menuItemSupport.Index = 4;
			this._menuItemSupport.Text = "&Support";
			this._menuItemSupport.Click += new System.EventHandler(this.OnMenuSupport);
			//
			// _imageHolderLogo
			//
			this._imageHolderLogo.Cursor = System.Windows.Forms.Cursors.Hand;
			this._imageHolderLogo.Dock = System.Windows.Forms.DockStyle.Top;
			this._imageHolderLogo.Image = ((System.Drawing.Image)(resources.GetObject("_imageHolderLogo.Image")));
			this._imageHolderLogo.Location = new System.Drawing.Point(0, 0);
			this._imageHolderLogo.Name = "_imageHolderLogo";
			this._imageHolderLogo.Size = new System.Drawing.Size(438, 81);
			this._imageHolderLogo.TabIndex = 3;
			this._imageHolderLogo.TabStop = false;
			this._imageHolderLogo.Click += new System.EventHandler(this.OnLogoHolderClick);
			//
			// MainFrame
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(438, 376);
			this.Controls.Add(this._imageHolderLogo);
			this.Controls.Add(this._statusBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this._menu;
			this.Name = "MainFrame";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FenviVo";
			this.Load += new System.EventHandler(this.OnLoad);
			this.VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
			this.ResumeLayout(false);

		}

		#endregion

		#region mode/session manipulation

		/// <summary>
		/// Win32 message-sending imports that take a raw window handle and message id.
		/// </summary>
		[DllImport("User32.dll")]
		static extern bool SendMessage(IntPtr hWnd, IntPtr msg,
		                               IntPtr wParam, IntPtr lParam);

		[DllImport("User32.dll")]
		static extern bool PostMessage(IntPtr hWnd, IntPtr msg,
		                               IntPtr wParam, IntPtr lParam);

		#endregion

		#region main func

		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		private static void Main()
		/*******************************************/
		{
			// ensure only one single copy of
			// this application is running
			bool createdNew;
			// flag to block another instance of this app
			_singleInstanceFlag = new System.Threading.Mutex(true, "fenvivograbber",
			        out createdNew);
			// createdNew is true only if this process created the named mutex. The static field
			// keeps the mutex referenced while the form runs, so a second launch sees it as owned.
			if (createdNew) {
				MainFrame frame = new MainFrame();
				// Run the application
				System.Windows.Forms.Application.Run(frame);
			} else {
				// A second launch shows this notice and returns from Main without creating a form.
				MessageBox.Show("Only one FenviVo Grabber instance is allowed.\n"
				                + "Current one will be closed immediately.",
				                "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
		#endregion

		#region UI

		/// <summary>
		/// Clicking the scheduler panel toggles the scheduler only when at least one grabber exists
		/// and the control is Ready; otherwise the click does nothing. Clicking the settings panel
		/// opens preferences.
		/// </summary>
		private void OnStatusBarPanelClick(object sender,
		                                   StatusBarPanelClickEventArgs e)
		/*******************************************/
		{

			// scheduler toggle
			if (_statusBarPanelSchedulerState.Equals(e.StatusBarPanel)) {
				if ((_grabControl.Grabbers.Count > 0) &&
				        (GrabControl.eState.sReady == _grabControl.State)) {
					// set enabled
					if (!_grabControl.IsSchedulerActive) {
						_grabControl.StartScheduledTasks();
					} else {
						_grabControl.StopScheduledTasks();
					}
				}
				// Returns so the scheduler panel is never also tested as the settings panel.
				return;
			}

			// settings
			if (_statusBarPanelSettings.Equals(e.StatusBarPanel)) {
				// A modal dialog owned by this form.
				new SettingsDlg(this).ShowDialog();
			}
		}

		private void OnVisibleChanged(object sender,
		                              System.EventArgs e)
		/*******************************************/
		{}

		/// <summary>
		/// Win32 system-command message and its minimize command value.
		/// </summary>
		private const int WM_SYSCOMMAND = 0x0112;
		private const int SC_MINIMIZE = 0xF020;

		protected override void WndProc(ref Message m)
		/*******************************************/
		{
			try {
				switch (m.Msg) {
				case WM_SYSCOMMAND:
					int wparam = m.WParam.ToInt32();
					if (wparam == SC_MINIMIZE) {
						// hide window on minimize
						ShowWindow(false);
						// Returns without calling the base, so Windows never minimizes the window;
						// it fades out and leaves the taskbar, and the tray icon brings it back.
						return;
					}
					break;

				// Handles every queued event in arrival order, then returns without passing the
				// message to the base.
				case WM_UI_CALLBACK:
					// execute all events wait
					// for processing (FIFO)
					while (_uiCallbackMessages.Count > 0) {
						ProcessUICallbackEvent(
						    (EventArgs)_uiCallbackMessages.Dequeue());
					}
					return;
				}

				// call back
				base.WndProc(ref m);

			} catch (Exception) {
			}
		}
		/// ui callback event
		private void ProcessUICallbackEvent(System.EventArgs e)
		/*******************************************/
		{

			// Exceptions from any event type are caught at the end of this method.
			try {
				// on ui callback event

				if (e is UICallbackEventArgs) {
					UICallbackEventArgs ee = (UICallbackEventArgs) e;
					// display event
					switch (ee.Type) {

					case UICallbackEventArgs.eType.tShowPopupNotifier:
						// Data must be a Notification; any other type throws and is caught and
						// logged below.
						_notifier.Popup((Notification)ee.Data);
						break;

					case UICallbackEventArgs.eType.tHidePopupNotifier:
						_notifier.Hide();
						break;

					// Prefills the dialog with the part of the login before the member suffix when
					// the login ends with it, and with an empty string otherwise; the password
					// always starts blank. OK stores both values and sends tAuthenticate, while
					// Cancel disposes the form.
					case UICallbackEventArgs.eType.tCollectCredentials:
						CredentialsDlg dlg = new CredentialsDlg();
						// user login
						// get @part only if any
						dlg.Login = _grabControl.Settings.User.Login
						            .EndsWith("@members.example")
						            ? _grabControl.Settings.User.Login.Substring(0,
						                    _grabControl.Settings.User.Login.IndexOf("@members.example"))
						            : "";
						// user password
						dlg.Password = "";
						// show modal
						if (DialogResult.OK == dlg.ShowDialog(this)) {
							// set credentials
							_grabControl.Settings.User.Login = dlg.Login;
							// Stored exactly as typed; the suffix is not added back here.
							_grabControl.Settings.User.Password = dlg.Password;
							// and update device profile
							this.HandleUIEvent(this, new UIEventArgs(
							                       UIEventArgs.eType.tAuthenticate));
						} else {
							// quit
							this.Dispose();
						}
						break;

					case UICallbackEventArgs.eType.tGrabberModeChanged:
						// The string form of Data is parsed as a byte and cast to the enum, so "0"
						// gives value 0. Any mode other than mOff shows the broadcast icon.
						FenviVo.Common.eMode mode =
						    (FenviVo.Common.eMode) byte.Parse(ee.Data.ToString());
						// set icon
						SetIcon(mode == FenviVo.Common.eMode.mOff ?
						        eStateIcon.sIdle : eStateIcon.sBroadcast);
						break;

					case UICallbackEventArgs.eType.tSetStatusMessage:
						// The info panel spans the free width of the status bar.
						_statusBarPanelInfo.Text = ee.Data.ToString();
						break;

					case UICallbackEventArgs.eType.tSchedulerStateChanged:
						// Parsed in the same way as the mode. A non-numeric value or one above 255
						// throws and is logged below.
						GrabControl.eSchedulerState state =
						    (GrabControl.eSchedulerState) byte.Parse(ee.Data.ToString());
						// set scheduler state icon
						if (!_statusBarPanelSchedulerState.Icon.Equals(_iconSchedulerState[(int)state])) {
							// The icon is reassigned only when it differs from the target entry.
							_statusBarPanelSchedulerState.Icon = _iconSchedulerState[(int)state];
						}
						// The tooltip reads On only for sAuto; every other state reads Off.
						_statusBarPanelSchedulerState.ToolTipText =
						    state == GrabControl.eSchedulerState.sAuto ? "Scheduler On" : "Scheduler Off";
						// scheduler toggle menu item
						_menuItemScheduler.Checked =
						    state == GrabControl.eSchedulerState.sAuto;
						break;

					// Shows the registration panel made in the sRegistration case; unlike that
					// case, it leaves the window size unchanged.
					case UICallbackEventArgs.eType.tCollectUserInfo:
						ClearCenter();
						// show registration panel
						this.Controls.Add(_registrationPanel);
						_registrationPanel.SetEnabledMode(true);
						SetIcon(eStateIcon.sError);
						ShowWindow(true);
						break;

					case UICallbackEventArgs.eType.tControlStateChanged:
						GrabControl.eState gcState = (GrabControl.eState) byte.Parse(ee.Data.ToString());
						// The caption is set first, for every state, including values that have no
						// case below.
						SetCaptionText(gcState);
						switch (gcState) {

						case GrabControl.eState.sReady:
							ClearCenter();
							// Builds one tab per grabber; with no grabbers, a message is shown
							// instead.
							if (_grabControl.Grabbers.Count > 0) {
								// prepare tab control, in place of the one an earlier Ready built
								if (null != _tabControlGrabbers)
									_tabControlGrabbers.Dispose();
								// A new tab control is built on each Ready state, so the tabs
								// always follow the control's current grabber list.
								_tabControlGrabbers = new System.Windows.Forms.TabControl();
								_tabControlGrabbers.Location = new System.Drawing.Point(5,
								                               _imageHolderLogo.Height + 7);
								// The size comes from a throwaway GrabberPanel built with null
								// arguments, plus 10 and 15 pixels. For a 400x300 panel, the tab
								// control is 410x315 and the window becomes 425 wide and
								// 81+7+315+82 = 485 high, given the 81-pixel logo.
								_tabControlGrabbers.Size = new System.Drawing.Size(
								    new GrabberPanel(null, null, null).Width + 10,
								    new GrabberPanel(null, null, null).Height + 15);
								_tabControlGrabbers.TabIndex = 0;
								this.Size = new System.Drawing.Size(_tabControlGrabbers.Width + 15,
								                                    _imageHolderLogo.Height + 7 + _tabControlGrabbers.Height + 82);
								// create grabber tabs
								foreach (Grabber grabber in _grabControl.Grabbers) {
									GrabberPanel panel = new GrabberPanel(this, _grabControl, grabber);
									// Panel events go through the same marshalling handler as the
									// control's own events.
									panel.UIReflectionRequired += new UICallbackEventHandler(OnUICallbackEvent);
									panel.Dock = DockStyle.Fill;
									// Each tab is captioned with its grabber's profile alias.
									TabPage tab = new TabPage(grabber.Profile.Alias);
									tab.BackColor = this.BackColor;
									tab.Controls.Add(panel);
									_tabControlGrabbers.TabPages.Add(tab);
								}
								this.Controls.Add(_tabControlGrabbers);
								SetIcon(eStateIcon.sIdle);
							} else {
								// With zero grabbers, the window shows this message with the error
								// icon and makes itself visible.
								_lblMessage.Text = "No device found :-(";
								this.Controls.Add(_lblMessage);
								SetIcon(eStateIcon.sError);
								this.Size = new System.Drawing.Size(WIDTH, UNSPECIFIED_STATE_HEIGHT);
								ShowWindow(true);
							}
							// Refreshed here because the Ready state may follow a change in the
							// scheduler.
							_statusBarPanelSchedulerState.ToolTipText =
							    _grabControl.IsSchedulerActive ? "Scheduler On" : "Scheduler Off";
							break;

						// While disconnected, the window shows a connecting message but is not
						// forced into view.
						case GrabControl.eState.sDisconnected:
							ClearCenter();
							SetIcon(eStateIcon.sError);
							this.Controls.Add(_lblMessage);
							_lblMessage.Text = "Connecting...";
							this.Size = new System.Drawing.Size(WIDTH, UNSPECIFIED_STATE_HEIGHT);
							break;

						// The link label's click handler opens the recharge page.
						case GrabControl.eState.sRecharge:
							ClearCenter();
							SetIcon(eStateIcon.sError);
							this.Controls.Add(_lblLinkMessage);
							_lblLinkMessage.Text = "Service is expired.\n"
							                       + "Click here to recharge.";
							this.Size = new System.Drawing.Size(WIDTH, UNSPECIFIED_STATE_HEIGHT);
							ShowWindow(true);
							break;

						case GrabControl.eState.sDisabled:
							ClearCenter();
							SetIcon(eStateIcon.sError);
							this.Controls.Add(_lblMessage);
							_lblMessage.Text = "Disabled";
							this.Size = new System.Drawing.Size(WIDTH, UNSPECIFIED_STATE_HEIGHT);
							ShowWindow(true);
							break;

						// The panel is created once, 27 pixels below the logo; later registration
						// states reuse it.
						case GrabControl.eState.sRegistration:
							ClearCenter();
							if (null == _registrationPanel) {
								_registrationPanel = new RegistrationPanel(this);
								_registrationPanel.Location = new Point(0, _imageHolderLogo.Height + 27);
							}
							this.Controls.Add(_registrationPanel);
							_registrationPanel.SetEnabledMode(true);
							SetIcon(eStateIcon.sError);
							this.Size = new System.Drawing.Size(WIDTH, REGISTRATION_STATE_HEIGHT);
							ShowWindow(true);
							break;
						}
						// repaint
						this.Refresh();
						// The repaint runs after any state change, including states with no case.
						break;

					default:
						break;
					}
					// Returns so that a UICallbackEventArgs is never also tested as connectivity.
					return;
				}

				//
				if (e is ConnectivityEventArgs) {
					// Sets the icon for the level. The tooltip shows the half roundtrip: 250 gives
					// "250 ms", while 2500 is divided by 1000 and shown with "sec".
					ConnectivityEventArgs ee = (ConnectivityEventArgs) e;
					// connectivity state
					if (!_statusBarPanelConnectivity.Icon.Equals(_iconConnectivity[(int)ee.Level])) {
						_statusBarPanelConnectivity.Icon = _iconConnectivity[(int)ee.Level];
					}
					_statusBarPanelConnectivity.ToolTipText = String.Format("{0} {1}",
					        ee.HalfRoundtrip < 1000 ? ee.HalfRoundtrip : ee.HalfRoundtrip / 1000,
					        ee.HalfRoundtrip < 1000 ? "ms" : "sec");
					return;
				}
			} catch (Exception ex) {
				// dump exception
				Console.WriteLine(ex.Message);
				// The exception is logged to the console and swallowed, so one bad event does not
				// stop later ones.
				Console.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// Builds "FenviVo - tip" for the five known states, with the login as the tip when Ready;
		/// any other state leaves just "FenviVo". The tray tooltip is then set to match.
		/// </summary>
		private void SetCaptionText(GrabControl.eState state)
		/*******************************************/
		{
			// caption
			string caption = "FenviVo";
			// tip
			string tip = "";
			//
			switch (state) {
			case GrabControl.eState.sReady:
				tip = _grabControl.Settings.User.Login;
				break;
			case GrabControl.eState.sDisconnected:
				tip = "connecting...";
				break;
			case GrabControl.eState.sRecharge:
				tip = "service expired";
				break;
			case GrabControl.eState.sDisabled:
				tip = "service disabled";
				break;
			case GrabControl.eState.sRegistration:
				tip = "registration";
				break;
			}
			//
			if (!tip.Equals("")) {
				this.Text = String.Format("{0} - {1}", caption, tip);
			} else {
				this.Text = caption;
			}
			// set taskbar icon caption
			_taskbarIcon.Text = this.Text;
		}

		/// <summary>
		/// Switches both the tray icon and the window icon to the _iconApp entry for the state,
		/// changing each only when it differs.
		/// </summary>
		private void SetIcon(eStateIcon state)
		/*******************************************/
		{
			// taskbar_icon balloon state
			if (!_taskbarIcon.Icon.Equals(_iconApp[(int)state])) {
				_taskbarIcon.Icon = _iconApp[(int)state];
			}
			// window icon
			if (!this.Icon.Equals(_iconApp[(int)state])) {
				this.Icon = _iconApp[(int)state];
			}
		}

		/// <summary>
		/// Removes whichever centre view is present. The views are only removed, not disposed, so
		/// they can be added back later.
		/// </summary>
		private void ClearCenter()
		/*******************************************/
		{
			if (null != _tabControlGrabbers && this.Controls.Contains(_tabControlGrabbers))
				this.Controls.Remove(_tabControlGrabbers);
			if (null != _registrationPanel && this.Controls.Contains(_registrationPanel))
				this.Controls.Remove(_registrationPanel);
			if (null != _lblMessage && this.Controls.Contains(_lblMessage))
				this.Controls.Remove(_lblMessage);
			if (null != _lblLinkMessage && this.Controls.Contains(_lblLinkMessage))
				this.Controls.Remove(_lblLinkMessage);
		}

		#endregion

		#region handlers

		/// <summary>
		/// window loaded
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		/*******************************************/
		{
			// Load comes again when the handle is re-created (ShowInTaskbar, under Mono): connect once
			if (null != _grabControl)
				return;
			// initalize ui events queue
			_uiCallbackMessages = System.Collections.Queue.Synchronized(
			                          new System.Collections.Queue());

			// create control instance
			_grabControl = GrabControl.GetInstance();
			// connect network events
			_grabControl.ConnectivityChanged +=
			    new ConnectivityEventHandler(this.OnConnectivityChanged);
			// connect callback ui event
			_grabControl.UIReflectionRequired +=
			    new UICallbackEventHandler(this.OnUICallbackEvent);
			// Init
			_grabControl.Init();
		}

		///<summary>
		/// on exit menu click
		/// </summary>
		private void OnMenuExit(object Sender, EventArgs e)
		/*******************************************/
		{
			// The control instance is released before the message loop is told to end.
			GrabControl.DestroyInstance();
			Application.Exit();
		}

		///<summary>
		/// on show window menu click
		/// </summary>
		private void OnMenuShowWindow(object Sender, EventArgs e)
		/*******************************************/
		{
			// show app
			ShowWindow(true);
			this.Activate();
		}

		///<summary>
		/// on scheduler menu click
		/// </summary>
		private void OnMenuScheduler(object Sender, EventArgs e)
		/*******************************************/
		{
			// Toggles the scheduler whenever grabbers exist; unlike the status panel click, it
			// does not check for the Ready state.
			if (_grabControl.Grabbers.Count > 0) {
				// set enabled
				if (!_grabControl.IsSchedulerActive)
					_grabControl.StartScheduledTasks();
				else
					_grabControl.StopScheduledTasks();
			}
		}

		///<summary>
		/// on about menu click
		/// </summary>
		private void OnMenuAbout(object sender, EventArgs e)
		/*******************************************/
		{
			// A modal About dialog owned by this form.
			new AboutDlg(this).ShowDialog();
		}

		///<summary>
		/// user manual
		/// </summary>
		private void OnMenuManual(object sender, EventArgs e)
		/*******************************************/
		{
			try {
				// The help address comes from the control's client settings; a failure appears as
				// an error popup.
				Process.Start(_grabControl.ClientSettings.HelpUrl);
			} catch (Exception ex) {
				ProcessUICallbackEvent(new UICallbackEventArgs(
				                           UICallbackEventArgs.eType.tShowPopupNotifier,
				                           new Notification(ex.Message, Notification.eType.tError)));
			}
		}

		///<summary>
		/// home page
		/// </summary>
		private void OnMenuHomepage(object sender, EventArgs e)
		/*******************************************/
		{
			try {
				// A failure to open the page appears as an error popup instead of an exception.
				Process.Start("http://www.stream-service.example");
			} catch (Exception ex) {
				ProcessUICallbackEvent(new UICallbackEventArgs(
				                           UICallbackEventArgs.eType.tShowPopupNotifier,
				                           new Notification(ex.Message, Notification.eType.tError)));
			}
		}

		/// <summary>
		/// To show, the window enters the taskbar first and then fades opacity from 0 to 1 in 5%
		/// steps (21 assignments). To hide, it fades from 1 to 0 and then leaves the taskbar. The
		/// fade is skipped when opacity is already at the target, and the loop runs on the UI
		/// thread with no delay between steps.
		/// </summary>
		public void ShowWindow(bool show)
		/*******************************************/
		{

			// change ShowInTaskbar property
			// to show or hide app window
			if (show) this.ShowInTaskbar = true;
			// play animation
			if ((show && this.Opacity < 1) || (!show && this.Opacity != 0)) {
				// UI magic cosmetics
				for (int i = 0; i <= 100; i+=5)
					this.Opacity = show ? i/ 100d : 1.0 - i/ 100d;
			}
			// set real value
			if (!show) this.ShowInTaskbar = false;
		}

		///<summary>
		/// support
		/// </summary>
		private void OnMenuSupport(object sender, EventArgs e)
		/*******************************************/
		{
			try {
				// Opens a mail message to the configured support address with a fixed subject,
				// using the default mail handler.
				Process.Start("mailto:" + _grabControl.ClientSettings.SupportEmail +
				              "?subject=FenviVo Grabber");
			} catch (Exception ex) {
				ProcessUICallbackEvent(new UICallbackEventArgs(
				                           UICallbackEventArgs.eType.tShowPopupNotifier,
				                           new Notification(ex.Message, Notification.eType.tError)));
			}
		}

		///<summary>
		/// preferences
		/// </summary>
		private void OnMenuPreferences(object sender, EventArgs e)
		/*******************************************/
		{
			// The same modal dialog that the settings status panel opens.
			new SettingsDlg(this).ShowDialog();
		}

		///<summary>
		/// homepage URL
		/// </summary>
		private void OnLogoHolderClick(object sender, EventArgs e)
		/*******************************************/
		{
			try {
				// Clicking the logo opens the same homepage as the Help menu.
				Process.Start("http://www.stream-service.example");
			} catch (Exception ex) {
				ProcessUICallbackEvent(new UICallbackEventArgs(
				                           UICallbackEventArgs.eType.tShowPopupNotifier,
				                           new Notification(ex.Message, Notification.eType.tError)));
			}
		}
		#endregion

		#region properties

		/// <summary>
		/// control reference
		/// </summary>
		public GrabControl Control {
			get {
				// Null before OnLoad runs and after Dispose.
				return _grabControl;
			}
		}

		/// <summary>
		/// frame settings
		/// </summary>
		public UISettings Settings {
			get {
				// The UI settings loaded in the constructor, which Dispose saves.
				return _settings;
			}
		}

		#endregion

	}
}
