/*
 * A message record with a payload, a display duration that defaults to 5000, a type and an ID; two
 * notifications compare equal when their IDs match.
 */
using System;

namespace FenviVo.Common
{
	public class Notification
	{
		public const int DEFAULT_DURATION = 5000;

		public enum eType
		{
			tInfo,
			tWarning,
			tQuestion,
			tError
		}

		#region Constructors
		public Notification(object data)
		{
			_data = data;
		}

		public Notification(object data, int duration)
		{
			_data		= data;
			_duration	= duration;
		}

		public Notification(object data, int duration, eType type)
		{
			_data		= data;
			_duration	= duration;
			_type		= type;
		}

		public Notification(object data, eType type)
		{
			_data		= data;
			_type		= type;
		}
		#endregion

		#region Internal fields
		/// <summary>
		/// The ID is the construction time in ticks, so two notifications made within the same tick
		/// share an ID and count as equal.
		/// </summary>
		private long _id			= DateTime.Now.Ticks;
		private object _data		= null;
		private int _duration		= DEFAULT_DURATION;
		private eType _type			= eType.tInfo;
		#endregion

		#region Public properties
		public object Data
		{
			get{return _data;}
			set{_data = value;}
		}

		public int Duration
		{
			get{return _duration;}
			set
			{
				_duration = value;
				// A negative duration set through the property becomes 0; the constructors store
				// the value unchanged.
				if(_duration < 0)
					_duration = 0;				
			}
		}

		public eType Type
		{
			get{return _type;}
			set{_type = value;}
		}

		public long ID
		{
			get{return _id;}
			set{_id = value;}
		}
		#endregion

		#region Public methods
		public override string ToString()
		{
			// For example, tWarning with data "Disk full" gives: tWarning, <ticks>,"Disk
			// full",5000
			return this._type + ", " + this._id + ",\"" + (this._data != null ? this._data : "null") + "\"," + this._duration;
		}

		public bool Equals(Notification obj)
		{
			if(obj != null)
				return obj.ID == this._id;
			else
				return base.Equals(obj);
		}
		#endregion
	}
}
