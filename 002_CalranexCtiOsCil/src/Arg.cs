using System;
using Calranex.CtiOs.Util;

namespace Calranex.CtiOs.Cil
{
	///	 <summary>Class Arg
	///	 </summary>
	public class Arg : ArgBase, System.ICloneable
	{
		/// <summary>
		/// The type of data contained in the Arg
		/// </summary>
		protected ArgDataType m_iType;

		/// <summary>
		/// 32-bit Int value
		/// </summary>
		private Int32 m_intval;
		
		/// <summary>
		/// Unsigned 32-bit value, 0 to 4,294,967,295
		/// </summary>
		private uint m_uintval;
		
		/// <summary>
		/// 16-bit unsigned value , 0 to 65,535
		/// </summary>
		private UInt16 m_ushortval;
		
		/// <summary>
		/// 16-bit signed value, -32,768 to 32,767
		/// </summary>
		private Int16 m_shortval;
		
		/// <summary>
		/// Boolean value
		/// </summary>
		private bool m_boolval;
		
		/// <summary>
		/// String value
		/// </summary>
		private string m_string;

		/// <summary>
		/// Write a message to the supplied logger.</summary>
		/// 
		///	<param name="iTraceLevel">The class's trace level.</param>
		///	<param name="sMessage">The message written to the logger.</param>
		/// <returns>nothing</returns>
		protected internal virtual void LOG(int iTraceLevel, string sMessage)
		{
			// The logger is fetched lazily on the first trace, so construction does not depend on
			// LogManager being ready.
			if(m_log == null)
				m_log = LogManager.Instance();
			
			// The message is built and written only when this trace level is enabled in the mask.
			if(m_log != null && m_log.IsTraceMaskEnabled(iTraceLevel))
				m_log.Trace(iTraceLevel, GetTracePrefix() + sMessage);
		}

		///	<summary>Method used by LOG to get the prefix for tracing.
		///Identifies the class, this, and the type of Arg.</summary>
		///	<returns>Prefix string.</returns>
		protected internal virtual string GetTracePrefix()
		{
			string sType = null;
			switch(m_iType)
			{
				case ArgDataType.ARG_NOTSET:
					sType = "ARG_NOTSET";
					break;
				case ArgDataType.ARG_INT:
					sType = "ARG_INT";
					break;
				case ArgDataType.ARG_STRING:
					sType = "ARG_STRING";
					break;
				case ArgDataType.ARG_ARGARRAY:
					sType = "ARG_ARGARRAY";
					break;
				case ArgDataType.ARG_ARGUMENT:
					sType = "ARG_ARGUMENT";
					break;
				case ArgDataType.ARG_BOOL:
					sType = "ARG_BOOL";
					break;
				case ArgDataType.ARG_UINT:
					sType = "ARG_UINT";
					break;
				case ArgDataType.ARG_USHORT:
					sType = "ARG_USHORT";
					break;
				case ArgDataType.ARG_SHORT:
					sType = "ARG_SHORT";
					break;
				default:
					sType = "ARG_NOTSET";
					break;
			}
			// The hash code tells instances apart in the trace. The type name comes from the
			// switch above, and unknown values such as the serial tags print as ARG_NOTSET.
			return this.m_sClass + "(" + this.GetHashCode() + ", type: " + sType + ").";
		}

		/// <summary>
		/// Size of an integer operand
		/// </summary>
		public int INTSIZE = 4;
		
		/// <summary>
		/// Size of a short operand
		/// </summary>
		public int SHORTSIZE = 2;
		
		/// <summary>
		/// Size of an unsigned integer operand
		/// </summary>
		public int UINTSIZE = 4;
		
		/// <summary>
		/// Size of an unsigned short operand
		/// </summary>
		public int USHORTSIZE = 2;
		
		/// <summary>
		/// Size of a boolean operand
		/// </summary>
		public int BOOLSIZE = 1;

		/// <summary>Trace Level. Used by the LOG method.</summary>
		public static readonly int METHODS = 0x01000000;
		
		/// <summary>Trace Level. Used by the LOG method.</summary>
		public static readonly int LOGIC = 0x02000000;
		
		/// <summary>Trace Level. Used by the LOG method.</summary>
		public static readonly int CRIT = 0x1;
		
		/// <summary>Trace Level. Used by the LOG method.</summary>
		public static readonly int WARN = 0x02000002;
		
		/// <summary>The maximum size of a 16-bit integer.</summary>
		public static readonly long MAX_SHORT = 32767;
		
		/// <summary>The maximum size of a 16-bit unsigned value. 0 to 65,535</summary>
		public static readonly long MAX_USHORT = 65535;

		/// <summary>The maximum size of a 32-bit integer.</summary>
		public static readonly long MAX_INT = 2147483647;
		
		/// <summary>The maximum size of a 32-bit unsigned integer. 
		/// 0 to 4,294,967,295</summary>
		public static readonly long MAX_UINT = 0xFFFFFFFF;
		
		/// <summary>The minimum size of a 16-bit integer.</summary>
		public static readonly long MIN_SHORT = -32768;

		/// <summary>The minimum size of a 32-bit integer.</summary>
		public static readonly long MIN_INT = Int32.MinValue;

		/// <summary>Constructor for Arg objects with unset Arg type.</summary>
		/// <returns>nothing</returns>
		public Arg()
		{
			// m_sClass must be set before the first LOG call, because GetTracePrefix puts it in
			// every message.
			m_sClass = Utility_Methods.GetSimpleClassName(this);
			LOG(METHODS, "Arg()");
			INIT_ARG(ArgDataType.ARG_NOTSET, 0);
		}

		/// <summary> Copy Constructor
		/// The source ARG copied is the result of a SetValue(absolute).
		/// Any requested coercion to another ARG type must be saved
		/// separately.
		/// </summary>
		/// 
		///<param name="rSrcArg">The source ARG to be copied</param>
		/// <returns>nothing</returns>
		public Arg(Arg rSrcArg)
		{
			m_sClass = Utility_Methods.GetSimpleClassName(this);
			LOG(METHODS, "Arg( rSrcArg )");
			
			//Go through the operator assignments and copy
			//values based on the source arg's type.
			INIT_ARG(ArgDataType.ARG_NOTSET, 0);
			// Only the field for the source's type is copied. Cached conversions in the source's
			// other fields are not carried over.
			m_iType = rSrcArg.m_iType;
			switch(m_iType)
			{
				case ArgDataType.ARG_INT:
					m_intval = rSrcArg.m_intval;
					break;
				case ArgDataType.ARG_UINT:
					m_uintval = rSrcArg.m_uintval;
					break;
				case ArgDataType.ARG_SHORT:
					m_shortval = rSrcArg.m_shortval;
					break;
				case ArgDataType.ARG_USHORT:
					m_ushortval = rSrcArg.m_ushortval;
					break;
				case ArgDataType.ARG_BOOL:
					m_boolval = rSrcArg.m_boolval;
					break;
				case ArgDataType.ARG_STRING:
					// A null source string is copied as an empty string, so the copy never holds
					// null for ARG_STRING.
					string pTemporary = (rSrcArg.m_string == null) ? "" : rSrcArg.m_string;
					// A new char array is built so that this Arg's string is a separate instance
					// from the source's.
					m_string = new string(pTemporary.ToCharArray());
					break;
				// Serial tags and array types are not copied, and the new Arg is reset to NOTSET.
				default:
					INIT_ARG(ArgDataType.ARG_NOTSET, 0);
					break;
			}
		}
		
