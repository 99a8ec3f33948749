using System;

namespace Calranex.CtiOs.Util
{
	/// <summary>
	/// The library's log. Every class asks it whether a trace mask is enabled before it formats a
	/// line. A mask is enabled when it shares a bit with the log's mask; mask 0 (ALWAYS) always is.
	/// Lines go to System.Diagnostics.Trace, so an application sees them by adding a listener.
	/// </summary>
	public class LogManager
	{
		public enum eLogMask
		{
			LOGWARNING	= 0x0002,
			LOGVERBOSE	= 0x0800,
			LOGDBGTRACE	= 0x2000
		}

		private static readonly LogManager s_instance = new LogManager();

		// Errors and warnings.
		private int m_traceMask = 0x0003;

		public static LogManager Instance() { return s_instance; }

		public int GetTraceMask() { return m_traceMask; }

		public bool IsTraceMaskEnabled(int mask) { return mask == 0 || (m_traceMask & mask) != 0; }

		public void Trace(int mask, string msg)
		{
			System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg);
		}
	}
}
