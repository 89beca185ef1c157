using System.Threading;
using FenviVo.Common;

namespace FenviVo.Threading
{
	/// <summary>
	/// The message queue of one worker thread. Dequeue blocks until a message arrives and returns
	/// false on TM_QUIT, which ends the thread's loop.
	/// </summary>
	public class ThreadQueue : NotifiableQueue
	{
		private Semaphore _available = new Semaphore(0, int.MaxValue);

		/// <summary>
		/// The thread is the one that reads the queue; the queue needs nothing of it.
		/// </summary>
		public ThreadQueue(Thread thread)
		{
		}

		public void Enqueue(ThreadMessage msg)
		{
			base.Enqueue(msg);
			_available.Release();
		}

		public bool Dequeue(out ThreadMessage msg)
		{
			_available.WaitOne();
			msg = (ThreadMessage)base.Dequeue();
			return msg.ID != ThreadMessage.TM_QUIT;
		}
	}
}