		/// <summary>
		/// Sets the Arg type and value.
		/// </summary>
		/// <param name="iType">The type of Arg</param>
		/// <param name="iValue">The new value for an Arg</param>
		/// <returns>none</returns>
		protected internal virtual void INIT_ARG(ArgDataType iType, int iValue)
		{
			// This overload only handles ARG_INT, ARG_NOTSET and ARG_USHORT. Any other type is
			// ignored silently and the Arg stays unchanged.
			if(iType == ArgDataType.ARG_INT || iType == ArgDataType.ARG_NOTSET)
			{
				m_iType = iType;
				m_intval = iValue;
			}
			else if(iType == ArgDataType.ARG_USHORT)
			{
				m_iType = iType;
				// The cast keeps the low 16 bits, so callers must range-check the value first.
				m_ushortval = (UInt16)iValue;
			}
		}
		
		/// <summary>
		/// Sets the Arg type and value.
		/// </summary>
		/// <param name="iType">Type of Arg</param>
		/// <param name="nValue">Value of Arg</param>
		/// <returns>none</returns>
		protected internal virtual void INIT_ARG(ArgDataType iType, Int16 nValue)
		{
			if(iType == ArgDataType.ARG_SHORT)
			{
				m_iType = iType;
				m_shortval = nValue;
			}
		}

		/// <summary>
		/// Sets the Arg type and value
		/// </summary>
		/// <param name="iType">Type of Arg</param>
		/// <param name="lValue">Value of Arg</param>
		/// <returns>none</returns>
		protected internal virtual void INIT_ARG(ArgDataType iType, long lValue)
		{
			// Each typed overload changes the Arg only when iType matches its own value type. A
			// mismatched pair is a no-op.
			if(iType == ArgDataType.ARG_UINT)
			{
				m_iType = iType;
				// The cast keeps the low 32 bits. SetValueUInt checks the range before calling
				// this.
				m_uintval = (uint)lValue;
			}
		}
		
		/// <summary>
		/// Sets the Arg type and value.
		/// </summary>
		/// <param name="iType">Type of Arg</param>
		/// <param name="bValue">Value of Arg</param>
		/// <returns>none</returns>
		protected internal virtual void INIT_ARG(ArgDataType iType, bool bValue)
		{
			if(iType == ArgDataType.ARG_BOOL)
			{
				m_iType = iType;
				m_boolval = bValue;
			}
		}
		
		/// <summary>
		/// Sets the Arg type and the value.
		/// </summary>
		/// <param name="iType">Type of Arg</param>
		/// <param name="sValue">Value of Arg</param>
		/// <returns>none</returns>
		protected internal virtual void INIT_ARG(ArgDataType iType, string sValue)
		{
			if(iType == ArgDataType.ARG_STRING)
			{
				m_iType = iType;
				// The reference is stored as given, and null is allowed. GetValueString then
				// returns null with true, and Pack2 writes a null string as an empty one.
				m_string = sValue;
			}
		}

		/// <summary>
		/// Creates a new copy of an object and returns it. </summary>
		///	<returns>The Clone.</returns>
		public virtual object Clone()
		{
			// A clone holds only the current typed value, made through the copy constructor.
			return new Arg( this );
		}
		
