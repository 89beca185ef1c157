using System;
using System.IO;

namespace FenviVo.Generic
{
	/// <summary>
	/// Writes time-stamped lines, each with its channel, to the log file that OpenLog opens; before
	/// OpenLog and after CloseLog the lines go to the console.
	/// </summary>
	public class Logger
	{
		public const ulong LL_ERROR			= 1;
		/// <summary>
		/// The channel that a grabber's settings log under.
		/// </summary>
		public const ulong LL_GRABBER		= 2;
		public const ulong LL_INFO			= 8;
		public const ulong LL_DBG_EXT		= 16;
		public const ulong LL_NET_RECEIVED	= 32;

		private static StreamWriter _writer = null;
		private static object _lock = new object();

		/// <summary>
		/// Appends to the file; a header, when given, is written first. False when the file
		/// cannot be opened.
		/// </summary>
		public static bool OpenLog(string file, string header)
		{
			lock(_lock)
			{
				CloseLog();
				try
				{
					_writer = new StreamWriter(file, true);
					_writer.AutoFlush = true;
					if(header != null)
						_writer.WriteLine(header);
					return true;
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex.Message);
					return false;
				}
			}
		}

		public static void CloseLog()
		{
			lock(_lock)
			{
				if(_writer != null)
				{
					_writer.Close();
					_writer = null;
				}
			}
		}

		public static void WriteLog(string text)
		{
			WriteLog(text, 0ul);
		}

		public static void WriteLog(string text, ulong channel)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, channel, text);
			lock(_lock)
			{
				if(_writer != null)
					_writer.WriteLine(line);
				else
					Console.WriteLine(line);
			}
		}
	}
}
