using Calranex.CtiOs.Util;

namespace Calranex.CtiOs.Cil
{
	/// <summary>
	/// Summary description for Packet.
	/// </summary>
	public class Packet
	{
		/// <summary>
		/// These values are trace-mask bits checked by the log manager's IsTraceMaskEnabled.
		/// </summary>
		static protected readonly int METHODS		= 0x04000000;
		static protected readonly int LOGIC			= 0x08000000;
		static protected readonly int CRIT			= 1;
		static protected readonly int WARN			= 2;
		/// <summary>
		/// The sign bit combined with WARN gives connection warnings a mask of their own that still
		/// includes the WARN bit.
		/// </summary>
		static protected readonly int CONNECTIONWARN = int.MinValue + WARN;
		static protected readonly int DUMP			= 0x20000000;


		public Packet()
		{
			m_className = Utility_Methods.GetSimpleClassName(this);
			LOG( METHODS, "Packet()" );
			
			// A new packet starts empty and invalid until Attach succeeds.
			ResetMemberVariables();
		}

        protected virtual void LOG(int traceMask, string msg)
        {
            // The log manager is fetched on first use, so a packet made before logging is set up
            // still traces later.
            if (m_log == null) m_log = LogManager.Instance();

            if (m_log != null)
            {
                if (m_log.IsTraceMaskEnabled(traceMask) == true)
                {
                    m_log.Trace(traceMask, m_className + "(" + GetHashCode() + ")." + msg);
                }
            }
        }

