using System;

namespace Calranex.CtiOs.Cil
{
	using Serialize = Calranex.CtiOs.Util.Serialize;

	/// <summary>
	/// Argument that holds an embedded Arguments array.
	/// </summary>

	public class ArgArguments : Arg
	{
		/// <summary>
		/// Null is a legal value and is sent as a single 0x00 flag byte with no body.
		/// </summary>
		protected internal Arguments m_Arguments = null;

		/// <summary>
		/// Initialize the argument type. 
		/// </summary>

		public ArgArguments()
		{
			this.m_iType = ArgDataType.ARG_ARGUMENT;
		}

		/// <summary>
		/// Retrieve arg type.
		/// </summary>

		public override ArgDataType GetArgType()
		{
			return m_iType;
		}

		/// <summary>
		/// Retrieve class id.
		/// </summary>

		public override ArgClassID GetClassID()
		{
			return ArgClassID.eArgArguments;
		}

		/// <summary>
		/// Retrieve value of set object.
		/// </summary>

		public virtual Arguments GetValue()
		{
            lock (this.m_cs)
            {
                return m_Arguments;
            }
		}

        /// <summary>
        /// Accepts null and always reports true.
        /// </summary>
        public virtual bool SetValue( Arguments rArgs)
		{
            lock(this.m_cs)
            {
                m_Arguments = rArgs;
                return true;
            }
		}

		/// <summary>
		/// Take the state of the embedded arguments array and push it into 
		/// the serialization object for passing across the wire.
		/// </summary>
		protected internal override int Pack2(Serialize rSerialize)
        {
            lock (this.m_cs)
            {
                LOG(METHODS, "Pack2()");

                // Wire format is a one-byte presence flag: 0x01 followed by the packed Arguments,
                // or 0x00 alone for a null reference. Unpack2 reads the same flag.
                byte[] bData = new byte[1];
                bData[0] = 0x01;

                if (m_Arguments != null)
                {
                    if (rSerialize.Write(bData, 1) < 0)
                    {
                        LOG(Arg.CRIT, "Pack2, Failed to write array flag 0x01 to serial object");

                        return -1;
                    }

                    if (m_Arguments.Pack2(rSerialize) < 0)
                    {
                        LOG(Arg.CRIT, "Pack2, Failed to pack Arguments array");

                        return -1;
                    }
                }
                else
                {
                    bData[0] = 0x00;

                    if (rSerialize.Write(bData, 1) < 0)
                    {
                        LOG(Arg.CRIT, "Pack2, Failed to write array flag 0x00 to serial object");

                        return -1;
                    }
                }

                // Returns 1 on success and -1 on any write failure, matching the sign test callers
                // use.
                return 1;
            }
		}

		/// <summary>
		/// Unpack an embedded arguments array from a serialization object.
		/// </summary>

		protected internal override int Unpack2(Serialize rSerialize)
        {
            lock (this.m_cs)
            {
                LOG(METHODS, "Unpack2()");
                byte[] bRead;

                LOG(LOGIC, "Unpack2, Unpacking Arguments array");

                try
                {
                    bRead = rSerialize.Read(1);
                }
                catch (Exception e)
                {
                    LOG(Arg.CRIT, "Unpack2, Failed to read ArgArguments reference initialized flag due to: " + e.Message);

                    return -1;
                }

                // Cleared before the flag is tested, so a 0x00 flag leaves the value null rather
                // than keeping whatever this object held before.
                m_Arguments = null;

                // Any flag value other than 0x01 is treated as absent, leaving m_Arguments null
                // and still returning success.
                if (bRead[0] == 0x01)
                {
                    m_Arguments = new Arguments();

                    // A failed nested unpack fails this one, so no half-read array is returned.
                    if (m_Arguments.Unpack2(rSerialize) < 0)
                    {
                        LOG(Arg.CRIT, "Unpack2, Failed to unpack embedded arguments array");

                        return -1;
                    }
                }

                return 1;
            }
		}
	}

}
