/*
 * Carries no data; raising the event is itself the whole signal.
 */
using System;

using FenviVo.Generic;

namespace FenviVo.Events
{
	public class VideoEventArgs : EventArgs
	{
		public VideoEventArgs()
		{
            
        }
	}

}
