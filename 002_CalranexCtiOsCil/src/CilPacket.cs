using System;
using System.Net;
using System.IO;
using System.Text;

namespace Calranex.CtiOs.Cil
{
	public class CilPacket : Packet
	{
/* Constants */

        protected const Byte           END_OF_TRANSMISSION_BYTE = 0x1;
		// Control Code - The values of each control code are the same as the 
        // respective Message Request Code
		public const byte eInfoMessage          = 0;
        public const byte eOpenLinkRequest      = 1;
        public const byte eOpenLinkResponse     = 2;
        public const byte eHeartbeatRequest     = 3;
        public const byte eHeartbeatResponse    = 4;
        
        // Offsets for values referenced or stored in Network Byte Order (BigEndian) in the msgBuf
        protected const int m_msgFrameSize      = 12;       // Header and End-of-Transmission byte, not including User Data

        // Header fields
        protected const int m_fldOffsetByteCount    = 0; //short
        protected const int m_fldOffsetSequence     = 2; //short
        protected const int m_fldOffsetNumPieces    = 4; //byte
        protected const int m_fldOffsetPiece        = 5; //byte
        protected const int m_fldOffsetControl      = 6; //byte
        protected const int m_fldOffsetDataStart    = 7; //short
        protected const int m_fldOffsetDataLen      = 9; //short
        protected const int m_fldDataStart          = 11; //start of data
        
/* Public Methods */
        public CilPacket()
        {
            LOG(METHODS, "CilPacket()");
        }

        // Create a packet with Content and Control
        // Assumes all packets have ControlType
        public CilPacket(byte[] byteBuf, int len, byte byteControlCode, int sequenceNum, bool isAck)
        {
            LOG(METHODS, "CilPacket( Len(" + len + "), Code(" + byteControlCode + "), Sequence(" + sequenceNum + "), Ack(" + isAck + ") )"); 

            ResetMemberVariables();

		    if (!BuildFromUserData(byteBuf, len, byteControlCode, sequenceNum, isAck))
                throw new System.SystemException();
        }
        
        protected override void ResetMemberVariables()
        {
			LOG(METHODS, "CilPacket - ResetMemberVariables()");
        
            base.ResetMemberVariables();

            m_isAckValue	= false;
            m_sequenceNum   = -1;
            m_numPieces     = 1;
            m_piece         = 1;
            m_controlCode   = -1;
            m_userDataStart = -1;
            m_userDataLen   = -1;

            return;
        }
        
