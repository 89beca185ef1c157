/*
 * A WinForms control for one grabber: a state log list above a row of five buttons that start and
 * stop the grabber, edit its profile, open its publishing point and open its capture folder. The
 * constructor builds the layout, subscribes to the grabber's state events and replays the current
 * state, so the buttons and the first log row match the grabber at once. State events may arrive
 * on another thread and are marshalled to the UI thread before they change any control. Popup
 * notifications are not shown here: SetUI passes them to whoever subscribed to
 * UIReflectionRequired.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using GrabControlAPI;
using FenviVo.Common;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using FenviVo.Events;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Summary description for GrabberPanel.
	/// </summary>
	public class GrabberPanel : System.Windows.Forms.UserControl
	{
		// =======================================
		// UIReflectionRequired
		// [Synchronization: CONTROL]
		// =======================================
		public event UICallbackEventHandler UIReflectionRequired
		{
			// Synchronized accessors lock on the instance, so subscriptions added or removed from
			// different threads are not lost.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				m_UIReflectionRequired += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_UIReflectionRequired -= value;
			}
		}
		/// <summary>
		/// Backing delegate for UIReflectionRequired; it stays null until someone subscribes, which
		/// SetUI checks before raising.
		/// </summary>
		private UICallbackEventHandler m_UIReflectionRequired = null;

		private MainFrame _mainFrame;

		private GrabControl _grabControl;

		private Grabber _grabber;

		private GradientButton _btnStart;
		private GradientButton _btnStop;
		private GradientButton _btnProfile;
		private GradientButton _btnShowBroadcasted;
		private GradientButton _btnArchive;
		private Label _lblStatusLog;
		private ListView _listViewStateLog;
		
		private ToolTip  _logViewToolTip;
		private System.ComponentModel.Container components = null;


		/// <summary>
		/// Only the grabber is checked for null here. With a null grabber, no state event is
		/// subscribed or replayed, so no log row is added and the buttons keep their default
		/// enablement.
		/// </summary>
		public GrabberPanel(MainFrame mainFrame, GrabControl grabControl, Grabber grabber)
		{
			InitializeComponent();

			// ===== init dynamically constructed UI elements
			InitStateLogListView();
			_logViewToolTip = new ToolTip();

			_mainFrame	= mainFrame;
			_grabControl = grabControl;
			_grabber = grabber;

			// button layout
			int buttonIndent = 10;
			int top = 10;
			
			int xOffset = buttonIndent;
			int yOffset = top;

			int imageSize = 16;

			_lblStatusLog.Location = new Point(xOffset, yOffset);

			// A throwaway button supplies the default button width. Five buttons spaced Width + 2
			// apart span 5 * Width + 8, so the log is exactly as wide as the button row.
			_listViewStateLog.Size = new Size(new GradientButton().Width * 5 + 8, 200);
			_listViewStateLog.Location = new Point(xOffset, _lblStatusLog.Location.Y + _lblStatusLog.Height + 2);

			// Traced with the designer label height of 17: the label sits at y 10, the list at 10
			// + 17 + 2 = 29, and the buttons at 29 + 200 + 15 = 244.
			yOffset = _listViewStateLog.Location.Y + _listViewStateLog.Height + 15;

			_btnStart = new GradientButton("Start");
			_btnStart.Click += new EventHandler(OnBtnStart);
			_btnStart.Location = new Point(xOffset, yOffset);
			this.Controls.Add(_btnStart);
			xOffset += _btnStart.Width + 2;

			_btnStop = new GradientButton("Stop");
			_btnStop.Click += new EventHandler(OnBtnStop);
			_btnStop.Location = new Point(xOffset, yOffset);
			this.Controls.Add(_btnStop);
			xOffset += _btnStop.Width + 2;

			_btnShowBroadcasted = new GradientButton("Show");
			_btnShowBroadcasted.Click += new EventHandler(OnBtnShowBroadcasted);
			_btnShowBroadcasted.Location = new Point(xOffset, yOffset);
			this.Controls.Add(_btnShowBroadcasted);
			xOffset += _btnShowBroadcasted.Width + 2;

			_btnProfile = new GradientButton("Profile");
			_btnProfile.Click += new EventHandler(OnBtnProfile);
			_btnProfile.Location = new Point(xOffset, yOffset);
			this.Controls.Add(_btnProfile);
			xOffset += _btnProfile.Width + 2;

			_btnArchive = new GradientButton("Archive");
			_btnArchive.Click += new EventHandler(OnBtnArchive);
			_btnArchive.Location = new Point(xOffset, yOffset);
			this.Controls.Add(_btnArchive);
			xOffset += _btnProfile.Width + 2;

			
			// -----
			// button images
			// -----
			try
			{
				// Each image load has its own try, so a missing or unreadable file leaves only
				// that button without that image. Every image is scaled to 16 pixels.
				_btnStart.Image = ImageScaler.ScaleImage(Image.FromFile("res/start.png"), imageSize);
				}
			catch (Exception)
			{}
			try
			{
				_btnStart.DisabledImage = ImageScaler.ScaleImage(Image.FromFile("res/start_dis.png"), imageSize);
				}
			catch (Exception)
			{}

			try
			{
				_btnStop.Image = ImageScaler.ScaleImage(Image.FromFile("res/stop.png"), imageSize);
				}
			catch (Exception)
			{}
			try
			{
				_btnStop.DisabledImage = ImageScaler.ScaleImage(Image.FromFile("res/stop_dis.png"), imageSize);
				}
			catch (Exception)
			{}

			try
			{
				_btnProfile.Image = ImageScaler.ScaleImage(Image.FromFile("res/profile.png"), imageSize);
				}
			catch (Exception)
			{}
			try
			{
				_btnProfile.DisabledImage = ImageScaler.ScaleImage(Image.FromFile("res/profile_dis.png"), imageSize);
				}
			catch (Exception)
			{}

			try
			{
				_btnShowBroadcasted.Image = ImageScaler.ScaleImage(Image.FromFile("res/show.png"), imageSize);
				}
			catch (Exception)
			{}
			try
			{
				_btnShowBroadcasted.DisabledImage = ImageScaler.ScaleImage(Image.FromFile("res/show_dis.png"), imageSize);
				}
			catch (Exception)
			{}
		

			if (null != _grabber)
			{
				_grabber.StateEventHandler += new GrabberStateEventHandler(OnGrabberStateEvent);
				// Replaying the current state sets button enablement and writes the first log row,
				// even if the grabber was already running before the panel existed.
				OnGrabberStateEvent(this, new GrabberStateEventArgs(_grabber.State));
			}

			try
			{
				_btnArchive.Image = ImageScaler.ScaleImage(Image.FromFile("res/archive.png"), imageSize);
				}
			catch (Exception)
			{}
			try
			{
				_btnArchive.DisabledImage = ImageScaler.ScaleImage(Image.FromFile("res/archive_dis.png"), imageSize);
				}
			catch (Exception)
			{}
	
		}

		private void OnSettingsModified(object sender, EventArgs e)
		{
		}

		// =======================================
		// SetUI
		// [Synchronization: CONTROL]
		// =======================================
		public void SetUI(object sender, UICallbackEventArgs e)
		{
			// With no subscriber, the notification is silently dropped.
			if(null != m_UIReflectionRequired)
				m_UIReflectionRequired(sender, e);
		}

		#region DYNAMIC_GUI
		/// <summary>
		/// The list is built in code, not by the designer. It must exist before the constructor
		/// sizes and places it. Its three columns total 130 + 100 + 170 = 400 pixels.
		/// </summary>
		private void InitStateLogListView()
		{
			_listViewStateLog = new ListView();

			_listViewStateLog.View					= View.Details;
			_listViewStateLog.AllowColumnReorder	= true;
			_listViewStateLog.Scrollable			= true;
			_listViewStateLog.LabelEdit				= false;
			_listViewStateLog.Activation			= ItemActivation.Standard;
			_listViewStateLog.GridLines				= true;
			_listViewStateLog.MultiSelect			= false;
			_listViewStateLog.AllowColumnReorder	= true;
			_listViewStateLog.FullRowSelect			= true;
			_listViewStateLog.Sorting				= SortOrder.None;
			_listViewStateLog.Dock					= DockStyle.None;
			_listViewStateLog.Scrollable			= true;

			_listViewStateLog.SelectedIndexChanged	+= new System.EventHandler(this.OnListViewStateLogSelectedIndexChanged);
			_listViewStateLog.MouseMove				+= new MouseEventHandler(OnListViewStateLogMouseMove);
			
			_listViewStateLog.Columns.Add(new GrabberStatusViewColumnHeader("Time",			130, HorizontalAlignment.Left));
			_listViewStateLog.Columns.Add(new GrabberStatusViewColumnHeader("State",		100, HorizontalAlignment.Left));
			_listViewStateLog.Columns.Add(new GrabberStatusViewColumnHeader("Description",	170, HorizontalAlignment.Left));

			this.Controls.Add(_listViewStateLog);
		}

		
		private void OnListViewStateLogMouseMove(object sender, MouseEventArgs e)
		{
			// The tooltip joins the non-empty sub-item texts, each one bracketed. For example,
			// sub-items "a", "" and "b" give "[a]   [b]" after the trailing spaces are trimmed.
			// With no item under the pointer, every tooltip is cleared.
			ListViewItem item = _listViewStateLog.GetItemAt(e.X, e.Y);

			if (null != item)
			{
				string toolTipText = "";

				foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
				{
					if (!subItem.Text.Equals(""))
						toolTipText +=  string.Format("[{0}]   ", subItem.Text);
				}

				_logViewToolTip.SetToolTip(_listViewStateLog, toolTipText.Trim());
			}
			else
				_logViewToolTip.RemoveAll();	
		}

		private void OnListViewStateLogSelectedIndexChanged(object sender, System.EventArgs e)
		{
			
		}

		#endregion DYNAMIC_GUI

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Removing a new delegate instance still works, because delegate removal matches on
			// target and method. Any exception during disposal is swallowed.
			try
			{
				if( disposing )
				{
					// the grabber outlives the panel: it stops reporting here
					if (null != _grabber)
						_grabber.StateEventHandler -= new GrabberStateEventHandler(OnGrabberStateEvent);
					if( components != null )
						components.Dispose();
				}
				base.Dispose( disposing );
			}
			catch(Exception){}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._lblStatusLog = new Label();
			this.SuspendLayout();

			// 
			// _lblStatusLog
			// 
			this._lblStatusLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblStatusLog.Location = new System.Drawing.Point(21, 20);
			this._lblStatusLog.Name = "_lblStatusLog";
			this._lblStatusLog.Size = new System.Drawing.Size(100, 17);
			this._lblStatusLog.TabIndex = 1;
			this._lblStatusLog.Text = "Status Log";
			this._lblStatusLog.TextAlign = ContentAlignment.MiddleLeft;

			// 
			// Panel
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this._lblStatusLog);
			this.Name = "GrabberPanel";
			this.Size = new System.Drawing.Size(421, 294);
			this.ResumeLayout(false);
		}
		#endregion

		private void OnBtnStart(object sender, System.EventArgs e)
		{
			Start();
		}

		private void OnBtnStop(object sender, System.EventArgs e)
		{
			Stop();
		}

		private void Start()
		{
			// The grab control decides whether policy allows this grabber to start. Only when it
			// does is the grabber started and an mOn local activation distributed. Otherwise the
			// grabber is left untouched and a warning popup is requested.
			if (_grabControl.CanGrabberBeStarted(_grabber))
			{
				_grabber.Start();
				_grabControl.DistributeGrabberActivationReport(_grabber, eMode.mOn, eActivationType.aLocal);
			}
			else
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tShowPopupNotifier, new Notification("Cannot start due to the service policy (simultaneous cameras quantity or quality level)", Notification.eType.tWarning)));
		}
	
		private void Stop()
		{
			// Stop is reported as mOff only after the grabber's Stop call returns.
			if (null != _grabber)
			{
				_grabber.Stop();
				_grabControl.DistributeGrabberActivationReport(_grabber, eMode.mOff, eActivationType.aLocal);
			}
		}

		public void OnGrabberStateEvent(object sender, GrabberStateEventArgs e)
		{
			// The grabber reports from its own thread: the controls are changed on the window's.
			if (_mainFrame.InvokeRequired)
			{
				// BeginInvoke queues the same handler with the same arguments on the main frame's
				// thread and returns at once, so the reporting thread does not wait.
				_mainFrame.BeginInvoke(new GrabberStateEventHandler(OnGrabberStateEvent), new object[]{sender, e});
				return;
			}
			switch (e.State)
			{
				// An sError state leaves every button as it was, but it is still written to the log
				// below.
				case eGrabberState.sError:
					break;

				case eGrabberState.sIdle:
					Controls2IdleState(true);
					break;

				case eGrabberState.sPreprocess:
				case eGrabberState.sStarting:
				case eGrabberState.sRunning:
				case eGrabberState.sPausing:
				case eGrabberState.sPaused:
				case eGrabberState.sStopping:
					Controls2IdleState(false);
					break;
			}	

			// Every state, including sError, is appended. The view then scrolls to the newest
			// entry.
			_listViewStateLog.Items.Add(new GrabberStateItem(e.State, e.Description, _mainFrame.Settings));
			// Scrolls so that the newly added last row is visible.
			_listViewStateLog.EnsureVisible(_listViewStateLog.Items.Count - 1);
			_listViewStateLog.Refresh();
		}

		/// <summary>
		/// When idle, Start and Profile are enabled and Stop is disabled; when busy, it is the
		/// other way round. Archive is never toggled here.
		/// </summary>
		private void Controls2IdleState(bool idle)
		{
			_btnStart.Enabled	= _btnProfile.Enabled = idle;
			_btnStop.Enabled	= !idle;
			// Show depends only on the grabber's own current state, not on the idle flag. It is
			// enabled only while running.
			_btnShowBroadcasted.Enabled		= ((eGrabberState.sRunning == _grabber.State));

		}

		#region BUTTONS
		private void OnBtnProfile(object sender, EventArgs e)
		{
			// The dialog receives the panel's current subscriber list as it is at this moment.
			// Handlers subscribed to UIReflectionRequired later do not get the dialog's
			// notifications.
			GrabberProfileDlg d = new GrabberProfileDlg(_grabControl, _grabber);
			d.TextChanged	+= new EventHandler(OnProfileAliasChanged);
			d.UIReflectionRequired	+= m_UIReflectionRequired;
			if (DialogResult.OK == d.ShowDialog())
			{
				// The grabber's status is distributed only when the dialog closes with OK; the
				// dialog is disposed either way.
				_grabControl.DistributeGrabberStatus(_grabber);
			}
			d.Dispose();
		}
		
		private void OnProfileAliasChanged(object source, EventArgs e)
		{
			// The alias becomes the caption of the panel's parent control.
			Parent.Text = _grabber.Profile.Alias;
		}

		private void OnMouseEnter(object sender, EventArgs e)
		{
		}

		private void OnMouseLeave(object sender, EventArgs e)
		{
		}

		private void OnBtnShowBroadcasted(object sender, EventArgs e)
		{
			try
			{
				// The publishing point is handed to the shell, which opens it with its default
				// handler. Any failure becomes an error popup.
				Process.Start(_grabber.Profile.PublishingPoint);
			}
			catch(Exception ex)
			{
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tShowPopupNotifier, new Notification(ex.Message, Notification.eType.tError)));
			}
		}

		private void OnBtnArchive(object sender, EventArgs e)
		{
			try
			{
				// The capture folder is opened the same way as the publishing point, and failures
				// are reported the same way.
				Process.Start(string.Format("{0}", _grabber.Profile.CaptureDir));
			}
			catch(Exception ex)
			{
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.tShowPopupNotifier, new Notification(ex.Message, Notification.eType.tError)));
			}
		}
		#endregion BUTTONS

		/// <summary>
		/// Read-only access to the grabber this panel controls.
		/// </summary>
		public Grabber Grabber { get { return _grabber; } }
	}


}
