namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for eAuthenticationResult.
	/// </summary>
	public enum eAuthenticationResult
	{ 
		/// <summary>
		/// rOk is zero; reordering members changes every implicit value.
		/// </summary>
		rOk,
		rInvalidLogin,
		rInvalidPassword,
		rInvalidStationIdentifier
	}
}
