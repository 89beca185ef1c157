/*
 * Carries a user-interface callback kind from eType and an optional untyped payload whose shape
 * depends on the kind. ToString appends the payload text after a comma only when a payload is
 * present.
 */
using System;

namespace FenviVo.Events
{
	public class UICallbackEventArgs : EventArgs
	{
		public enum eType
		{
			tControlStateChanged,
			tSetStatusMessage,
			tShowPopupNotifier,
			tHidePopupNotifier,
			tCollectUserInfo,
			tCollectCredentials,
			tSchedulerStateChanged,
			tUserAccountStatusChanged,
			tGrabberModeChanged,
			tPresenceServerSettings,
			tGrabberStatus,
			tUserList,
			tClientList,
			tUserStatistics,
			tUploadRateChanged,
			tDownloadRateChanged,
			tClientListCleared,
			tClientAdded,
			tClientRemoved,
			tClientPropertyChanged,
			tUserListCleared,
			tUserAdded,
			tUserRemoved,
			tUserPropertyChanged,
			tInQueueSizeChanged,
			tOutQueueSizeChanged,
			tClientHandlerCountChanged
		};

		/// <summary>
		/// Both constructors overwrite this initializer, so tControlStateChanged is never a default
		/// left in place.
		/// </summary>
		private eType _type = eType.tControlStateChanged;
		private object _data = null;

		public UICallbackEventArgs(eType type, object data)
		{
			_type = type;
			_data = data;
		}

		/// <summary>
		/// Data stays null, so receivers of kinds raised through this constructor get no payload.
		/// </summary>
		public UICallbackEventArgs(eType type)
		{
			_type = type;
		}

		public eType Type
		{
			get
			{
				return (_type);
			}
		}

		public object Data
		{
			get
			{
				return (_data);
			}
		}

		public override string ToString()
		{
			return "UICallbackEvent - " + _type.ToString() + (_data != null ? ", " + _data.ToString() : "");
		}
	}

}
