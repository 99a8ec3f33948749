using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;

/// <summary>
/// Container message object, this object holds either an Arguments object or a
///   raw data buffer together with its data type information.
/// 
/// Class used to hold Arguments in the receive queue
///
///     eItArguments / eItRawBuffer allow the Service class to identify what data type is
///     being passed to/from the user application.
/// </summary>
namespace Calranex.CtiOs.Cil
{
	public class ServiceMessage
	{

		#region public Const Variables
		/// <summary>
		/// The type tags tell ProcessSendMessage whether to pack Arguments or send the raw buffer
		/// as it is.
		/// </summary>
		public const int eItArguments = 0;
		public const int eItRawBuffer = 1;
		#endregion

		#region public Variables
		#endregion

		#region protected Variables
		protected int m_infoType;
		protected Arguments m_arguments;
		protected byte[] m_rawBuf;
		protected int m_rawLength;
		#endregion

		#region public ServiceMessage()
		/// <summary>
		/// An empty message has no Arguments. The receive side uses it to unblock a reader, and
		/// GetNextEvent throws on it while the queue is being destroyed; on the transmit side it
		/// means close.
		/// </summary>
		public ServiceMessage()
		{
			m_infoType = eItArguments;
			m_arguments = null;
			m_rawBuf = null;
			m_rawLength = 0;
		}
		#endregion
		#region public ServiceMessage(Arguments args)
		public ServiceMessage(Arguments args)
		{
			m_infoType = eItArguments;
			m_arguments = args;
			m_rawBuf = null;
			m_rawLength = 0;
		}
		#endregion

		#region public ServiceMessage(byte[] rawBuf int len)
		public ServiceMessage(byte[] rawBuf, int len)
		{
			m_infoType = eItRawBuffer;
			m_arguments = null;
			m_rawBuf = rawBuf;

			// The length is capped at the buffer size, so a length of 10 given for an 8-byte
			// buffer is stored as 8. A null buffer throws here.
			if (len > rawBuf.Length)
				m_rawLength=rawBuf.Length;
			else
				m_rawLength = len;
		}
		#endregion

		#region Accessors

		#region public virtual int GetInfoType()
		public virtual int GetInfoType()
		{
			return m_infoType;
		}
		#endregion
		#region public virtual byte[] GetRawBufPtr()
		public virtual byte[] GetRawBufPtr()
		{
			return m_rawBuf;
		}
		#endregion
		#region public virtual int GetRawBufLen()
		public virtual int GetRawBufLen()
		{
			return m_rawLength;
		}
		#endregion
		#region public virtual Arguments GetArgPtr()
		public virtual Arguments GetArgPtr()
		{
			return m_arguments;
		}
		#endregion
		#endregion
	}
}