		/// <summary>
		/// Checks to see whether the string is only a sequence of digits.
		/// </summary>
		/// <param name="sVal">String to be checked</param>
		/// <returns>True, if the string is numeric.</returns>
		protected internal virtual bool IsNumeric(System.String sVal)
		{
			LOG(METHODS, ".IsNumeric(\"" + sVal + "\")");
			// A null string is never numeric. The conversions below therefore treat a null string
			// as a failed conversion.
			if(sVal == null)
				return false;

			try
			{
				// Int64.Parse accepts an optional leading sign and surrounding white space, so
				// "-12" and " 7 " count as numeric here, not just bare digits. A FormatException,
				// or an OverflowException for digits beyond a long, is turned into false.
				Int64.Parse(sVal);
			}
			catch(System.SystemException fe)
			{
				LOG(Arg.WARN, "IsNumeric(" + sVal + ") failed, " + fe.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Retrieves the Arg value as an integer (int).</summary>
		/// 
		/// <param name="nValue">value as an integer</param>
		/// <returns>True - if the Arg has been successfully retried as an int.
		/// False - if the Arg value has not been successfully retrieved as an integer.</returns>
		public virtual bool GetValueInt(out int nValue)
		{
			LOG(METHODS, "GetValueInt()");
			// The out value is set to a sentinel of Int32.MaxValue before any check, so callers
			// must test the return value rather than the number.
			nValue = Int32.MaxValue;
			lock(m_cs)
			{
				switch(m_iType)
				{
				  case ArgDataType.ARG_INT:
					break;
				  case ArgDataType.ARG_UINT:
					// IsValidInt takes a long, so a uint widens without loss. Values above
					// 2147483647 are rejected instead of wrapping negative.
					if(IsValidInt(m_uintval))
						m_intval = (int)m_uintval;
					else
						return false;
					break;
				  case ArgDataType.ARG_SHORT:
					m_intval = m_shortval;
					break;
				  case ArgDataType.ARG_USHORT:
					m_intval = m_ushortval;
					break;
				  case ArgDataType.ARG_BOOL:
					  m_intval = m_boolval ? 1 : 0;
					break;
				  case ArgDataType.ARG_STRING:
					// The string goes through IsNumeric and then Int64.Parse, and the result is
					// range-checked as a long. For example, "3000000000" parses but fails
					// IsValidInt, and the method returns false.
					if(IsNumeric(m_string))
					{
						long l = 0; //long is a place holder

						try
						{
							l = Int64.Parse(m_string);
						}
						catch(System.FormatException fe)
						{
							LOG(Arg.WARN, "GetValueInt, Cannot convert \"" + m_string + "\", " + fe.Message);
							return false;
						}
						if(IsValidInt(l))
							m_intval = (int)l;
						else
							return false;
					}
					else
					{
						LOG(Arg.WARN, "GetValueInt, Cannot convert \"" + m_string + "\" to an int");
						return false;
					}
					break;
				  default:
					LOG(Arg.WARN, "GetValueInt, No value set");
					return false;
				}
				nValue = m_intval;
			}
			return true;
		}

		/// <summary>
		/// Retrieves the Arg value as an unsigned integer (uint).</summary>
		/// 
		/// <param name="nValue">value as an unsigned integer</param>
		/// <returns>True - if the Arg has been successfully retried as an unsigned int.
		/// False - if the Arg value has not been successfully retrieved as an unsigned integer.</returns>
		public virtual bool GetValueUInt(out long nValue)
		{
			LOG(METHODS, "GetValueUInt()");
			// The out value starts at Int64.MaxValue, which lies outside the uint range, so it can
			// never be mistaken for a converted value.
			nValue = Int64.MaxValue;
			
			lock(m_cs)
			{
				switch(m_iType)
				{
				  case ArgDataType.ARG_INT:
					// Negative ints are rejected, because IsValidUInt requires 0..4294967295.
					if(IsValidUInt(m_intval))
						m_uintval = (uint)m_intval;
					else
						return false;
					break;
				  case ArgDataType.ARG_UINT:
					break;
				  case ArgDataType.ARG_SHORT:
					// Negative shorts are rejected in the same way. For example, -1 returns false
					// instead of becoming 4294967295.
					if(IsValidUInt(m_shortval))
						m_uintval = (uint)m_shortval;
					else
						return false;
					break;
				  case ArgDataType.ARG_USHORT:
					m_uintval = m_ushortval;
					break;
				  case ArgDataType.ARG_BOOL:
					  m_uintval = m_boolval ? (uint)1 : 0;
					break;
				  case ArgDataType.ARG_STRING:
					if(IsNumeric(m_string))
					{
						try
						{
							Int64 l = Int64.Parse(m_string);
							if(IsValidUInt(l))
								m_uintval = (uint)l;
							else
								return false;
						}
						catch(System.FormatException fe)
						{
							LOG(Arg.WARN, "GetValueUInt, Cannot convert \"" + m_string + "\", " + fe.Message);
							return false;
						}
					}
					else
					{
						LOG(Arg.WARN, "GetValueUInt, Cannot convert \"" + m_string + "\" to an unsigned int");
						return false;
					}
					break;
				  default:
					LOG(Arg.WARN, "GetValueUInt, No value set");
					return false;
				}
				
				nValue = m_uintval;
			}
			return true;
		}
		
		/// <summary>
		/// Retrieves the Arg value as a short int (short).</summary>
		/// 
		/// <param name="nValue">value as a short int</param>
		/// <returns>True - if the Arg has been successfully retried as a short int.
		/// False - if the Arg value has not been successfully retrieved as a short int.</returns>
		public virtual bool GetValueShort(out Int16 nValue)
		{
			LOG(METHODS, "GetValueShort()");
			nValue = Int16.MaxValue;
			lock(m_cs)
			{
				switch(m_iType)
				{
				  case ArgDataType.ARG_INT:
					// Ints outside -32768..32767 are rejected.
					if(IsValidShort(m_intval))
						m_shortval = (short)m_intval;
					else
						return false;
					break;
				  case ArgDataType.ARG_UINT:
					if(IsValidShort(m_uintval))
						m_shortval = (short)m_uintval;
					else
						return false;
					break;
				  case ArgDataType.ARG_SHORT:
					break;
				  case ArgDataType.ARG_USHORT:
					// 32768..65535 do not fit a short and are rejected.
					if((IsValidShort(m_ushortval)))
						m_shortval = (short)m_ushortval;
					else
						return false;
					break;
				  case ArgDataType.ARG_BOOL:
					 m_shortval = (short)(m_boolval ? 1 : 0);
					break;
				  case ArgDataType.ARG_STRING:
					if(IsNumeric(m_string))
					{
						//Int64 is being used as a place holder for a large integer.
						Int64 lValue = 0;
						try
						{
							
							lValue = Int64.Parse(m_string); 
						}
						catch(System.FormatException fe)
						{
							LOG(Arg.WARN, "GetValueShort, Cannot convert \"" + m_string + "\", " + fe.Message);
							return false;
						}
						if(IsValidShort(lValue))
							m_shortval = (short)lValue;
						else
							return false;
					}
					else
					{
						LOG(Arg.WARN, "GetValueShort, Cannot convert \"" + m_string + "\" to a short");
						return false;
					}
					break;
				  default:
					LOG(Arg.WARN, "GetValueShort, No value set");
					return false;
				}
				nValue = m_shortval;
			}
			return true;
		}
		
		/// <summary>
		/// Retrieves the Arg value as an unsigned short (UShort).</summary>
		/// 
		/// <param name="nValue">value as an unsigned short</param>
		/// <returns>True - if the Arg has been successfully retried as an unsigned short.
		/// False - if the Arg value has not been successfully retrieved as an unsigned short.</returns>
		public virtual bool GetValueUShort(out int nValue)
		{
			LOG(METHODS, "GetValueUShort()");
			// The out parameter is an int so it can hold 0..65535. Int32.MaxValue is the sentinel
			// on failure.
			nValue = Int32.MaxValue;
		
			lock(m_cs)
			{
				switch(m_iType)
				{
				  case ArgDataType.ARG_INT:
					// Only 0..65535 converts to an unsigned short. Negative shorts and larger ints
					// return false.
					if(IsValidUShort(m_intval))
						m_ushortval = (UInt16)m_intval;
					else
						return false;
					break;
				  case ArgDataType.ARG_UINT:
					if(IsValidUShort(m_uintval))
						m_ushortval = (UInt16)m_uintval;
					else
						return false;
					break;
				  case ArgDataType.ARG_SHORT:
					if(IsValidUShort(m_shortval))
						m_ushortval = (UInt16)m_shortval;
					else
						return false;
					break;
				  case ArgDataType.ARG_USHORT:
					break;
				  case ArgDataType.ARG_BOOL:
					   m_ushortval = (ushort)(m_boolval ? 1 : 0);
					break;
				  case ArgDataType.ARG_STRING:
					if(IsNumeric(m_string))
					{
						//Int64 is being used as a place holder for a large integer.
						Int64 lValue = 0;
						try
						{

							lValue = Int64.Parse(m_string);
						}
						catch(System.FormatException fe)
						{
							LOG(Arg.WARN, "GetValueUShort, Cannot convert \"" + m_string + "\", " + fe.Message);
							return false;
						}
						if(IsValidUShort(lValue))
							m_ushortval = (UInt16)lValue;
						else
							return false;
					}
					else
					{
						LOG(Arg.WARN, "GetValueUShort, Cannot convert \"" + m_string + "\" to an unsigned short");
						return false;
					}
					break;
				  default:
					LOG(Arg.WARN, "GetValueUShort, No value set");
					return false;
				}
			
				nValue = m_ushortval;
			}
			return true;
		}
		
		
		/// <summary>
		/// Retrieves the Arg value as a Boolean value.</summary>
		/// 
		/// <param name="bValue">value as a Boolean value</param>
		/// <returns>True - if the Arg has been successfully coerced into a boolean valuey.
		/// False - if the Arg value has not been successfully retrieved as a Boolean value.</returns>
		public virtual bool GetValueBool(out bool bValue)
		{
			LOG(METHODS, "GetValueBool()");
			bValue = false;
			lock(m_cs)
			{
				switch(m_iType)
				{
				  case ArgDataType.ARG_INT:
					// Any non-zero number counts as true.
					m_boolval = m_intval == 0 ? false : true;
					break;
				  case ArgDataType.ARG_UINT:
					m_boolval = m_uintval == 0 ? false : true;
					break;
				  case ArgDataType.ARG_SHORT:
					m_boolval = m_shortval == 0 ? false : true;
					break;
				  case ArgDataType.ARG_USHORT:
					m_boolval = m_ushortval == 0 ? false : true;
					break;
				  case ArgDataType.ARG_BOOL:
					break;
				  case ArgDataType.ARG_STRING:
					// A numeric string such as "-3" is treated as a number, so it is true and only
					// a value of zero gives false. Non-numeric text goes to Boolean.Parse, which
					// accepts only "True" or "False" with any casing and surrounding white space.
					if(IsNumeric(m_string))
					{
						try
						{
							m_boolval = Int64.Parse(m_string) == 0 ? false : true;
						}
						catch(System.FormatException fe)
						{
							LOG(Arg.WARN, "GetValueBool, Cannot convert \"" + m_string + "\", " + fe.Message);
							return false;
						}
					}
					else
					{
						try
						{
							m_boolval = Boolean.Parse(m_string);
						}
						// A null string gives an ArgumentNullException, other text a FormatException.
						catch(System.SystemException fe)
						{
							LOG(Arg.WARN, "GetValueBool, Cannot convert \"" + m_string + "\", " + fe.Message);
							return false;
						}
					}
					break;
				  default:
					LOG(Arg.WARN, "GetValueBool, No value set");
					return false;
				}
				bValue = m_boolval;
			}
			return true;
		}
		
		/// <summary>
		/// Retrieves the Arg value as a string</summary>
		/// 
		/// <param name="strValue">value as a string</param>
		/// <returns>True - if the Arg has been successfully coerced into a string.
		/// False - if the Arg value has not been successfully retrieved as a string.</returns>
		public virtual bool GetValueString(out string strValue)
		{
			LOG(METHODS, "GetValueString()");
			strValue = "";
			lock(m_cs)
			{
				switch(m_iType)
				{
				  case ArgDataType.ARG_INT:
					m_string = m_intval.ToString();
					break;
				  case ArgDataType.ARG_UINT:
					m_string = m_uintval.ToString();
					break;
				  case ArgDataType.ARG_SHORT:
					m_string = m_shortval.ToString();
					break;
				  case ArgDataType.ARG_USHORT:
					m_string = m_ushortval.ToString();
					break;
				  case ArgDataType.ARG_BOOL:
					// bool.ToString gives "True" or "False". GetValueBool on a string Arg parses
					// this form back.
					m_string = m_boolval.ToString();
					break;
				  case ArgDataType.ARG_STRING:
					break;
				  default:
					LOG(Arg.WARN, "GetValueString, No value set");
					// An unset Arg clears any cached string so it cannot be returned later.
					m_string = null;
					return false;
				}
				strValue = m_string;
			}
			return true;
		}

		/// <summary>
		/// Returns the Type of the current ARG. This method is neccessary when
		/// using the GetValue method to determine which Type will
		/// be valid after the GetValue method returns.</summary>
		/// 
		/// <returns>The Type of ARG object.</returns>
		public virtual ArgDataType GetArgType()
		{
			// The type reflects the last SetValue or a successful Unpack2. A Get call never
			// changes it.
			return m_iType;
		}
		
		/// <summary>
		/// Returns the classID of the current ARG.
		/// The eArg ClassID is returned because there are no subclasses.</summary>
		/// <returns>eArg</returns>
		public virtual ArgClassID GetClassID()
		{
			// The same class ID is returned for every Arg.
			return ArgClassID.eArg;
		}
		
		/// <summary>
		/// Set the Value of the current ARG object to an Int</summary>
		/// 
		/// <param name="iValue">Set the value of the Arg to an int value</param>
		/// <returns>TRUE indicates that the Arg has been successfully set and may be
		/// retrieved via one of the Get_ methods following it.  FALSE indicates
		/// that there was an internal error and the Arg did not set properly.</returns>
		public virtual bool SetValue(int iValue)
		{
			lock(m_cs)
			{
				INIT_ARG(ArgDataType.ARG_INT, iValue);
			}
			return true;
		}
		
		/// <summary>
		/// Set the Value of the current ARG object to an unsigned Int</summary>
		/// 
		/// <param name="lValue">Set the value of the Arg to a long value</param>
		/// <returns>TRUE indicates that the Arg has been successfully set and may be
		/// retrieved via one of the Get_ methods following it.  FALSE indicates
		/// that there was an internal error and the Arg did not set properly.</returns>
		public virtual bool SetValueUInt(long lValue)
		{
			// The range is checked before the lock and before any change, so a rejected value
			// leaves the Arg as it was.
			if(!IsValidUInt(lValue))
				return false;
			
			lock(m_cs)
			{
				INIT_ARG(ArgDataType.ARG_UINT, lValue);
			}
			return true;
		}
		
		//A 'long' is 64 bits, however, we want to validate that the number passed
		//can be held in an unsigned 32-bit int.
		protected internal static bool IsValidUInt(long lValue)
		{
			// 0..4294967295 is accepted. The parameter is a long so that negative ints and values
			// above the uint range can both be seen before any cast.
			if(lValue > MAX_UINT || lValue < 0)
				return false;
			return true;
		}
		
		protected internal static bool IsValidUShort(long iValue)
		{
			// 0..65535 is accepted.
			if(iValue > MAX_USHORT || iValue < 0)
				return false;
			return true;
		}
		
		protected internal static bool IsValidInt(long lValue)
		{
			// Int32.MinValue..Int32.MaxValue is accepted. Strings parsed as long are checked here
			// before the cast to int.
			if(lValue > MAX_INT || lValue < MIN_INT)
				return false;
			return true;
		}
		
		protected internal static bool IsValidShort(long iValue)
		{
			// -32768..32767 is accepted.
			if(iValue > MAX_SHORT || iValue < MIN_SHORT)
				return false;
			return true;
		}
		
		/// <summary>
		/// Sets the value of the ARG object to an unsigned Short</summary>
		/// 
		/// <param name="iValue">Set the value of the Arg to an unsigned short value</param>
		/// <returns>TRUE indicates that the Arg has been successfully set and may be
		/// retrieved via one of the Get_ methods following it.  FALSE indicates
		/// that there was an internal error and the Arg did not set properly.</returns>
		public virtual bool SetValueUShort(int iValue)
		{
			// The check must come first, because INIT_ARG truncates with a plain cast to UInt16.
			// For example, 70000 would otherwise be stored as 4464.
			if(!IsValidUShort(iValue))
				return false;
			
			lock(m_cs)
			{
				INIT_ARG(ArgDataType.ARG_USHORT, iValue);
			}
			return true;
		}
		
		/// <summary>
		/// Set the Value of the current ARG object to a Short int.</summary>
		/// 
		/// <param name="nValue">Set the value of the Arg to an short value</param>
		/// <returns>TRUE indicates that the Arg has been successfully set and may be
		/// retrieved via one of the Get_ methods following it.  FALSE indicates
		/// that there was an internal error and the Arg did not set properly.</returns>
		public virtual bool SetValue(Int16 nValue)
		{
			lock(m_cs)
			{
				INIT_ARG(ArgDataType.ARG_SHORT, nValue);
			}
			return true;
		}
		
		/// <summary>
		/// Set the Value of the current ARG object to a bool</summary>
		/// 
		/// <param name="bValue">Set the value of the Arg to a Boolean value</param>
		/// <returns>TRUE indicates that the Arg has been successfully set and may be
		/// retrieved via one of the Get_ methods following it.  FALSE indicates
		/// that there was an internal error and the Arg did not set properly.</returns>
		public virtual bool SetValue(bool bValue)
		{
			lock(m_cs)
			{
				INIT_ARG(ArgDataType.ARG_BOOL, bValue);
			}
			return true;
		}
		
		/// <summary>
		/// Set the Value of the current ARG object to a string</summary>
		/// 
		/// <param name="sValue">Set the value of the Arg to a string value</param>
		/// <returns>TRUE indicates that the Arg has been successfully set and may be
		/// retrieved via one of the Get_ methods following it.  FALSE indicates
		/// that there was an internal error and the Arg did not set properly.</returns>
		public virtual bool SetValue(string sValue)
		{
			lock(m_cs)
			{
				INIT_ARG(ArgDataType.ARG_STRING, sValue);
			}
			return true;
		}
		
		/// <summary>
		/// Set the Value of the current ARG object to an ARG object</summary>
		/// 
		/// <param name="rArg">Set the value of the Arg to a another Arg value.</param>
		/// <returns>TRUE indicates that the Arg has been successfully set and may be
		/// retrieved via one of the Get_ methods following it.  FALSE indicates
		/// that there was an internal error and the Arg did not set properly.</returns>
		public virtual bool SetValue(Arg rArg)
		{
			lock(m_cs)
			{
				// An Arg set from itself already holds the value.
				if(rArg == this)
					return true;
				// The Arg is reset before the source is read, so on any failure below it is left
				// NOTSET or with the source's type but no copied value.
				INIT_ARG(ArgDataType.ARG_NOTSET, 0);
				m_iType = rArg.GetArgType();
				// Each case reads the source through its own getter for the same type and stores
				// the result with the matching setter. This keeps the setter's range check, such
				// as SetValueUInt's, and the result of that setter is returned.
				switch(m_iType)
				{
					case ArgDataType.ARG_INT:
					int iResult = 0;
						if(!rArg.GetValueInt(out iResult))
							return false;
						return(SetValue(iResult));
						
					  case ArgDataType.ARG_UINT:
						long lResult = 0;
						if(!rArg.GetValueUInt(out lResult))
							return false;
						return(SetValueUInt(lResult));

					  case ArgDataType.ARG_USHORT:
					int usResult = 0;
						if(!rArg.GetValueUShort(out usResult))
							return false;
						return(SetValueUShort(usResult));
						
					  case ArgDataType.ARG_SHORT:
					short	nResult = 0;
						if(!rArg.GetValueShort(out nResult))
							return false;
						return(SetValue(nResult));
						
					  case ArgDataType.ARG_BOOL:
					bool bResult = false;
						if(!rArg.GetValueBool(out bResult))
							return false;
						return(SetValue(bResult));
						
					  case ArgDataType.ARG_STRING:
					string sResult = null;
						if(!rArg.GetValueString(out sResult))
							return false;
						return(SetValue(sResult));
					  // ARG_NOTSET and every other type make the copy fail.
					  default:
						return false;
				}
			}
		}
		
		/// <summary>
		/// Pack Arg using standard pack method (i.e., simple compression based on original value)</summary>
		/// 
		/// <param name="rSerialize"> Serialization object to pack the Arg to.</param>
		/// <returns>1 if the Arg was packed, -1 if there was a failure.
		/// </returns>
		protected internal virtual int Pack2(Serialize rSerialize)
		{
			LOG(METHODS, "Pack2()");
			// The whole write happens under m_cs, so the type byte and the value bytes always come
			// from the same state. Every branch writes a one-byte type tag first and then the
			// value. Any non-positive tag write, or a negative value write, returns -1 at once, so
			// the stream may hold a tag with no value after it.
			int iResult = 0;
			
			lock(m_cs)
			{
				//Make sure the value we want to write gets compressed.  This will prevent us from writing a full int
				//when a short would do, for instance.
				ArgDataType iCompressionLevel = m_iType;
				switch(m_iType)
				{
				  // Ints get the smallest encoding whose range holds them: -128..-1 becomes one
				  // signed byte, 0..255 one unsigned byte, -32768..-129 a signed short, 256..65535
				  // an unsigned short, and anything else a full int. For example, 300 is written
				  // as the INT_AS_USHORT tag plus two bytes, and -5 as the INT_AS_BYTE tag plus
				  // the byte 0xFB. The ranges do not overlap, so the order of the tests does not
				  // change the result.
				  case ArgDataType.ARG_INT:
					if(m_intval <= -1 && m_intval >= -128) //IntAsByte
						iCompressionLevel = ArgDataType.ARG_SERIAL_INT_AS_BYTE;
					else if(m_intval <= 255 && m_intval >= 0) //IntAsUByte
						iCompressionLevel = ArgDataType.ARG_SERIAL_INT_AS_UBYTE;
					else if(m_intval <= -129 && m_intval >= -32768) //IntAsShort
						iCompressionLevel = ArgDataType.ARG_SERIAL_INT_AS_SHORT;
					else if(m_intval <= 65535 && m_intval >= 256) //IntAsUShort
						iCompressionLevel = ArgDataType.ARG_SERIAL_INT_AS_USHORT;
					LOG(LOGIC, "Pack2, writing type " + iCompressionLevel + " (int)");
					// The tag goes out as an unsigned byte, so every ArgDataType value written
					// here, including the serial ones, has to fit in 0..255.
					if(rSerialize.WriteUByte((short) iCompressionLevel) <= 0)
					{
						LOG(CRIT, "Pack2, failed to write type " + iCompressionLevel + " (int)");
						return - 1;
					}
					
					LOG(LOGIC, "Pack2, writing value " + m_intval);
					int writeReturn = 0;
					switch (iCompressionLevel)
					{
						case ArgDataType.ARG_SERIAL_INT_AS_BYTE:
						   // The cast keeps the low eight bits, so -5 becomes 251 (0xFB). Unpack2
						   // turns any byte of 128 or more back into a negative value.
						   writeReturn = rSerialize.WriteByte((byte) m_intval);
						break;
						case ArgDataType.ARG_SERIAL_INT_AS_UBYTE:
						   writeReturn = rSerialize.WriteUByte((System.Int16) m_intval);
						break;
						case ArgDataType.ARG_SERIAL_INT_AS_USHORT:
						   writeReturn = rSerialize.WriteUShort(m_intval);
						break;
						case ArgDataType.ARG_SERIAL_INT_AS_SHORT:
						   writeReturn = rSerialize.WriteShort((System.Int16) m_intval);
						break;
						default:
						   writeReturn = rSerialize.WriteInt(m_intval);
						break;
					}
					if(writeReturn < 0)
					{
						LOG(CRIT, "Pack2, failed to write value " + m_intval);
						return - 1;
					}
					break;
					
				  case ArgDataType.ARG_UINT:
					// Uints use one unsigned byte for 0..255, an unsigned short for 256..65535,
					// and a full uint otherwise. For example, 70000 keeps the ARG_UINT tag and is
					// written with four bytes.
					if(m_uintval <= 255) //UIntAsUByte
						iCompressionLevel = ArgDataType.ARG_SERIAL_UINT_AS_UBYTE;
					else if(m_uintval <= 65535) //UIntAsUShort
						iCompressionLevel = ArgDataType.ARG_SERIAL_UINT_AS_USHORT;
					LOG(LOGIC, "Pack2, writing type " + iCompressionLevel + " (unsigned int)");
					if(rSerialize.WriteUByte((short) iCompressionLevel) <= 0)
					{
						LOG(CRIT, "Pack2, failed to write type " + iCompressionLevel + " (unsigned int)");
						return - 1;
					}
					
					LOG(LOGIC, "Pack2, writing value " + m_uintval);
					writeReturn = 0;
					switch (iCompressionLevel)
					{
						case ArgDataType.ARG_SERIAL_UINT_AS_UBYTE:
						   writeReturn = rSerialize.WriteUByte((System.Int16) m_uintval);
						break;
						case ArgDataType.ARG_SERIAL_UINT_AS_USHORT:
						   writeReturn = rSerialize.WriteUShort((int)m_uintval);
						break;
						default:
						   writeReturn = rSerialize.WriteUInt(m_uintval);
						break;
					}
					
					if(writeReturn < 0)
					{
						LOG(CRIT, "Pack2, failed to write value " + m_uintval);
						return - 1;
					}
					break;
					
				  case ArgDataType.ARG_USHORT:
					// Only 0..255 is compressed, to one byte. Larger values keep the ARG_USHORT
					// tag and two bytes.
					if(m_ushortval <= 255)
						iCompressionLevel = ArgDataType.ARG_SERIAL_USHORT_AS_UBYTE;
					LOG(LOGIC, "Pack2, writing type " + iCompressionLevel + " (unsigned short)");
					if(rSerialize.WriteUByte((short) iCompressionLevel) <= 0)
					{
						LOG(CRIT, "Pack2, failed to write type " + iCompressionLevel + " (unsigned short)");
						return - 1;
					}
					
					LOG(LOGIC, "Pack2, writing value " + m_ushortval);
					writeReturn = 0;
					switch (iCompressionLevel)
					{
						case ArgDataType.ARG_SERIAL_USHORT_AS_UBYTE:
						   writeReturn = rSerialize.WriteUByte((System.Int16) m_ushortval);
						break;
						default:
						   writeReturn = rSerialize.WriteUShort(m_ushortval);
						break;
					}
					if(writeReturn < 0)
					{
						LOG(CRIT, "Pack2, failed to write USHORT value " + m_ushortval);
						return - 1;
					}
					break;

				  case ArgDataType.ARG_SHORT:
					// Shorts use one signed byte for -128..-1 and one unsigned byte for 0..255.
					// Anything else keeps the ARG_SHORT tag and is written as a plain short, so
					// 256..32767 and -32768..-129 take two bytes.
					if(m_shortval <= -1 && m_shortval >= -128) //ShortAsByte
						iCompressionLevel = ArgDataType.ARG_SERIAL_SHORT_AS_BYTE;
					else if(m_shortval <= 255 && m_shortval >= 0) //ShortAsUByte
						iCompressionLevel = ArgDataType.ARG_SERIAL_SHORT_AS_UBYTE;
					LOG(LOGIC, "Pack2, writing type " + iCompressionLevel + " (short)");
					if(rSerialize.WriteUByte((short) iCompressionLevel) <= 0)
					{
						LOG(CRIT, "Pack2, failed to write type " + iCompressionLevel + " (short)");
						return - 1;
					}
					
					LOG(LOGIC, "Pack2, writing value " + m_shortval);
					writeReturn = 0;
					switch( iCompressionLevel )
					{
						case ArgDataType.ARG_SERIAL_SHORT_AS_BYTE:
						   writeReturn = rSerialize.WriteByte((byte) m_shortval);
						break;
						case ArgDataType.ARG_SERIAL_SHORT_AS_UBYTE:
						   writeReturn = rSerialize.WriteUByte(m_shortval);
						break;
						default:
						   writeReturn = rSerialize.WriteShort(m_shortval);
						break;
					}
					
					if(writeReturn < 0)
					{
						LOG(CRIT, "Pack2, failed to write value " + m_shortval);
						return - 1;
					}
					break;
					
				  // Bools are never compressed. The tag is ARG_BOOL itself, followed by whatever
				  // WriteBool emits.
				  case ArgDataType.ARG_BOOL:
					LOG(LOGIC, "Pack2, writing type " + m_iType + " (bool)");
					if(rSerialize.WriteUByte((short) iCompressionLevel) <= 0)
					{
						LOG(CRIT, "Pack2, failed to write type " + iCompressionLevel + " (boolean)");
						return - 1;
					}
					
					LOG(LOGIC, "Pack2, writing value " + m_boolval);
					if(rSerialize.WriteBool(m_boolval) < 0)
					{
						LOG(CRIT, "Pack2, failed to write value " + m_boolval);
						return - 1;
					}
					break;
					
				  case ArgDataType.ARG_STRING:
					LOG(LOGIC, "Pack2, writing string \"" + m_string + "\" type " + m_iType + " (string)");
					if(rSerialize.WriteUByte((short) iCompressionLevel) <= 0)
					{
						LOG(CRIT, "Pack2, failed to write type " + iCompressionLevel + " (string)");
						return - 1;
					}
					
					// The length counts the terminating zero byte. "abc" is written with length 4,
					// then the three characters, then 0. A null or empty string is written with
					// length 1 and only the zero byte, so it comes back as an empty string, never
					// as null.
					iResult = (m_string == null) ? 1 : m_string.Length + 1;
					LOG(LOGIC, "Pack2, writing string \"" + m_string + "\" size " + iResult);
					// The length goes out as an unsigned short.
					if(rSerialize.WriteUShort(iResult) < 0)
					{
						LOG(CRIT, "Pack2, failed to write string size " + iResult);
						return - 1;
					}
					
					LOG(LOGIC, "Pack2, writing value \"" + m_string + "\"");
					// When the string is null or empty, no character bytes are written, and the
					// zero byte that follows is the whole body.
					if(m_string != null && m_string.Length > 0 && rSerialize.Write(SupportClass.ToByteArray(m_string), m_string.Length) < 0)
					{
						LOG(CRIT, "Pack2, failed to write value \"" + m_string + "\"");
						return - 1;
					}
					
					// This terminating byte is always written. Unpack2 relies on the last byte of
					// the counted block being this terminator and drops it.
					byte[] o = new byte[]{0};//Dummy byte array for the null at the end of the string.
					if(rSerialize.Write(o, 1) < 0)
					{
						LOG(CRIT, "Pack2, failed to write a null byte");
						return - 1;
					}
					break;
					
				  default:
					LOG(WARN, "Pack2, Arg Type/Value not set, can't write arg");
					return - 1;
				}
			}
			// Success is 1, not 0. Every failure returns -1.
			return 1;
		}

		/// <summary>
		///Unpack Arg.  Reverse of Pack2 - reads in serialized data from a Serialize object and sets the argument to the
		/// correct value.
		/// </summary>
		/// 
		/// <param name="rSerialize"> Serialization object to unpack the Arg from.</param>
		/// <returns>1 if the Arg was unpacked, -1 if there was a failure.
		/// </returns>
		protected internal virtual int Unpack2(Serialize rSerialize)
		{
			LOG(METHODS, "Unpack2()");
			lock(m_cs)
			{
				//First read the serialized type of the arg...this tells us what kind of compressed data
				//we will respectively deserialize.  If a string is found, we will create a byte[] local
				//responsible for holding the data; we will take that data and convert it into an ASCII character
				//array and create a new string out of it.
				try
				{
					// The type tag is read straight into m_iType before the value. If the value
					// read then fails, the method returns -1 and m_iType is left holding that tag,
					// which can be a serial tag or a known type whose field was never filled.
					m_iType = (ArgDataType) rSerialize.ReadUByte();//t_type iType
				}
				catch(System.Exception se)
				{
					LOG(CRIT, "Unpack2, failed to read Arg type due to : " + se.Message);
					return - 1;
				}
				
				switch (m_iType)
				{
					case ArgDataType.ARG_SERIAL_INT_AS_BYTE:
						LOG(LOGIC, "Unpack2, read type " + m_iType + ", (int as byte)");
					   try
					   {
						   //Need to deserialize a byte array correctly in .NET; this is how: the MSB represents the sign
						   //of the value; if it indicates a negative number, we need to convert what we read as
						   //deserialized data to a negative number counterpart of what the value actually
						   //represents; the serialized data ranges from 128 to 255 and actually represents
						   //-128 to -1.
						   byte itIntAsByte = rSerialize.ReadByte();
						   // A byte of 128..255 stands for -128..-1. For example, 251 - 256 = -5.
						   // This reverses the signed-byte write in Pack2.
						   if(itIntAsByte >= 128)
							   m_intval = itIntAsByte - 256;
						   else
							   m_intval = itIntAsByte;
						   //Type now is ARG_INT, because we are just stored a 4byte expanded Arg value of
						   //type ARG_INT (unpacked compressed Arg).
						   m_iType = ArgDataType.ARG_INT;
						   
						   LOG(LOGIC, "Unpack2, read value " + m_intval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read serial int as short data due to: " + e.Message);
						   return -1;
					   }
						break;
						
					case ArgDataType.ARG_SERIAL_INT_AS_UBYTE:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (int as ubyte)");
					   try
					   {
						   m_intval = rSerialize.ReadUByte();
						   //Type now is ARG_INT, because we are just stored a 4byte expanded Arg value of
						   //type ARG_INT (unpacked compressed Arg).
						   m_iType = ArgDataType.ARG_INT;
						   
						   LOG(LOGIC, "Unpack2, read value " + m_intval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read serial int as short data due to: " + e.Message);
						   return -1;
					   }
						break;
					
					case ArgDataType.ARG_SERIAL_INT_AS_USHORT:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (int as ushort)");
					   try
					   {
						   m_intval = rSerialize.ReadUShort();
						   //Type now is ARG_INT, because we are just stored a 4byte (size of int)
						   //value of type ARG_INT (unpacked compressed Arg).
						   m_iType = ArgDataType.ARG_INT;
						   
						   LOG(LOGIC, "Unpack2, read value " + m_intval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read serial int as short data due to: " + e.Message);
						   return -1;
					   }
						break;

					case ArgDataType.ARG_SERIAL_INT_AS_SHORT:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (int as short)");
					   try
					   {
						   m_intval = rSerialize.ReadShort();
						   //Type now is ARG_INT, because we are just stored a 4byte (size of int)
						   //value of type ARG_INT (unpacked compressed Arg).
						   m_iType = ArgDataType.ARG_INT;
						   
						   LOG(LOGIC, "Unpack2, read value " + m_intval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read serial int as ushort data, due to: " + e.Message);
						   return -1;
					   }
						break;
						
					case ArgDataType.ARG_SERIAL_UINT_AS_USHORT:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (uint as ushort)");
					   try
					   {
						   m_uintval = (System.UInt32) rSerialize.ReadUShort();
						   //Type now is ARG_UINT, because we are just stored a 4byte Arg value of
						   //type ARG_UINT (unpacked compressed Arg).
						   m_iType = ArgDataType.ARG_UINT;
						   
						   LOG(LOGIC, "Unpack2, read value " + m_uintval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read serial uint as ushort data due to: " + e.Message);
						   return -1;
					   }
						break;
					
					case ArgDataType.ARG_SERIAL_UINT_AS_UBYTE:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (uint as ubyte)");
					   try
					   {
						   m_uintval = (uint) rSerialize.ReadUByte();
						   //Type now is ARG_UINT, because we are just stored a 4byte Arg value of
						   //type ARG_UINT (unpacked compressed Arg)
						   m_iType = ArgDataType.ARG_UINT;
						   
						   LOG(LOGIC, "Unpack2, read value " + m_uintval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read serial uint as ubyte data due to: " + e.Message);
						   return -1;
					   }
						break;
						
					case ArgDataType.ARG_SERIAL_SHORT_AS_BYTE:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (short as byte)");
					   try
					   {
						   //Need to deserialize a byte array correctly in .NET; this is how: the MSB represents the sign
						   //of the value; if it indicates a negative number, we need to convert what we read as
						   //deserialized data to a negative number counterpart of what the value actually
						   //represents; the serialized data ranges from 128 to 255 and actually represents
						   //-128 to -1.
						   byte itShortAsByte = rSerialize.ReadByte();
						   if(itShortAsByte >= 128)
							   m_shortval = (short) (itShortAsByte - 256);
						   else
							   m_shortval = itShortAsByte;
						   
						   //Type now is ARG_SHORT, because we are just stored a 2byte expanded Arg value of
						   //type ARG_SHORT (unpacked compressed Arg).
						   m_iType = ArgDataType.ARG_SHORT;
						   
						   LOG(LOGIC, "Unpack2, read value " + m_shortval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read serial short from byte due to: " + e.Message);
						   return -1;
					   }
						break;
						
					
					case ArgDataType.ARG_SERIAL_SHORT_AS_UBYTE:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (short as ubyte)");
					   try
					   {
						   m_shortval = rSerialize.ReadUByte();
						   //Type now is ARG_SHORT, because we are just stored a 2byte (short)
						   //value of type ARG_SHORT (unpacked compressed Arg).
						   m_iType = ArgDataType.ARG_SHORT;
						   
						   LOG(LOGIC, "Unpack2, read value " + m_shortval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read serial short from ubyte due to: " + e.Message);
						   return -1;
					   }
						break;
						
					case ArgDataType.ARG_SERIAL_USHORT_AS_UBYTE:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (ushort as ubyte)");
					   try
					   {
						   m_ushortval = (ushort) rSerialize.ReadUByte();
						   //Type now is ARG_USHORT, because we are just stored a 2byte (size of ushort)
						   //value of type ARG_USHORT (unpacked compressed Arg).
						   m_iType = ArgDataType.ARG_USHORT;
						   
						   LOG(LOGIC, "Unpack2, read value " + m_ushortval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read serial ushort from ubyte due to: " + e.Message);
						   return -1;
					   }
						break;

					case ArgDataType.ARG_INT:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (int)");
					   try
					   {
						   m_intval = rSerialize.ReadInt();
						   LOG(LOGIC, "Unpack2, read value " + m_intval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read int data due to: " + e.Message);
						   return -1;
					   }
						break;
						
					case ArgDataType.ARG_UINT:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (unsigned int)");
					   try
					   {
						   m_uintval = rSerialize.ReadUInt();
						   LOG(LOGIC, "Unpack2, read value " + m_uintval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read unsigned int data due to: " + e.Message);
						   return -1;
					   }
						break;
						
					case ArgDataType.ARG_USHORT:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (unsigned short)");
					   try
					   {
						   m_ushortval = (ushort) rSerialize.ReadUShort();
						   LOG(LOGIC, "Unpack2, read value " + m_ushortval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read unsigned short data due to:" + e.Message);
						   return -1;
					   }
						break;
						
					case ArgDataType.ARG_SHORT:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (short)");
					   try
					   {
						   m_shortval = rSerialize.ReadShort();
						   LOG(LOGIC, "Unpack2, read value " + m_shortval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read short data due to: " + e.Message);
						   return -1;
					   }
						break;
						
					case ArgDataType.ARG_STRING:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (string)");
					   int sizeToRead = 0;
					   //First find the size of the string.
					   try
					   {
						   // This length includes the terminating zero byte written by Pack2.
						   sizeToRead = rSerialize.ReadUShort();
						   LOG(LOGIC, "Unpack2, read size " + sizeToRead);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read size of Arg data due to:" + e.Message);
						   return -1;
					   }
					   
					   //Now read the string data, given its size.  This byte[] is ascii-encoded, so we need
					   //to convert it into a string.
					   try
					   {
						   // The last byte of the block is the terminator and is not copied. Each
						   // remaining byte becomes one char with the same numeric value. A length
						   // of 0 makes the char array size -1, which throws; the exception is
						   // caught below and the method returns -1.
						   byte[] buf = rSerialize.Read(sizeToRead);
						   
						   //Convert the byte array into a .NET string.
						   char[] charBuf = new char[buf.GetLength(0) - 1];
						   for(int I = 0; I < buf.GetLength(0) - 1; I++)
							   charBuf[I] = (char)buf[I];
						   
						   m_string = new string(charBuf);
						   LOG(LOGIC, "Unpack2, read value " + m_string);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read string data due to: " + e.Message);
						   return -1;
					   }
						break;
						
					// A NOTSET tag carries no value bytes, so the method returns success without
					// reading anything further.
					case ArgDataType.ARG_NOTSET:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (ARG_NOTSET)");
						break;
						
					case ArgDataType.ARG_BOOL:
					   LOG(LOGIC, "Unpack2, read type " + m_iType + ", (bool)");
					   try
					   {
						   m_boolval = rSerialize.ReadBool();
						   LOG(LOGIC, "Unpack2, read value " + m_boolval);
					   }
					   catch(System.Exception e)
					   {
						   LOG(CRIT, "Unpack2, failed to read bool data due to: " + e.Message);
						   return -1;
					   }
						break;
						
					// Any tag not listed here, including ARG_ARGARRAY and ARG_ARGUMENT, makes the
					// unpack fail and leaves that tag in m_iType.
					default:
					   LOG(WARN, "Unpack2, read unknown type " + m_iType + ", failed to unpack Arg");
						return -1;
				}
			}
			return 1;
		}

		/// <summary>
		/// sends back a translated value of the method's value to the toString function
		/// </summary>
		/// 
		/// <returns> a string value depended on the value</returns>
		public override string ToString()
		{
			// The text form follows GetValueString, so bools print as "True" or "False" and an
			// unset Arg gives null.
			string toStringValue = null;
			if(GetValueString(out toStringValue))
				return toStringValue;
			return null;
		}
	}
}
