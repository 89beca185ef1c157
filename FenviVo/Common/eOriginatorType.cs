namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for eOriginatorType.
	/// </summary>
	public enum eOriginatorType
	{
		/// <summary>
		/// oUndefined is zero, so a default value means no known originator.
		/// </summary>
		oUndefined,
		oGrabber,
		oGrabberAdministrator,
		oSystemAdministrator,
		oPresenceServer,
        oWebServer,
        oRemoteAccessAgent
	}
}