		/// <summary>
		/// ********************************************************************
		/// DESC:	ResetMemberVariables sets Packet objects member
		/// 		variable's to the initial values.
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// RETURN:	N/A
		/// ********************************************************************
		/// </summary>
		protected virtual void ResetMemberVariables()
		{
			LOG( METHODS,  "ResetMemberVariables()" );
			m_msgLen			        = 0;
			m_msgBuf			        = null;
			m_userDataStart		        = 0;
			m_userDataLen		        = 0;
			m_isValidPacket		        = false;
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	WriteToPort writes the data message to the Port object.
		/// 		Packet object does not deal with oddities of port
		/// 		communications, so it completely writes the message to whatever
		///     	software is underneath this, and returns the total number of
		/// 		bytes written
		/// INPUT:	port: a NetPort object (already open)
		/// OUTPUT:	N/A
		/// RETURN:	Int: total number of bytes written(), or -1 on error
		/// ********************************************************************
		/// </summary>
		public virtual int WriteToPort(NetPort port)
		{
			LOG( METHODS,  "WriteToPort()" );

			if (port == null)
			{
				LOG( WARN, "WriteToPort, Port object is null" );
				return -1;
			}
			
			// Check packet validity
			if (m_isValidPacket == false)
			{		
				LOG( WARN, "WriteToPort, Packet data is not valid" );
				return -1;
			}
			
			LOG( LOGIC, "WriteToPort, Writing to host [" + port.GetHost() + "]");
			
			// The whole buffer is sent, not just the user-data range. Start and length only
			// describe the layout.
			int sent = port.SendData( this.m_msgBuf );
			LOG( METHODS, "WriteToPort, Returning " + sent +" bytes sent");
			
			return sent;
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	Attach copies the specified data into the Packet objects
		/// 		internal structure making it a valid Packet. If the packet
		/// 		already contained a valid packet, it is destroyed.
		/// INPUT:	byteData: the data to attach to the message.
		/// OUTPUT:	N/A
		/// RETURN:	Bool: true on success, false othersise
		/// ********************************************************************
		/// </summary>
		public virtual bool Attach(byte[] byteData)
		{
			LOG( METHODS,  "Attach( byteData )" );	
		
			// Null or empty input leaves the current contents and validity unchanged.
			if (byteData == null || byteData.Length <= 0)
			{
				LOG( WARN, "Attach, byteData parameter is null or empty" );
				return false;
			}
			LOG( METHODS,  "Attach( Data, Len(" + byteData.Length + ")" );
			
			// The packet is marked invalid before the old buffer is dropped. A failure part-way
			// through then leaves no stale buffer marked valid.
			m_isValidPacket = false;
			
			if (m_msgLen > 0 || m_msgBuf != null)
			{
				LOG( LOGIC, "Attach, Old buffer of length " + m_msgLen + " will be overwritten" );
				m_msgBuf = null;
			}
			
			if (byteData.Length <= 0)
			{	
				LOG( LOGIC, "Attach, Data length (" + byteData.Length + ") is <= 0, returning" );
				return false;
			}
			
			// Second, set up to attach the packet
			m_userDataStart = 0;
			m_userDataLen   = byteData.Length;
			m_msgLen        = byteData.Length;
			
			LOG( LOGIC, "Attach, Attaching buffer" );
			// The caller's array is stored by reference, so changes the caller makes later show up
			// in this packet.
			m_msgBuf = byteData;
			
			m_isValidPacket = true;
			LOG( METHODS,  "Attach, Returning true (success)" );
			
			return true;
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	GetByteCount returns the total number of bytes appropriate
		/// 		for the packet based on the current message type and
		/// 		contents. Note that this is the number of bytes required to
		/// 		write this message - this may or may not be the same as
		/// 		GetUserDataLength(), which is the total number of bytes of
		///			user data.
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// 
		/// RETURN:	Int: total number of bytes in the Packet, or -1 on error
		/// ********************************************************************
		/// </summary>
		public virtual int GetByteCount()
		{
			if (m_isValidPacket)
			{
				LOG( METHODS, "GetByteCount, Valid packet, returning " + m_msgLen);
				return this.m_msgLen;
			}
			else
			{
				LOG( METHODS, "GetByteCount, Invalid packet, returning -1");
				return -1;
			}
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	GetUserDataStart returns the offset in the message buffer 
		/// 		accessed by GetUserData() at which the user data starts.
		/// 		The values corresponds to the element number in the array
		/// 		returned by GetUserData().
		/// 
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// 
		/// RETURN:	Int: Begining offset of user data, or -1 on error
		/// ********************************************************************
		/// </summary>
		public virtual int GetUserDataStart()
		{
			if (!m_isValidPacket)
			{
				LOG( METHODS, "GetUserDataStart, Invalid Packet, returning -1");
				return -1;
			}
			
			LOG( METHODS, "GetUserDataStart, Returning " + m_userDataStart);
			
			return m_userDataStart;
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	GetUserDataLength returns the   length of the user data
		/// 		stored in this message.
		/// 
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// 
		/// RETURN:	Int: the number of bytes in user data for this message
		/// ********************************************************************
		/// </summary>
		public virtual int GetUserDataLength()
		{
			if (!m_isValidPacket)
			{
				LOG( METHODS, "GetUserDataLength, Invalid Packet, returning -1");
				return -1;
			}
			
			LOG( METHODS, "GetUserDataLength, Returning " + m_userDataLen);
			return m_userDataLen;
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	GetUserData copies the user  data portion of the packet
		/// 		message to the specified data buffer.
		/// 	  
		/// INPUT:	data:   bytes of the user data
		/// 		maxLen: The length of 'data'
		/// OUTPUT:	N/A
		/// 
		/// RETURN:	Int: the number of bytes in user data for this message, or
		/// 		     -1 on error
		/// ********************************************************************
		/// </summary>
		public virtual int GetUserData(byte[] data, int maxLen)
		{
			if (!m_isValidPacket)
			{
				LOG( METHODS, "GetUserData, Invalid Packet, returning -1");
				return -1;
			}
			
			if( data == null || maxLen > data.Length )
			{
				LOG( WARN, "GetUserData, Data parameter is null or smaller than maxLen" );
				return -1;
			}
			
			// Copies at most maxLen bytes. Example: a 10-byte message with maxLen 4 copies 4 bytes
			// and returns 4.
			int count = ( m_msgLen > maxLen ) ? maxLen : m_msgLen;
			
			LOG( METHODS, "GetUserData, copying " + count + " bytes to user buffer" );
			System.Array.Copy( m_msgBuf, 0, data, 0, count );
			
			return count;
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	GetUserDataRef returns a reference to the actual data
		/// 		buffer of this packet. This is only valid while this
		/// 		packet remains valid. It is up to the user to copy this
		/// 		buffer if it is to be used after this message is destroyed.
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// 
		/// RETURN:	Val: a byte array containing the message data, or null if
		/// 		     on error.
		/// ********************************************************************
		/// </summary>
		public virtual byte[] GetUserDataRef()
		{
			// Null is returned when the start plus length would run past the message length.
			if (!m_isValidPacket || m_msgLen < (m_userDataStart + m_userDataLen))
			{
				LOG( WARN, "GetUserDataRef, Invalid packet or inconsistent user data values" );
				return null;
			}

			return this.m_msgBuf;
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	IsValid is a boolean for the validity of the attached
		/// 		message
		/// 
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// 
		/// RETURN:	Bool: true if the Packet is valid
		/// ********************************************************************
		/// </summary>
		public virtual bool IsValid()
		{
			return this.m_isValidPacket;
		}
		/// <summary>
		/// ********************************************************************
		/// DESC:	Empty sets the Packet objet to the empty state, in which
		/// 		it contains no message or data.
		/// 
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// 
		/// RETURN:	N/A
		/// ********************************************************************
		/// </summary>
		public virtual void Empty()
		{
			LOG( METHODS,  "Empty()" );
			

			// Dump the data buffer if necessary
			if (this.m_msgLen > 0)
			{
				LOG( LOGIC, "Empty, Deleting existing buffer of " + m_msgLen + " bytes" );
				this.m_msgBuf = null;
			}

			ResetMemberVariables();
		}
		#region Utility Methods
		/// <summary>
		/// ********************************************************************
		/// DESC:	ToString returns a string representation of the contents
		/// 		of this object
		/// INPUT:	N/A
		/// OUTPUT:	N/A
		/// RETURN:	Val: String 
		/// ********************************************************************
		/// </summary>
		public override string ToString()
		{
			
			// A negative length is treated as zero, so the dump loop never runs past an empty
			// buffer.
			int count = ( this.m_msgLen < 0 ) ? 0 : this.m_msgLen;

			// Each dumped byte, such as " [0xff]", takes up to 7 characters. 200 covers the header
			// lines.
			System.Text.StringBuilder buffer = new System.Text.StringBuilder(200 + (count * 7));

			buffer.Append("\r\n\tByte Count      = " + m_msgLen);
			buffer.Append("\r\n\tUser Data Len   = " + m_userDataLen);
			buffer.Append("\r\n\tUser Data Start = " + m_userDataStart);
			// Dump packet
			buffer.Append("\r\n\tPacket Buffer =");
			for (int index = 0; index < count; index++)
			{
				// Bytes are printed in hex without padding, so 0x05 shows as [0x5].
				buffer.Append(" [0x" + System.Convert.ToString(m_msgBuf[index],16) + "]");
			}
			buffer.Append("\r\n");

            return buffer.ToString();
        }
		#endregion

		// Member Objects 
		protected int m_msgLen;						// currently byte count of packet
		protected byte[] m_msgBuf;					// the user data		
		protected int m_userDataStart;				// Index of the begining of user data
		protected int m_userDataLen;				// the number of bytes of user data

		protected bool m_isValidPacket;
		
		// log manager
		protected LogManager m_log;
		protected string m_className;

	}
}
