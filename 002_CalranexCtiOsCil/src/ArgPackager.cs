using System;
using System.Collections.Concurrent;

namespace Calranex.CtiOs.Cil
{
	using Serialize = Calranex.CtiOs.Util.Serialize;

	using LogManager = Util.LogManager;

	/// <summary>
	/// The arg packager contains the shared global interface between the PIM, HostRealizer, and CIL
	/// that handles serializing and deserializing Args across the wire.  The arg packager packages
	/// and unpackages ALL Args.  Args should have their own pack and unpack() method contained in their
	/// definition that deal with how to package up and unpackage their own members.
	/// </summary>

	public class ArgPackager
	{
		public static readonly int METHODS = 0x01000000;

		public static readonly int LOGIC = 0x02000000;

		/// <summary>
		/// Unlike ArgFactory, where CRIT is 0x02000001 and WARN is 0x02000002, these masks lack the
		/// 0x02000000 bit, so the same trace mask may enable them differently.
		/// </summary>
		public static readonly int CRIT = 0x00000001;

		public static readonly int WARN = 0x00000002;

		/// <summary>
		/// Pack logger.
		/// </summary>

		private static LogManager m_log = LogManager.Instance();

		/// <summary>
		/// Log a message. Using the mask removes the requirement
		/// that all logic be wrapped in "if( m_log.IsTraceMaskEnabled())"
		/// </summary>

		protected internal static void LOG( int iTraceMask, string  sMsg)
		{
			if(null == m_log)

				m_log = LogManager.Instance();

			if(null != m_log && m_log.IsTraceMaskEnabled(iTraceMask))

				m_log.Trace( iTraceMask, "ArgPackager." + sMsg);
		}

		/// <summary>
		/// Contructor initializes logging mechanisms. 
		/// </summary>

		public ArgPackager()
		{
			LOG( METHODS, "ArgPackager()");
		}

		//
		// Narrative:
		//
		//	Read a single byte at a time off the serialization object passed.  The read
		//	byte will inform us what arg type to create.  The type is used to call the
		//	static arg factory to create the correct arg.  The created arg's unpack2()
		//	method is then called with the serialization object allowing the arg to finish
		//	unpacking itself off the wire.
		//

		public static Arg Unpack2(Serialize rSerialize)
		{
			ArgClassID iClassID = ArgClassID.eUnknownArgType;

			LOG( METHODS, "Unpack2()");

			try
			{
				// The class code takes a single unsigned byte on the wire, so only codes 0 to 255
				// can round-trip through this packager.
				iClassID = (ArgClassID)rSerialize.ReadUByte();
			}
			catch(Exception e)
			{
				LOG( CRIT, "Unpack2, caught exception reading Class ID from serial object because of: " + e.Message);

				return null;
			}
			
			// The factory decides the concrete Arg type; a null result means no built-in or
			// registered user factory knows the code.
			Arg oArg = ArgFactory.NewArg(iClassID);
			
			if(null == oArg)
			{
				LOG( WARN, "Unpack2, unrecognized arg type, unabled to unpack data");

				return null;
			}

			// Once the class byte is read the stream position has advanced, so a failure here
			// leaves the stream partway through this arg and the null return gives no way to
			// resynchronise.
			if(oArg.Unpack2(rSerialize) < 0)
			{
				LOG( WARN, "Unpack2, arg failed to unpack itself from serial object");

				return null;
			}
			
			LOG( METHODS, "Unpack2, successful, returning");

			return oArg;
		}

		//
		// Narrative:
		//
		//	Tell an argument object how to serialize its member attributes.  In order for
		//	a argument to be serialized properly, it must have a public unique class id.
		//	Therefore, genericize it's class id using ArgClassID and then ask it to pack
		//	itself.
		//
		//	ArgClassID is typecast as an int32 because it uses hex values to cast an arg 
		//	object to its correct type.  When writing into the serialization object we
		//	need to only send a byte for transmission.
		//
		// Notes:
		//
		//	In the future, there might be an issue with passing back a zero-ed flag for 
		//	an unrecognized type.
		//

		public static int Pack2(Serialize rSerialize, Arg rArg)
		{
			LOG( METHODS, "Pack2()");

			// The checked cast throws OverflowException for a class id above short.MaxValue
			// instead of truncating it. Any result of zero or less from WriteUByte counts as
			// failure.
			if(rSerialize.WriteUByte(checked((short)(int)rArg.GetClassID())) <= 0)
			{
				LOG( CRIT, "Pack2, failed to write Class ID to serial object");

				return -1;
			}

			// Must follow the class byte, because Unpack2 reads the class id first to choose which
			// type unpacks the rest.
			if(rArg.Pack2(rSerialize) < 0)
			{
				LOG( CRIT, "Pack2, failed to pack arg object");

				return -1;
			}
			
			LOG( METHODS, "Pack2, successful, returning");

			return 1;
		}
	}
}
