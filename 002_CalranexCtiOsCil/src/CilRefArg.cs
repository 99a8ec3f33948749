using System;
using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;

namespace Calranex.CtiOs.Cil
{
	/// <summary>
	/// Argument holding a reference to a CtiOsObject plus that object's unique object ID, read when
	/// the reference is set.
	/// </summary>
	public class CilRefArg : Arg
	{
		public CilRefArg()
		{
			m_csCilRefArg = new System.String(("csCilRefArg_" + GetHashCode()).ToCharArray());
		} //end public CilRefArg()
		public CilRefArg( CtiOsObject rObj )
		{
			m_csCilRefArg = new System.String(("csCilRefArg_" + GetHashCode()).ToCharArray());
			m_CtiOsObject = rObj;
			if (rObj != null)
			{
				System.String sOidTmp;
				// When the object has no unique object ID the stored ID is the empty string, which
				// GetUniqueObjectID then reports as false.
				if (!m_CtiOsObject.GetValueString(Enum_CtiOs.eUniqueObjectID, out sOidTmp))
					m_sUniqueObjID = "";
				else m_sUniqueObjID = sOidTmp;
			}
			else m_sUniqueObjID = "";
		} //end public CilRefArg( CtiOsObject rObj )
		public override ArgClassID GetClassID()
		{ 
			return ArgClassID.eRefArg;
		} //end public ArgClassID GetClassID()
		public override ArgDataType GetArgType() 
		{ 
			return ArgDataType.ARG_REFERENCE;
		} //end public override ArgDataType GetArgType() 
		/// <summary>
		/// Value getters of other types are passed to a fresh base Arg, so they return whatever a
		/// plain Arg returns instead of reading the reference.
		/// </summary>
		public override bool GetValueInt( out int iValue )
		{
 			LOG(WARN, "GetValueInt, This method is NOT implemented in this class");

			Arg arg = new Arg();
			return arg.GetValueInt(out iValue);
		} //end public override bool GetValueInt( out int iValue )
		public override bool GetValueShort( out System.Int16 sValue )
		{
 			LOG(WARN, "GetValueShort, This method is NOT implemented in this class");

			Arg arg = new Arg();
			return arg.GetValueShort(out sValue);
		}
		public override bool GetValueString( out System.String strValue )
		{
 			LOG(WARN, "GetValueString, This method is NOT implemented in this class");

			Arg arg = new Arg();
			return arg.GetValueString(out strValue);
		} //end public override bool GetValueString( out System.String strValue )
		public override bool GetValueUInt( out long lValue )
		{
 			LOG(WARN, "GetValueUInt This method is NOT implemented in this class");

			Arg arg = new Arg();
			return arg.GetValueUInt(out lValue);
		} //end public override bool GetValueUInt( out long lValue )
		public override bool GetValueUShort( out int iValue )
		{
 			LOG(WARN, "GetValueUShort, This method is NOT implemented in this class");

			Arg arg = new Arg();
			return arg.GetValueUShort(out iValue);
		} //end public override bool GetValueUShort( out int iValue )
		public override bool GetValueBool(out bool bValue)
		{
			LOG(WARN, "GetValueBoolObj, This method is NOT implemented in this class");

			Arg arg = new Arg();
			return arg.GetValueBool(out bValue);
		}
		public virtual bool IsNumeric()
		{
			return false;
		} //end public virtual bool IsNumeric()
				
		public int Pack2(Serialize rSerialize)
		{
			return -1;
		} //end public int Pack2( Serialize rSerialize)
		
		public int Unpack2(Serialize rSerialize)
		{
			return -1;
		} //end public int Unpack2( Serialize rSerialize)
		
		
		/// <summary>
		/// Reference and ID are swapped under the same lock the getters take, so readers never see
		/// a new object paired with the old ID.
		/// </summary>
		public virtual bool SetValue(CtiOsObject rObj)
		{
			lock(this)
			{
				m_CtiOsObject = rObj;
				if (rObj != null)
				{
					System.String sOidTmp;
					if (!m_CtiOsObject.GetValueString(Enum_CtiOs.eUniqueObjectID, out sOidTmp))
						m_sUniqueObjID = "";
					else m_sUniqueObjID = sOidTmp;
				}
				else m_sUniqueObjID = "";
				return true;
			}
		} //end public virtual bool SetValue( CtiOsObject rObj)

		
		public virtual bool GetValue(out CtiOsObject sValue)
		{
			lock(this)
			{
				sValue = m_CtiOsObject;
				return true;
			}
		} //end public virtual bool GetValue(out CtiOsObject sValue)
	    
		/// <summary>
		/// Only a CtiOsObject can be set here; every other SetValue overload refuses with false and
		/// leaves the held reference unchanged.
		/// </summary>
		public override bool SetValue( int iValue )
		{
			return false;
		} //end public override bool SetValue( int iValue )
		public override bool SetValue( System.Int16 nValue )
		{
			return false;
		} //end public override bool SetValue( System.Int16 nValue )
		public override bool SetValue( bool bValue )
		{
			return false;
		} //end public override bool SetValue( bool bValue )
		public override bool SetValue( Arg rArg )
		{
			return false;
		} //end public override bool SetValue( Arg rArg )
		public override bool SetValue( System.String sValue )
		{
			return false;
		} //end public override bool SetValue( System.String sValue )
		public override bool SetValueUInt( long lValue )
		{
			return false;
		} //end public override bool SetValueUInt( long lValue )
		public override bool SetValueUShort( int iValue )
		{
			return false;
		} //end public override bool SetValueUShort( int iValue )
		
		
		/// <summary>
		/// Returns false when the ID is empty, either because no object is held or because the
		/// object had no unique object ID.
		/// </summary>
		public virtual bool GetUniqueObjectID(out System.String strUOId)
		{
			lock(this)
			{
				strUOId = m_sUniqueObjID;
				if (m_sUniqueObjID.Equals(""))
					return false;
				else return true;
			}
		} //end public virtual bool GetUniqueObjectID( out System.String strUOId )
		
		private System.String   m_csCilRefArg;
		private CtiOsObject		m_CtiOsObject = null;
		private System.String	m_sUniqueObjID = "";
	} // End of class CilRefArg
} // End of namespace Calranex.CtiOs.Cil
