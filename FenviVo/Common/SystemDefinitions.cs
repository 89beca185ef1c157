/*
 * Turns grabber state and activation type values into display names.
 */
namespace FenviVo.Common
{
	public class SystemDefinitions 
	{
		public static string GrabberStateToString(eGrabberState state)
		{
			switch (state)
			{
				case eGrabberState.sStopping: return "Stopping";
				case eGrabberState.sIdle: return "Idle";
				case eGrabberState.sPreprocess: return "Preprocess";
				case eGrabberState.sStarting: return "Starting";
				case eGrabberState.sRunning: return "Running";
				case eGrabberState.sPaused: return "Paused";
				case eGrabberState.sPausing: return "Pausing";
				case eGrabberState.sError: return "Error";
				// Values not listed here map to an empty string.
				default: return "";
			}
		}

		public static string GrabberActivationTypeToString(eActivationType type)
		{
			switch (type)
			{
				case eActivationType.aLocal: return "Local";
				case eActivationType.aRemote: return "Remote";
				default: return "";
			}
		}
	}
}
