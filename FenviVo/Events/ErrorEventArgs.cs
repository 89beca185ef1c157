/*
 * Carries an error category with an optional text for error events, and ToString appends the text
 * after a colon only when it is not empty.
 */
using System;

namespace FenviVo.Events
{
	public class ErrorEventArgs : EventArgs
	{
		public enum eType
		{
			tUdpSocketError,
			tTcpSocketError,
			tCannotAccessNetwork,
			tNoAvailableZeusExists
		}

		private eType _type = eType.tUdpSocketError;
		string _description = "";

		public ErrorEventArgs(eType type, string description)
		{
			_type = type;
			_description = description;
		}

		/// <summary>
		/// Leaves the description as the empty string, so ToString prints only the type.
		/// </summary>
		public ErrorEventArgs(eType type)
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

		public string Description
		{
			get
			{
				return _description;
			}
		}

		public override string ToString()
		{
			return "ErrorEvent - " + _type.ToString() + (_description.Equals("") ? "" : ":" + _description); 
		}
	}

}