        //Methods to create packets -> These methods are primarily for use with Session
        public virtual bool BuildFromUserData(byte[] byteBuf, int len, byte byteControlCode, int sequenceNum, bool isAck)
        {
			LOG(METHODS, "BuildFromUserData( Len(" + len + "), Code(" + byteControlCode + "), Sequence(" + sequenceNum + "), Ack(" + isAck + ") )"); 

			m_isValidPacket = false;
            
            // Total wire size is user data plus the 12-byte frame, e.g. 100 bytes of user data
            // gives a byte count of 112; it must fit the 16-bit byte count field.
            m_msgLen = len + m_msgFrameSize;
            
            //Test if message length is greater than maximum permitted size
            if ((len < 0) || (m_msgLen > 0xFFFF))
            {
                LOG(CRIT, "BuildFromUserData, Maximum packet size of " + 0xFFFF + " exceeded with User Data + Header");
                return false;
            }
            //Check for Consistency of given length and Buffer Size.
            else if ((byteBuf == null && len > 0) || (byteBuf != null && byteBuf.Length < len)) 
            {
                LOG(CRIT, "BuildFromUserData, Specified length is greater than actual buffer length");
                return false;
            }
            else if (sequenceNum < 0 || sequenceNum > 0xFFFF)
            {
                LOG(CRIT, "BuildFromUserData, Invalid sequence number");
                return false;
            }

            MemoryStream tmpStream	= new MemoryStream(m_msgLen);
            BinaryWriter stream = new BinaryWriter(tmpStream);
            try
            {
                // operator C# requires explicit casting for operator .NET's required Int16 conversion 
                // without explicit casting, data corruption at destination/receiver host 


                // write byte count in network byte order
                stream.Write(IPAddress.HostToNetworkOrder((System.Int16)m_msgLen));
                // write sequence number in network byte order
                m_sequenceNum = sequenceNum;
                // Sequence numbers above 0x7FFF are cast to a negative Int16 here, but the two
                // bytes written are the same, and the reader masks them back to 0 to 65535.
                stream.Write(IPAddress.HostToNetworkOrder((System.Int16)m_sequenceNum));
                
                // Number of Packets in Message (Single byte)
                stream.Write((byte)m_numPieces);

                // Packet number (Single byte)
                stream.Write((byte)m_piece);

                // Set Control Code with Ack Bit if any
                m_controlCode = byteControlCode;
                m_isAckValue = isAck;

                // The ack flag lives in bit 7 of the control byte; setting the bit and then
                // toggling it off when isAck is false clears it even if the caller's code already
                // had bit 7 set.
                System.Byte byteControl = byteControlCode;

				// add isAck to bit 7
                byteControl |= 0x80;
                if(isAck == false) // unset isAck to bit 7 
                    byteControl ^= 0x80;       // erase isAck to bit 7

                stream.Write(byteControl);	

                // Control Start Offset (16-bit value)
                stream.Write(IPAddress.HostToNetworkOrder((System.Int16)m_fldDataStart));
                m_userDataStart = m_fldDataStart;

                // Control Length (16-bit value)		// length of User Data
                stream.Write(IPAddress.HostToNetworkOrder((System.Int16)len));
                m_userDataLen		= len;

                // Skip the header length (m_fldDataStart) bytes and copy the user data
                if (len > 0)
                    stream.Write(byteBuf, 0, len);

				// add End-of-Transmission Block Char 
                stream.Write(END_OF_TRANSMISSION_BYTE);

                // The buffer holds the exact wire image: header, user data, then the
                // end-of-transmission byte as the last byte.
                m_msgBuf = tmpStream.ToArray();
               
                m_isValidPacket = true;
            }
            catch (System.IO.IOException e)
            {
                LOG(CRIT, "BuildFromUserData, Caught Exception: " + e.ToString());
                return false;
            }
            return true;
        }

        
        // Attach to a received packet
        public override bool Attach(byte[] byteBuf)
        {
            LOG(METHODS, "Attach( byteBuf )");

            if (byteBuf == null || byteBuf.Length <= 0)
            {
                LOG(WARN, "Attach, byteBuf parameter is null or empty");
                return false;
            }

            // Always clear the flag before an attempted attach, then set it if successful.
            m_isValidPacket     = false;

            m_msgLen            = 0;
            m_msgBuf            = null;     // C# equivalent to "delete [] m_msgBuf;"

            MemoryStream    tmpStream    = new MemoryStream(byteBuf);
            BinaryReader    stream       = new BinaryReader(tmpStream);

            if (byteBuf.Length <= 0)
            {
                LOG(WARN, "Attach, data length (" + byteBuf.Length + ") is too short");
                return false;
            }
            m_msgBuf = byteBuf;
	
            try
            {
                // Get the Total byte Count (User Data & Header and End Of Transmission)
                m_msgLen = IPAddress.NetworkToHostOrder(stream.ReadInt16()) & 0x0000FFFF;
                // Checked before indexing m_msgBuf[m_msgLen - 1] so the end-of-transmission lookup
                // stays inside the buffer.
                if (m_msgLen > byteBuf.Length)
                {
                    LOG(WARN, "Attach, Buffer Len(" + byteBuf.Length + ") is less than Byte Count(" + m_msgLen + ")");
                    return false;
                }
                // A byte count under 12 cannot hold the header and trailer, and a zero count would
                // index at -1 just below.
                if (m_msgLen < m_msgFrameSize)
                {
                    LOG(WARN, "Attach, Byte Count(" + m_msgLen + ") is less than frame size(" + m_msgFrameSize + ")");
                    return false;
                }
                if (m_msgBuf[m_msgLen - 1] != END_OF_TRANSMISSION_BYTE)
                {
                    LOG(WARN, "Attach, Invalid end-of-transmission byte");
                    return false;
                }

                // Get Sequence Number
                m_sequenceNum = IPAddress.NetworkToHostOrder(stream.ReadInt16()) & 0x0000FFFF;
                LOG(LOGIC, "Attach, Sequence# = " + m_sequenceNum);

                // Get the Number Of Packets in The Message
                m_numPieces = stream.ReadByte() & 0x000000FF;
                LOG(LOGIC, "Attach, # Packets in Msg = " + m_numPieces);

                // Get the Piece Number
                m_piece = stream.ReadByte() & 0x000000FF;
                LOG(LOGIC, "Attach, Packet # = " + m_piece);

                if (m_piece > m_numPieces)
                {
                    LOG(WARN, "Attach, Packet #" + m_piece + " is greater than total number of packets for message: " + m_numPieces);
                    ResetMemberVariables();
                    return false;
                }

                Byte byteControl = stream.ReadByte();

                // Only the low 6 bits carry the code; bit 7 is the ack flag, and bit 6 is dropped.
                m_controlCode = byteControl & 0x3F;
                LOG(LOGIC, "Attach, Control Code = " + m_controlCode);
                
                m_isAckValue = ((byteControl >> 7) & 1) == 1;
                LOG(LOGIC, "Attach, Ack = " + m_isAckValue);

                // Get the Payload Start
                m_userDataStart = IPAddress.NetworkToHostOrder(stream.ReadInt16()) & 0x0000FFFF;
                LOG(LOGIC, "Attach, User Data Start = " + m_userDataStart);

                // Get the Payload Length
                m_userDataLen = IPAddress.NetworkToHostOrder(stream.ReadInt16()) & 0x0000FFFF;
                LOG(LOGIC, "Attach, User Data Length = " + m_userDataLen);

                // Verify the Payload size is valid - comport to Java out of bounds exception
                if (m_userDataStart < m_fldDataStart || (m_userDataStart + m_userDataLen) > (m_msgLen - 1))
                {
                    LOG(WARN, "Attach, User Data fields inconsistent with actual buffer size");
                    ResetMemberVariables();
                    return false;
                }

                // Reached only when every header check passes; an IOException leaves the flag
                // false so the method returns false.
                m_isValidPacket = true;
            }
            catch (System.IO.IOException e)
            {
                LOG(WARN, "Attach, Caught Exception: " + e.ToString());
            }

			LOG(METHODS, "Attach, returning");
            
            return m_isValidPacket;
        }
        
