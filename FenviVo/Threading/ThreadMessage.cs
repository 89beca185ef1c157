namespace FenviVo.Threading
{
	/// <summary>
	/// A message posted to a worker thread's queue. TM_QUIT ends the thread's loop.
	/// </summary>
	public class ThreadMessage
	{
		public const uint TM_QUIT = 1;

		private uint _id = 0;

		public ThreadMessage(uint id)
		{
			_id = id;
		}

		public uint ID
		{
			get{return _id;}
		}
	}
}
