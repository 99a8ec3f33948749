using System;

namespace Calranex.CtiOs.Util
{
	/// <summary>
	/// Byte buffer that Arg, Arguments and ArgPackager pack into and unpack from. Values are
	/// written at the append index and read from the read cursor, most significant byte first,
	/// like the CilPacket header. Writers return the number of bytes written, or -1 when the
	/// buffer would grow past its limit; readers throw when too few bytes are left.
	/// </summary>
	public class Serialize
	{
		private byte[]	m_buffer;
		private int		m_appendIndex;
		private int		m_readIndex;
		private int		m_maxSize;

		/// <summary>An empty buffer for writing, holding at most iMaxSize bytes.</summary>
		public Serialize(int iMaxSize)
		{
			m_maxSize = iMaxSize;
			m_buffer = new byte[Math.Min(iMaxSize, 256)];
		}

		/// <summary>A buffer for reading the first iLength bytes of rBuffer.</summary>
		public Serialize(byte[] rBuffer, int iLength, int iMaxSize)
		{
			m_maxSize = Math.Max(iMaxSize, iLength);
			m_buffer = new byte[iLength];
			Array.Copy(rBuffer, m_buffer, iLength);
			m_appendIndex = iLength;
		}

		public int GetCurrentAppendIndex() { return m_appendIndex; }

		/// <summary>Bytes written and not yet read.</summary>
		public int GetLength() { return m_appendIndex - m_readIndex; }

		/// <summary>A copy of the bytes written so far.</summary>
		public byte[] GetBytes()
		{
			byte[] rBytes = new byte[m_appendIndex];
			Array.Copy(m_buffer, rBytes, m_appendIndex);
			return rBytes;
		}

		private int Append(long lValue, int iCount)
		{
			if (m_appendIndex + iCount > m_maxSize) return -1;
			if (m_appendIndex + iCount > m_buffer.Length)
				Array.Resize(ref m_buffer, Math.Min(m_maxSize, Math.Max(m_buffer.Length * 2, m_appendIndex + iCount)));
			for (int i = iCount - 1; i >= 0; i--)
				m_buffer[m_appendIndex++] = (byte)(lValue >> (8 * i));
			return iCount;
		}

		private long Take(int iCount)
		{
			if (GetLength() < iCount)
				throw new IndexOutOfRangeException("Serialize: " + iCount + " bytes wanted, " + GetLength() + " left");
			long lValue = 0;
			for (int i = 0; i < iCount; i++)
				lValue = (lValue << 8) | m_buffer[m_readIndex++];
			return lValue;
		}

		public int WriteByte(byte bValue)		{ return Append(bValue, 1); }
		public int WriteUByte(short sValue)		{ return Append(sValue, 1); }
		public int WriteShort(short sValue)		{ return Append(sValue, 2); }
		public int WriteUShort(int iValue)		{ return Append(iValue, 2); }
		public int WriteInt(int iValue)			{ return Append(iValue, 4); }
		public int WriteUInt(uint uValue)		{ return Append(uValue, 4); }
		public int WriteBool(bool bValue)		{ return Append(bValue ? 1 : 0, 1); }

		public int Write(byte[] rData, int iCount)
		{
			if (m_appendIndex + iCount > m_maxSize) return -1;
			for (int i = 0; i < iCount; i++) Append(rData[i], 1);
			return iCount;
		}

		public byte ReadByte()		{ return (byte)Take(1); }
		public short ReadUByte()	{ return (short)Take(1); }
		public short ReadShort()	{ return (short)Take(2); }
		public int ReadUShort()		{ return (int)Take(2); }
		public int ReadInt()		{ return (int)Take(4); }
		public uint ReadUInt()		{ return (uint)Take(4); }
		public bool ReadBool()		{ return Take(1) != 0; }

		public byte[] Read(int iCount)
		{
			byte[] rData = new byte[iCount];
			for (int i = 0; i < iCount; i++) rData[i] = (byte)Take(1);
			return rData;
		}
	}
}