        // Copy the User Data from the Packet to the provided buffer.    
        public override Int32 GetUserData(Byte[] byteBuf, Int32 maxLen)
        {
            if (!m_isValidPacket)
            {
                LOG(WARN, "GetUserData, Invalid Packet, returning -1");
                return -1;
            }

            if (byteBuf == null || (maxLen > byteBuf.Length))
            {
                LOG(WARN, "GetUserData, byteBuf parameter is null or smaller than maxLen");
                return -1;
            }

            // Copies at most maxLen bytes, so a short caller buffer truncates the user data rather
            // than failing; the return value is the count copied.
            int length      = (m_userDataLen > maxLen) ? maxLen : m_userDataLen;
            LOG(LOGIC, "GetUserData, Copying " + length + " bytes to user buffer");
            Array.Copy(m_msgBuf, m_userDataStart, byteBuf, 0, length);

            return length;
        }

        // Copy the User Data from the Packet to the provided buffer.    
        public virtual Byte[] GetUserData()
        {
            if (!m_isValidPacket)
            {
                LOG(WARN, "GetUserData, Invalid Packet, returning empty packet");
                return new Byte[0];
            }

            // A zero-length user data section yields an empty array, the same as an invalid
            // packet, so callers cannot tell the two apart from the result alone.
            Byte[] retVal   = new Byte[m_userDataLen];
            Array.Copy(m_msgBuf, m_userDataStart, retVal, 0, m_userDataLen);

            return retVal;
        }

        // Length of the User Data
        public override int GetUserDataLength()
        {
            if (!m_isValidPacket)
            {
                LOG(WARN, "GetUserDataLength, Invalid Packet, returning -1");
                return -1;
            }
            return m_userDataLen;
        }

		// Start of the User Data
        public override Int32 GetUserDataStart()
        {
            if (!m_isValidPacket)
            {
                LOG(WARN, "GetControlCode, Invalid packet");
                return -1;
            }

            return m_userDataStart;
        }
        
        // Control Code is actually part of the header.
        public virtual int GetControlCode()
        {
            if (!m_isValidPacket)
            {
                LOG(WARN, "GetControlCode, Invalid packet");
                return -1;
            }

            LOG(METHODS, "GetControlCode, returning " + m_controlCode);
            return m_controlCode;
        }

        public virtual int GetAckValue()
        {
            if (!m_isValidPacket)
            {
                LOG(WARN, "GetAckValue, Invalid packet");
                return -1;
            }
			LOG(METHODS, "GetAckValue, returning " + (m_isAckValue ? 1 : 0) );
			return (m_isAckValue ? 1 : 0);
        }

        public virtual int GetSequenceNumber()
        {
            if (!m_isValidPacket)
            {
                LOG(WARN, "GetSequenceNumber, Invalid packet");
                return -1;
            }

            LOG(LOGIC, "GetSequenceNumber, returning " + m_sequenceNum);
			return m_sequenceNum;
        }


