namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for eUserAccountStatus.
	/// </summary>
	public enum eUserAccountStatus
	{
		/// <summary>
		/// sNotRegistered is zero and therefore the default status.
		/// </summary>
		sNotRegistered,
		sValid,
		sAboutToExpire,
		sExpired,
		sDisabled
	}	
}
