/*
 * A FIFO queue shared between threads that raises CountChanged after each enqueue and each
 * successful dequeue; the event runs on the calling thread while the lock on this object is held.
 */
using System;
using System.Collections;

namespace FenviVo.Common
{
	public class NotifiableQueue
	{
		#region Constructors
		public NotifiableQueue()
		{
			_queue = Queue.Synchronized(new Queue());
		}
		#endregion

		#region Internal fields
		Queue _queue = null;
		#endregion

		#region Events
		public event EventHandler CountChanged;
		private void NotifyCountChangedEventListeners()
		{
			if(CountChanged != null)
				CountChanged(this, new EventArgs());
		}
		#endregion

		#region Public methods
		public void Enqueue(object o)
		{
			lock(this)
			{
				_queue.Enqueue(o);
				NotifyCountChangedEventListeners();
			}
		}

		public object Dequeue()
		{
			object o = null;
			lock(this)
			{
				// An empty queue returns null without raising the event, which a caller can't tell
				// apart from a dequeued null.
				if(_queue.Count > 0)
				{
					o = _queue.Dequeue();
					NotifyCountChangedEventListeners();
				}
			}
			return o;
		}

		public int Count
		{
			get
			{
				int res;
				lock(this)
				{
					res = _queue.Count;
				}
				return res;
			}
		}
		#endregion
	}
}
