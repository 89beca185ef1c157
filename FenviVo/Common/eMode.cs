namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for eMode.
	/// </summary>
	public enum eMode
	{
		/// <summary>
		/// mOn is zero, so an unset eMode reads as on.
		/// </summary>
		mOn,
		mOff
	}
}
