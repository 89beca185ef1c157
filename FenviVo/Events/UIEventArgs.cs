/*
 * Carries a user-interface request kind, tQuit, tRegister or tAuthenticate, with an optional
 * untyped payload; ToString adds the payload after a colon only when it is not null.
 */
using System;

namespace FenviVo.Events
{
	public class UIEventArgs : EventArgs
	{
		public enum eType
		{
			tQuit,
			tRegister,
			tAuthenticate
		};

		private eType _type = eType.tQuit;
		private object _data = null;

		public UIEventArgs(eType type, object data)
		{
			_type = type;
			_data = data;
		}

		public UIEventArgs(eType type)
		{
			_type = type;
		}

		public eType Type
		{
			get
			{
				return _type;
			}
		}

		public object Data
		{
			get
			{
				return _data;
			}
		}

		public override string ToString()
		{
			return "UIEvent - " + _type.ToString() + (_data != null ? ":" + _data.ToString() : ""); 
		}
	}

}
