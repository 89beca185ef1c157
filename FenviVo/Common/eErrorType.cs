namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for eErrorType.
	/// </summary>
	public enum eErrorType
	{
		/// <summary>
		/// eCommon is zero and therefore the default error type.
		/// </summary>
		eCommon,
		eAuthenticationRequired
	}
}
