/*
 * Carries an internal notification kind and an optional untyped payload, which stays null when the
 * one-argument constructor is used. ToString prints the kind, then the payload text or the word
 * null.
 */
using System;

namespace FenviVo.Events
{
	public class InternalEventArgs : EventArgs
	{
		public enum eType
		{
			tOutQueueSizeChanged,
			tClientHandlerRemoved
		};

		private eType _type;

		private Object _data = null;

		public InternalEventArgs(eType type)
		{
			_type = type;
		}

		public InternalEventArgs(eType type, Object data)
		{
			_type = type;
			_data = data;
		}

		public override string ToString()
		{
			string dataStr = _data != null ? _data.ToString() : "null";
			return "InternalEvent - " + _type.ToString() + " : " + dataStr;
		}

		public eType Type
		{
			get
			{
				return _type;
			}
		}

		public Object Data
		{
			get
			{
				return _data;
			}
		}
	}
}
