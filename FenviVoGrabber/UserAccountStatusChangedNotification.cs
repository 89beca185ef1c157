/*
 * Read-only message that carries a user account status and an optional description, both fixed
 * when it is constructed.
 */
namespace FenviVo.Grabber
{
	/// <summary>
	/// Summary description for UserAccountStatusChanged.
	/// </summary>
	public class UserAccountStatusChangedNotification
	{
		#region Fields

		/// <summary>
		/// Each constructor replaces this default status; the description stays empty unless the
		/// two-argument constructor supplies one.
		/// </summary>
		FenviVo.Common.eUserAccountStatus _status = FenviVo.Common.eUserAccountStatus.sValid;
		string _description = "";

		#endregion

		#region Construction

		/// <summary>
		/// Description stays the empty string.
		/// </summary>
		public UserAccountStatusChangedNotification(FenviVo.Common.eUserAccountStatus status)
		{
			_status = status;
		}

		public UserAccountStatusChangedNotification(FenviVo.Common.eUserAccountStatus status, string description)
		{
			_status = status;
			_description = description;
		}

		#endregion

		#region Properties

		public FenviVo.Common.eUserAccountStatus Status
		{
			get
			{
				return _status;
			}
		}
		public string Description
		{
			get
			{
				return _description;
			}
		}
		#endregion
	}
}
