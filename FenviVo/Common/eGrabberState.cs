namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for GrabberState.
	/// </summary>
	public enum eGrabberState
	{
		/// <summary>
		/// The states in progress (sStarting, sPausing, sStopping) are interleaved with the steady
		/// ones. Implicit values follow this declaration order.
		/// </summary>
		sPreprocess,								// prepare fenvivo start
		sPaused,									// fenvivo has been paused
		sPausing,									// in the process of pausing fenvivo
		sRunning,									// in play
		sStarting,									// in the process of starting fenvivo
		sIdle,										// stopped (idle,not running)
		sStopping,									// in the process of stopping fenvivo
		sError										// pipeline is in error state
	}
}
