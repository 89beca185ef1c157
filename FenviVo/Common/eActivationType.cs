namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for eActivationType.
	/// </summary>
	public enum eActivationType
	{
		/// <summary>
		/// aLocal is zero, so it is the default value.
		/// </summary>
		aLocal,
		aRemote
	}
}
