using System;

namespace Calranex.CtiOs.Util
{
	public static class Utility_Methods
	{
		/// <summary>The type name without its namespace, used as a log prefix.</summary>
		public static string GetSimpleClassName(object rObject) { return rObject.GetType().Name; }

		/// <summary>The exception's type, message and stack, for a log line.</summary>
		public static string GetExceptionDetails(Exception e) { return e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace; }
	}

	public static class SupportClass
	{
		/// <summary>One byte per char: the low byte of each.</summary>
		public static byte[] ToByteArray(string sValue)
		{
			byte[] rBytes = new byte[sValue.Length];
			for (int i = 0; i < sValue.Length; i++) rBytes[i] = (byte)sValue[i];
			return rBytes;
		}
	}

	public static class CtiOs_VersionInfo
	{
		public static string FullString()		{ return bldinfo.bldenv.ICR_FULLSTRING; }
		public static string BuildTimeString()	{ return "Build " + bldinfo.bldenv.ICR_BUILDNUMBER; }
		public static string Copyright()		{ return bldinfo.bldenv.ICR_COPYRIGHT; }
	}

	/// <summary>An error of the library; its error code is the exception's HResult.</summary>
	public class CtiOsException : Exception
	{
		public CtiOsException(string msg, int errorCode, int detail) : base(msg) { HResult = errorCode; }
	}
}