        // Read a packet from the port.
        public virtual bool ReadFromPort(NetPort port)
        {
            if (port == null)
            {
                LOG(WARN, "ReadFromPort, NetPort pointer is NULL");
                return false;
            }
            
            byte[] byteHeader	= new byte[2];

            byte[] byteMsgBuf	= null;

            int byteCount		= 0;
            int packetLen		= 0;
            
            LOG(LOGIC, "ReadFromPort,  Host [" + port.GetHost() + "]");
            
            Empty();
            
            // Only the 2-byte byte count is read first, since it gives the size of the rest of the
            // packet.
            if((byteCount = port.ReceiveData(byteHeader, 2)) != 2)
            {
                LOG(CONNECTIONWARN, "ReadFromPort, Failed to read packet header");
                ResetMemberVariables();
                return false;
            }
            LOG(LOGIC, "ReadFromPort, Read packet header of " + byteCount + " bytes");

            // Convert two byte packet header from Network Byte Order to .NET integer values            
            packetLen = ((byteHeader[0] << 8) & 0xFF00) + (byteHeader[1] & 0xFF);
            LOG(LOGIC, "ReadFromPort, Packet length will be " + packetLen + " bytes");

			// Rejects lengths under the 12-byte frame before allocating, which also keeps
			// remainingLen positive.
			if(packetLen < m_msgFrameSize)
			{
				LOG(WARN, "ReadFromPort, ERROR: Read invalid packet length (" + packetLen  + ") from header");
				return false;
			}

            byteMsgBuf = new byte[packetLen];

            // The byte count bytes are copied back in so Attach sees the full packet from offset 0
            // and can check it.
            byteMsgBuf[0] = byteHeader[0];
            byteMsgBuf[1] = byteHeader[1];

            int remainingLen = packetLen - 2;
            LOG(LOGIC, "ReadFromPort, Reading " + remainingLen + " additional bytes");
            
            // Reads the rest into the buffer from offset 2, after the header bytes already placed
            // there.
            byteCount = port.ReceiveData(byteMsgBuf, 2, remainingLen);
                 
            if(byteCount != remainingLen)
            {
                LOG(CONNECTIONWARN, "ReadFromPort, Failed to read " + remainingLen + " bytes, deleting buffer");
                ResetMemberVariables();
                return false;
            }
            
            LOG(LOGIC, "ReadFromPort, Finished reading packet of " + packetLen + " bytes, attaching buffer");

            bool retVal = Attach(byteMsgBuf);
            
            if (!retVal)
            {
                LOG(CONNECTIONWARN, "ReadFromPort, Failed to attach buffer, deleting buffer");
                ResetMemberVariables();
            }
            
            LOG(LOGIC, "ReadFromPort, returning " + retVal);
            
            return retVal;
        }
        
        
		// Diagnostic dump tool - not efficient with strings
		public override string ToString()
		{
            // Dumps no more than the stored buffer holds, even if the byte count says more.
            int packetLen = (m_msgLen < 0 || m_msgBuf == null) ? 0 : Math.Min(m_msgLen, m_msgBuf.Length);
            StringBuilder txt = new StringBuilder(240 + (packetLen * 7));

			txt.Append("\r\n\tByte Count      = " + m_msgLen);
            txt.Append("\r\n\tSequence Number = " + m_sequenceNum);
            txt.Append("\r\n\tControl Code    = " + m_controlCode);
            txt.Append("\r\n\tAck Value       = " + m_isAckValue);

            txt.Append("\r\n\tUser Data Len   = " + m_userDataLen);
            txt.Append("\r\n\tUser Data Start = " + m_userDataStart);
            
            txt.Append("\r\n\tPacket Buffer =");
			for (int i = 0; i < packetLen; i++) 
			{
				txt.Append(" [0x" + Convert.ToString(m_msgBuf[i]&0xff,16) + "]");
			}
			
            txt.Append("\r\n");
			return txt.ToString();
		}

/* Member Variables */
        protected int           m_sequenceNum;              // Sequence Number of the packet, shared by fragmented packets
        protected int           m_numPacketsInSeq;          // Number of Fragments for a given sequence number
        protected int           m_controlCode;              // Control Code for the packet
        protected int           m_numPieces;                // Total number of expected packets for this sequence number
        protected int           m_piece;                    // Packet number of the current packet
        protected bool			m_isAckValue;				// Set if ack message
	} // End of Class CilPacket
} // End of namespace Calranex.CtiOs.Cil
