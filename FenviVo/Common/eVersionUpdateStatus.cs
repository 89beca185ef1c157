namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for eVersionUpdateStatus.
	/// </summary>
	public enum eVersionUpdateStatus
	{
		/// <summary>
		/// vLatestInstalled is zero; implicit values follow declaration order.
		/// </summary>
		vLatestInstalled,
		vNewerAvailable,
		vNewerRequired
	}
}
