using System;

using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;

namespace Calranex.CtiOs.Cil
{
    /// <summary>
    /// Summary description for CtiOsObject.
    /// </summary>
    public class CtiOsObject : CtiOsBase
    {
        /// <summary>
        /// protected memeber that represents the properties contained in the object.
        /// </summary>
        protected internal Arguments m_arProperties;

        /// <summary>
        /// Lock object for the property and logging calls on this object. It is set in the
        /// constructor from the hash code, so it is null until then.
        /// </summary>
        protected internal string m_csCtiOsObject = null; // used to synchronize calls

        /// <summary>
        /// No parameter constructor.
        /// </summary>
        public CtiOsObject()
        {
            // initialize the object, pre-create properties that will be commonly used by the underlying classes.
            // CTIOS_LASTERROR
            m_arProperties = new Arguments();

            // create the synch object which will handle properties getting and setting.
            m_csCtiOsObject = "csCtiOsObject_" + GetHashCode();

            // CTIOS_LASTERROR
            SetValue( Enum_CtiOs.CTIOS_LASTERROR, new Arguments() );

            // Start the current thread with a success code
            SetLastError( (int)CilError.CIL_OK );

            // CTIOS_UNIQUEOBJECTID

            // Initialize the unique object id to an empty string.  Constructors of derived classes should set a valid
            // id for the object.  If this id is never set, then the objects won't be able to be unique objects.  This
            // likely isn't critical.  Derived class should really insure that this field is filled.
            SetValue( Enum_CtiOs.CTIOS_UNIQUEOBJECTID, "" );
        }// CtiOsObject

        /// <summary>
        /// overrides the base class log method for the Ctios objects, usable only by Cil objects and derived classes.
        /// </summary>
        /// <param name="iTraceMask">TraceLevel implementing the multcast logging mask used with the object.</param>
        /// <param name="sMsg">Message to display using the logging mechanism.</param>
        protected internal virtual void LOGBYID(TraceLevel iTraceMask , string sMsg )
        {
            // Holds this object's lock, and the LOG fallback then takes the base-class lock as
            // well. The order is always object lock first, then base lock.
            lock(m_csCtiOsObject)
            {
                if( null == m_log )	m_log = LogManager.Instance();
                bool bRet;

                // only log if the object has a valid log handle and the mask is enabled
                // modified to check mask status before retreiveing log header 
                if( m_log != null && m_log.IsTraceMaskEnabled( (int)iTraceMask ) ) 
                {
                    // The id is read only after the mask check passes, so a disabled level costs
                    // no property lookup.
                    bRet = GetUniqueObjectID( out string sUniqueObjectID );
                    // only use the ObjectID if it's not null and not zero length
                    if( bRet && null == sUniqueObjectID || sUniqueObjectID.Length <= 0 )
                    {
                        // revert to the standard non-Objecit based log call
                        LOG(iTraceMask, sMsg);
                    }
                    else
                        m_log.Trace((int)iTraceMask, "[" + sUniqueObjectID + "]." + sMsg);
                }
            }
        } // LOGBYID

        /// <summary>
        /// traces event arguments processed by events.
        /// </summary>
        /// <param name="eEventID">Event handed to the method (Enum_CtiOs).</param>
        /// <param name="rArgs">Arguments passed along with the event handler.</param>
        /// <param name="sMethod">Method which will be logging, string format containing the method name.</param>
        /// <param name="iTraceMaskEventName">TraceLevel containing the mask value used to log the event without parameters.</param>
        /// <param name="iTraceMaskEventArgs">TraceLevel containing the mask to log the event with all the event arguments</param>
        /// <returns>always -1.</returns>
        protected internal virtual int TraceObjectEventArgs( EventID eEventID, Arguments rArgs, string sMethod, TraceLevel iTraceMaskEventName, TraceLevel iTraceMaskEventArgs )
        {
            // Falls back to ALWAYS when there is no log manager. Both masks are then tested
            // bitwise against it.
            TraceLevel iLogMask = TraceLevel.ALWAYS;

            bool isMonitored = false;
            bool keyFound = false;
            lock(m_csCtiOsObject)
            {
                if( m_log != null )
                    iLogMask = (TraceLevel)m_log.GetTraceMask();
            }

            // Swapped the order of the if/else so the argument trace would be done if both masks were set.
            // The original intent of the routines were to log just the event name or the event name and the args.
            if( (int)(iLogMask & iTraceMaskEventArgs) > 0 ) // log only if the mask properly altered.
            {
                if( null != rArgs )
                {                    
                    // keyFound stays false when rArgs is null, so a null argument set always takes
                    // the plain, non-monitored format.
                    isMonitored = rArgs.GetValueBool( Enum_CtiOs.CTIOS_MONITORED, out keyFound );
                } // if( Arguments )

                // The "Monitored" prefix is used only when the key is present and true. A missing
                // key and a false value print the same way.
                if( keyFound && !(isMonitored == false) )
                    LOGBYID(iTraceMaskEventArgs, sMethod + ", Monitored(" + CtiOs_EnumStrings.EventIDToString(eEventID) + ") : " + rArgs);
                else
                    LOGBYID(iTraceMaskEventArgs, sMethod + "(" + CtiOs_EnumStrings.EventIDToString(eEventID) + ") : " + rArgs);
            }
            else if( (int)(iLogMask & iTraceMaskEventName) > 0 ) // only log if the mask properly altered.
            {
                if( null != rArgs )
                {                    
                    isMonitored = rArgs.GetValueBool( Enum_CtiOs.CTIOS_MONITORED, out keyFound );
                } // if( Arguments )

                if( keyFound && !(isMonitored == false) )
                    LOGBYID(iTraceMaskEventName, sMethod + ", Monitored("+CtiOs_EnumStrings.EventIDToString(eEventID) + ")");
                else
                    LOGBYID(iTraceMaskEventName, sMethod + "(" +CtiOs_EnumStrings.EventIDToString(eEventID) + ")");
            }

            // Always returns -1 whatever was logged.
            return -1;
        } // TraceObjectEventArgs

        /// <summary>
        /// returns the object ID of an object.
        /// </summary>
        /// <param name="sUniqueObjectID">Pointer to a string that will contain the ID.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        protected internal virtual bool GetUniqueObjectID( out string sUniqueObjectID )
        {
            // Reads the id without taking the lock that SetUniqueObjectID uses.
            return m_arProperties.GetValueString( Enum_CtiOs.CTIOS_UNIQUEOBJECTID, out sUniqueObjectID );
        }

        /// <summary>
        /// sets the unique ID of the object.
        /// </summary>
        /// <param name="strUOID">The value to be used for the id.</param>
        protected internal virtual void SetUniqueObjectID( string strUOID )
        {
            // Writes the id under the object lock. LOGBYID reads it on every enabled trace.
            lock(m_csCtiOsObject)
            {
                m_arProperties.SetValue( Enum_CtiOs.CTIOS_UNIQUEOBJECTID, strUOID);
            }
        }

        /// <summary>
        /// places an integer value into a property.
        /// </summary>
        /// <param name="sPropName">name of the property.</param>
        /// <param name="iValue">value to be placed in the property.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( string sPropName, int iValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it set on the current thread!!!
            if ( sPropName != null &&
                CtiOs_KeyStringMap.GetKeyID( sPropName ) == Enum_CtiOs.CTIOS_LASTERROR )
            {
                // CTIOS_LASTERROR holds one code per thread, so setting it by name writes only the
                // calling thread's slot and never replaces the whole table.
                return SetLastError( iValue );
            }
            else
            {
                return m_arProperties.SetValue( sPropName, iValue );
            }
        }

        /// <summary>
        /// overloaded method that uses Enum_CtiOs keyID values.
        /// </summary>
        /// <param name="ePropName">Enum_CtiOs key id of the property.</param>
        /// <param name="iValue">value to be placed in the property.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( Enum_CtiOs ePropName, int iValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it set on the current thread!!!
            if (ePropName == Enum_CtiOs.CTIOS_LASTERROR )
            {
                return SetLastError( iValue );
            }
            else
            {
                return m_arProperties.SetValue( ePropName, iValue );
            }
        }

        /// <summary>
        /// overload that uses uints.
        /// </summary>
        /// <param name="sPropName">value to create</param>
        /// <param name="lValue">value to be placed in the value.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValueUInt( string sPropName, long lValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it set on the current thread!!!
            if ( sPropName != null &&
                CtiOs_KeyStringMap.GetKeyID( sPropName ) == Enum_CtiOs.CTIOS_LASTERROR )
            {
                // The long is cast to int, which keeps only the low 32 bits: 0x1_0000_0005 is
                // stored as 5.
                return SetLastError( (int)lValue );
            }
            else
            {
                return m_arProperties.SetValueUInt( sPropName, lValue );
            }
        }

        /// <summary>
        /// overload that uses int16s instead of int32s.
        /// </summary>
        /// <param name="sPropName">value to create</param>
        /// <param name="nValue">value to be placed in the propoerty.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( string sPropName, short nValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it set on the current thread!!!
            if ( sPropName != null &&
                CtiOs_KeyStringMap.GetKeyID( sPropName ) == Enum_CtiOs.CTIOS_LASTERROR )
            {
                // The short widens to int unchanged, so negative codes stay negative.
                return SetLastError( nValue );
            }
            else
            {
                return m_arProperties.SetValue( sPropName, nValue );
            }
        }

        /// <summary>
        /// overload that uses an Enum_CtiOs type id.
        /// </summary>
        /// <param name="ePropName">Enum_CtiOs value of the keyID.</param>
        /// <param name="nValue">value to be placed in the property.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( Enum_CtiOs ePropName, short nValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it set on the current thread!!!
            if ( ePropName == Enum_CtiOs.CTIOS_LASTERROR )
            {
                return SetLastError( nValue );
            }
            else
            {
                return m_arProperties.SetValue( ePropName, nValue );
            }
        }

        /// <summary>
        /// overload that uses uints.
        /// </summary>
        /// <param name="sPropName">value to create</param>
        /// <param name="iValue">value to be placed in the property.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValueUShort( string sPropName, int iValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it set on the current thread!!!
            if ( sPropName != null &&
                CtiOs_KeyStringMap.GetKeyID( sPropName ) == Enum_CtiOs.CTIOS_LASTERROR )
            {
                return SetLastError( iValue );
            }
            else
            {
                // Stored through the int SetValue overload of the collection.
                return m_arProperties.SetValue( sPropName, iValue );
            }
        }

        /// <summary>
        /// overload that places a string value into an argument.
        /// </summary>
        /// <param name="sPropName">value of the string id to use</param>
        /// <param name="sValue">string value to add.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( string sPropName, string sValue )
        {
            // The string, bool, object, Arg and Arguments setters do not route CTIOS_LASTERROR.
            // Only the numeric setters send it to the per-thread table.
            return m_arProperties.SetValue( sPropName, sValue );
        }

        /// <summary>
        /// overload that places a string value into an argument.
        /// </summary>
        /// <param name="ePropName">value of the Enum_CtiOs id to use</param>
        /// <param name="sValue">string value to add.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( Enum_CtiOs ePropName, string sValue )
        {
            return m_arProperties.SetValue( ePropName, sValue );
        }

        /// <summary>
        /// overload that places a boolean value into an argument.
        /// </summary>
        /// <param name="sPropName">value of the string id to use</param>
        /// <param name="bValue">boolean value to add.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( string sPropName, bool bValue )
        {
            return m_arProperties.SetValue( sPropName, bValue );
        }

        /// <summary>
        /// overload that places a boolean value into an argument.
        /// </summary>
        /// <param name="ePropName">value of the Enum_CtiOs id to use</param>
        /// <param name="bValue">boolean value to add.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( Enum_CtiOs ePropName, bool bValue )
        {
            return m_arProperties.SetValue( ePropName, bValue );
        }

		/// <summary>
        /// overload that places a CtiOs object back pointer into an argument.
		/// </summary>
		/// <param name="sPropName">value of the object id.</param>
		/// <param name="rObj">pointer to a CtiOsObject.</param>
		/// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( string sPropName, CtiOsObject rObj )
        {
            // The object is wrapped in a CilRefArg, so the property holds a reference to the
            // object rather than its property values.
            return m_arProperties.SetValue( sPropName, new CilRefArg(rObj));
        }

		/// <summary>
        /// overload that places a CtiOs object back pointer into an argument.
		/// </summary>
		/// <param name="ePropName">value of the Enum_CtiOs id to use</param>
		/// <param name="rObj">pointer to a CtiOsObject.</param>
		/// <returns>true if the operation succeeded, otherwise false.</returns>
		virtual public bool SetValue(Enum_CtiOs ePropName, CtiOsObject rObj)
		{
			return m_arProperties.SetValue(ePropName, new CilRefArg(rObj));
		}

        /// <summary>
        /// overload that places an Arg value into an argument.
        /// </summary>
        /// <param name="sPropName">value of the string id to use</param>
        /// <param name="rArg">pointer to an Arg.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( string sPropName, Arg rArg )
        {
            return m_arProperties.SetValue( sPropName, rArg );
        }

        /// <summary>
        /// overload that places an Arg value into an argument.
        /// </summary>
        /// <param name="ePropName">value of the Enum_CtiOs id to use</param>
        /// <param name="rArg">pointer to an Arg.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue(Enum_CtiOs ePropName, Arg rArg)
        {
            return m_arProperties.SetValue(ePropName, rArg );
        }

        /// <summary>
        /// overload that places an Arguments value into an argument.
        /// </summary>
        /// <param name="sPropName">value of the ID to use</param>
        /// <param name="rArgs">pointer to an Arguments object.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue( string sPropName, Arguments rArgs )
        {
            return m_arProperties.SetValue( sPropName, rArgs );
        }

        /// <summary>
        /// overload that places an Arguments value into an argument.
        /// </summary>
        /// <param name="ePropName">value of the Enum_CtiOs id to use</param>
        /// <param name="rArgs">pointer to an Arguments object.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValue(Enum_CtiOs ePropName, Arguments rArgs)
        {
            return m_arProperties.SetValue(ePropName, rArgs );
		}

        /// <summary>
        /// places a uint value into the argument.
        /// </summary>
        /// <param name="eKeyID">Enum_CtiOs enumeration member.</param>
        /// <param name="lValue">value to place into the argument.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValueUInt( Enum_CtiOs eKeyID, long lValue )
        {
            if( eKeyID == Enum_CtiOs.CTIOS_LASTERROR )
            {
                // Same 32-bit truncation as the string-keyed UInt setter.
                return SetLastError( (int)lValue );
            }
            else
            {
                return m_arProperties.SetValueUInt( eKeyID, lValue );
            }
        }

        /// <summary>
        /// places a ushort value into the argument.
        /// </summary>
        /// <param name="eKeyID">Enum_CtiOs enumeration member.</param>
        /// <param name="iValue">value to place into the argument.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool SetValueUShort( Enum_CtiOs eKeyID, int iValue )
        {
            if( eKeyID == Enum_CtiOs.CTIOS_LASTERROR )
            {
                return SetLastError( iValue );
            }
            else
            {
                return m_arProperties.SetValueUShort( eKeyID, iValue );
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="sPropName">value of the id to place into the property.</param>
        /// <param name="iValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( string sPropName, int iValue )
        {
            // The InitProperty family only updates keys that already exist. It returns false and
            // never creates a key.
            if ( m_arProperties.IsValid( sPropName ) )
            {
                // Watch out for CTIOS_LASTERROR, only want it set on the current thread!!!
                if ( sPropName != null &&
                     CtiOs_KeyStringMap.GetKeyID( sPropName ) == Enum_CtiOs.CTIOS_LASTERROR )
                {
                    // An existing CTIOS_LASTERROR key is still written per thread, as in SetValue.
                    return SetLastError( iValue );
                }
                else
                {
                    return m_arProperties.SetValue( sPropName, iValue );
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="sPropName">value of the id to place into the property.</param>
        /// <param name="lValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitPropertyUInt( string sPropName, long lValue )
        {
            if ( m_arProperties.IsValid( sPropName ) )
            {
                // The UInt and UShort init methods do not route CTIOS_LASTERROR to the per-thread
                // table.
                return m_arProperties.SetValueUInt( sPropName, lValue );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="sPropName">value of the id to place into the property.</param>
        /// <param name="iValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitPropertyUShort( string sPropName, int iValue )
        {
            if ( m_arProperties.IsValid( sPropName ) )
            {
                return m_arProperties.SetValueUShort( sPropName, iValue );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="sPropName">value of the id to place into the property.</param>
        /// <param name="sValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( string sPropName, string sValue )
        {
            if ( m_arProperties.IsValid( sPropName ) )
            {
                return m_arProperties.SetValue( sPropName, sValue );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="sPropName">value of the id to place into the property.</param>
        /// <param name="bValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( string sPropName, bool bValue )
        {
            if ( m_arProperties.IsValid( sPropName ) )
            {
                return m_arProperties.SetValue( sPropName, bValue );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="sPropName">value of the id to place into the property.</param>
        /// <param name="rObj">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( string sPropName, CtiOsObject rObj)
        {
            if( m_arProperties.IsValid( sPropName ) )
            {
                return m_arProperties.SetValue( sPropName, new CilRefArg(rObj));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="sPropName">value of the id to place into the property.</param>
        /// <param name="rArg">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( string sPropName, Arg rArg )
        {
            if ( m_arProperties.IsValid( sPropName ) )
            {
                return m_arProperties.SetValue( sPropName, rArg );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="sPropName">value of the id to place into the property.</param>
        /// <param name="rArgs">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( string sPropName, Arguments rArgs)
        {
            if ( m_arProperties.IsValid( sPropName ) )
            {
                return m_arProperties.SetValue( sPropName, rArgs );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="eKeyID">the id to place into the property.</param>
        /// <param name="iValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( Enum_CtiOs eKeyID, int iValue )
        {
            // Same existence check and per-thread routing as the string-keyed int overload.
            if ( m_arProperties.IsValid( eKeyID ) )
            {
                // Watch out for CTIOS_LASTERROR, only want it set on the current thread!!!
                if (eKeyID == Enum_CtiOs.CTIOS_LASTERROR )
                {
                    return SetLastError( iValue );
                }
                else
                {
                    return m_arProperties.SetValue( eKeyID, iValue );
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="iKeyID">the id to place into the property.</param>
        /// <param name="sValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( Enum_CtiOs iKeyID, string sValue )
        {
            if ( m_arProperties.IsValid( iKeyID ) )
            {
                return m_arProperties.SetValue( iKeyID, sValue );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="eKeyID">the id to place into the property.</param>
        /// <param name="lValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitPropertyUInt( Enum_CtiOs eKeyID, long lValue )
        {
            if ( m_arProperties.IsValid( eKeyID ) )
            {
                return m_arProperties.SetValueUInt( eKeyID, lValue );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="eKeyID">the id to place into the property.</param>
        /// <param name="iValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitPropertyUShort( Enum_CtiOs eKeyID, int iValue )
        {
            if ( m_arProperties.IsValid( eKeyID ) )
            {
                return m_arProperties.SetValueUShort( eKeyID, iValue );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="eKeyID">the id to place into the property.</param>
        /// <param name="bValue">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( Enum_CtiOs eKeyID, bool bValue )
        {
            if ( m_arProperties.IsValid( eKeyID ) )
            {
                return m_arProperties.SetValue( eKeyID, bValue );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="eKeyID">the id to place into the property.</param>
        /// <param name="rObj">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( Enum_CtiOs eKeyID, CtiOsObject rObj )
        {
            if ( m_arProperties.IsValid( eKeyID ) )
            {
                return m_arProperties.SetValue( eKeyID, new CilRefArg(rObj));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="eKeyID">the id to place into the property.</param>
        /// <param name="rArg">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( Enum_CtiOs eKeyID, Arg rArg )
        {
            if ( m_arProperties.IsValid( eKeyID ) )
            {
                return m_arProperties.SetValue( eKeyID, rArg );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// sets the value of a property, only if the property already exists.
        /// </summary>
        /// <param name="eKeyID">the id to place into the property.</param>
        /// <param name="rArgs">value of the property.</param>
        /// <returns>true if it's valid, otherwise false.</returns>
        virtual protected internal bool InitProperty( Enum_CtiOs eKeyID, Arguments rArgs )
        {
            if ( m_arProperties.IsValid( eKeyID ) )
            {
                return m_arProperties.SetValue( eKeyID, rArgs );
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// overloaded method that gets an argument from the properties collection using an
        /// enumeration member as the key.
        /// </summary>
        /// <param name="eKeyID">Enum_CtiOs enumeration member used as an index into the property collection.</param>
        /// <param name="obArg">if the requested index exists, the Arg will be placed here.</param>
        /// <returns>true if the property was found, otherwise false.</returns>
        virtual public bool GetValue( Enum_CtiOs eKeyID, out Arg obArg )
        {
            return m_arProperties.GetValue( eKeyID, out obArg );
        }

        /// <summary>
        /// Overloaded method that gets the value of a property value, usable by clients.
        /// </summary>
        /// <param name="sKey">string identifier potentiallly linked to an enumeration member in Enum_CtiOs.</param>
        /// <param name="obArg">if the requested index exists, the Arg will be placed here.</param>
        /// <returns>true if the property was found, otherwise false.</returns>
        virtual public bool GetValue( string sKey, out Arg obArg )
        {
            return m_arProperties.GetValue( sKey , out obArg );
        }

        /// <summary>
        /// Overloaded method that gets the array type of argument populated with the value of the argument enumeration id.
        /// </summary>
        /// <param name="eKeyID">Enum_CtiOs member</param>
        /// <param name="arArguments">if the index is found an array will be placed here.</param>
        /// <returns>true if that index is found, otherwise false.</returns>
        virtual public bool GetValueArray( Enum_CtiOs eKeyID, out Arguments arArguments )
        {
            return m_arProperties.GetValueArray( eKeyID, out arArguments );
        }

        /// <summary>
        /// overloaded method that gets the array type of argument associated with the string id.
        /// </summary>
        /// <param name="sKey">string value to use as a key to search for.</param>
        /// <param name="arArguments">if the id is found an array will be placed here.</param>
        /// <returns>true if that index is found, otherwise false.</returns>
        virtual public bool GetValueArray( string sKey, out Arguments arArguments )
        {
            return m_arProperties.GetValueArray( sKey , out arArguments );
        }

        /// <summary>
        /// Gets the argument value when requested by the index integer contained in iElement.
        /// </summary>
        /// <param name="sKey">string value used as a key searching for a specific type of property.</param>
        /// <param name="iElement">integer value to use as a lookup value into the property.</param>
        /// <param name="rArg">Pointer to an Arg object, if it's found it will be placed here.</param>
        /// <returns>true if the index was found, otherwise false.</returns>
        /// <remarks>This returns a subargument from a supporting Arguments object.</remarks>
        virtual public bool GetElement( string sKey, int iElement, out Arg rArg )
        {
            // check the parameters
            if( sKey == null )
            {
                // A null key is rejected before lookup. The out value is null whenever false is
                // returned.
                LOGBYID( TraceLevel.WARN, "GetElement, Argument \"sKey\" is null.");
                rArg = null;
                return false;
            }

			// get the value
            bool bRet = m_arProperties.GetValue( sKey, out rArg );
            // A missing property and a stored null are treated the same way.
            if( rArg == null || !bRet )
            {
				LOGBYID( TraceLevel.WARN, "GetElement, Property \""+ sKey + "\" does not exist.");
				rArg = null;
                return false;
            }

            // make sure it's an Arguments object
            if( rArg.GetArgType() != ArgDataType.ARG_ARGARRAY )
            {
				LOGBYID( TraceLevel.WARN, "GetElement, Property \""+ sKey + "\" is not an array.");
				rArg = null;
                return false;
            }
            
            // the value should be an Arguments object
            if( rArg is Arguments ) return ((Arguments)rArg).GetElement( iElement, out rArg );
            else // something is not right
            {
                // Reached when the argument type says array but the object is not an Arguments
                // instance.
                LOGBYID( TraceLevel.WARN, "GetElement, Element("+iElement+") does not exist in Property \""+ sKey + "\".");
                rArg = null;
                return false;
            }
        }

        /// <summary>
        /// Gets the value of an element in an array.
        /// </summary>
        /// <param name="eKeyID">keyid to get the arguments for.</param>
        /// <param name="iElement">element to get from the array</param>
        /// <param name="rArg">parameter that will contain the property of the object.</param>
        /// <returns>true if the property and element were found, otherwise false.</returns>
        virtual public bool GetElement( Enum_CtiOs eKeyID, int iElement, out Arg rArg )
        {
            // The enum overload has no key null check because an enum value cannot be null.
            bool bRet = m_arProperties.GetValue( eKeyID, out rArg );
            if( rArg == null || !bRet )
            {
                rArg = null;
                LOGBYID( TraceLevel.WARN, "GetElement, Property \""+ CtiOs_KeyStringMap.GetKeyName(eKeyID) +"\" does not exist.");
                return false;
            }

            // make sure it's an Arguments object
            if( rArg.GetArgType() != ArgDataType.ARG_ARGARRAY )
            {
                rArg = null;
                LOGBYID( TraceLevel.WARN, "GetElement, Property \""+ CtiOs_KeyStringMap.GetKeyName(eKeyID) +"\" is not an array.");
                return false;
            }
            
            // the value should be an Arguments object
            if( rArg is Arguments ) return ((Arguments)rArg).GetElement( iElement, out rArg );
            else // something is not right
            {
                rArg = null;
                LOGBYID( TraceLevel.WARN, "GetElement, Element("+iElement+") does not exist in Property \""+ CtiOs_KeyStringMap.GetKeyName(eKeyID) + "\".");
                return false;
            }
        }

        /// <summary>
        /// returns the property type that matches the type of an argument.
        /// </summary>
        /// <param name="rArg">argument to inspect.</param>
        /// <returns>the matching PropertyType, CTIOS_DATATYPE_UNKNOWN if there is none.</returns>
        private PropertyType GetTypeInfo( Arg rArg )
        {
            // Only int, string and array map to a property type. Every other argument type, such
            // as bool, reports CTIOS_DATATYPE_UNKNOWN.
            if( rArg == null )
            {
				LOGBYID( TraceLevel.WARN, "GetTypeInfo, Argument \"rArg\" is null.");
                return PropertyType.CTIOS_DATATYPE_UNKNOWN;
            }

            switch( rArg.GetArgType() )
            {
                case ArgDataType.ARG_INT:
                    return PropertyType.CTIOS_DATATYPE_INTEGER;
                case ArgDataType.ARG_STRING:
                    return PropertyType.CTIOS_DATATYPE_STRING;
                case ArgDataType.ARG_ARGARRAY:
                    return PropertyType.CTIOS_DATATYPE_ARRAY;
            }

            return PropertyType.CTIOS_DATATYPE_UNKNOWN;
        }

        /// <summary>
        /// Gives a size estimate, not the actual content length. An int counts 4, any string counts
        /// a fixed 0x7fff (32767), and an array counts the sum of its elements. For example, two
        /// ints and a string give 4 + 4 + 32767 = 32775.
        /// </summary>
        private int GetSizeInfo( Arg rArg )
        {
            if( rArg == null )
            {
				LOGBYID( TraceLevel.WARN, "GetSizeInfo, Argument \"rArg\" is null.");
                return 0;
            }

            switch( rArg.GetArgType() )
            {
                case ArgDataType.ARG_INT:
                    return 4;
                case ArgDataType.ARG_STRING:
                    return 0x7fff;
                case ArgDataType.ARG_ARGARRAY:
                    // Recursion covers nested arrays to any depth.
                    return GetArraySizeInfo((Arguments)rArg );
            }

            return 0;
        }

        private int GetArraySizeInfo( Arguments rArgs )
        {
            if( rArgs == null )
            {
				LOGBYID( TraceLevel.WARN, "GetArraySizeInfo, Argument \"rArgs\" is null.");
                return 0;
            }

            int iSize = 0;
            for( int i=0; i< rArgs.NumElements() ; i++ )
            {
                // Stops at the first element that cannot be read, so only the readable leading
                // elements are counted.
                if( !rArgs.GetElement( i, out Arg rArg ) ) break;

                // Add this element to the size
                iSize += GetSizeInfo( rArg );
            }

            return iSize;
        }


        /// <summary>
        /// overload for the Enum_CtiOs, gets a integer value from a the member of the enumeration contained in eKeyID.
        /// </summary>
        /// <param name="eKeyID">Enum_CtiOs enumeration member.</param>
        /// <param name="nValue">if the operation succeeds the value will be contained in this integer.</param>
        /// <returns>true if the value could be successfully parsed, otherwise false.</returns>
        virtual public bool GetValueInt( Enum_CtiOs eKeyID, out int nValue )
        {
            // CTIOS_LASTERROR reads the calling thread's entry, not the stored array.
            if( eKeyID == Enum_CtiOs.CTIOS_LASTERROR )
                return GetLastError( out nValue );

            return m_arProperties.GetValueInt( eKeyID, out nValue );
        }

        virtual public bool GetValueUInt( Enum_CtiOs eKeyID, out long nValue )
        {
            if( eKeyID == Enum_CtiOs.CTIOS_LASTERROR )
            {
                // Widening int to long keeps the sign, so a negative error code comes back
                // negative.
                bool ret = GetLastError( out int tempValue );
			
				nValue = tempValue;
                return ret;
            }

            return m_arProperties.GetValueUInt( eKeyID, out nValue );
        }

        virtual public bool GetValueShort( Enum_CtiOs eKeyID, out short nValue )
        {
            if( eKeyID == Enum_CtiOs.CTIOS_LASTERROR )
            { 
                bool ret = GetLastError( out int tempValue );
			
				// The cast keeps only the low 16 bits: 70000 reads back as 4464.
				nValue = (short)tempValue;
                return ret;
            }

            return m_arProperties.GetValueShort( eKeyID, out nValue );
        }

        virtual public bool GetValueUShort( Enum_CtiOs eKeyID, out int nValue )
        {
            if( eKeyID == Enum_CtiOs.CTIOS_LASTERROR )
                return GetLastError( out nValue );

            return m_arProperties.GetValueUShort( eKeyID, out nValue );
        }

        /// <summary>
        /// The bool getters do not route CTIOS_LASTERROR.
        /// </summary>
        virtual public bool GetValueBool( Enum_CtiOs eKeyID, out bool nValue )
        {
            return m_arProperties.GetValueBool( eKeyID, out nValue );
        }

        /// <summary>
        /// Reads the calling thread's entry in the CTIOS_LASTERROR table. The result is 0 when the
        /// table or the entry is missing.
        /// </summary>
        virtual public bool GetLastError( out int nLastError )
        {
            bool bRet = GetValueArray( Enum_CtiOs.CTIOS_LASTERROR, out Arguments rArgs );
            if( rArgs == null || !bRet )
            {
                // A missing table is logged at CRIT because the constructor always creates it.
                LOGBYID( TraceLevel.CRIT, "GetLastError, Failed to get array of thread error codes");
                nLastError = 0;
                return bRet;
            }
            // The slot key is the thread name, or the thread's hash code when the thread is
            // unnamed. Named threads that share a name also share a slot. This must match the key
            // built in SetLastError.
            string csThreadName = System.Threading.Thread.CurrentThread.Name;
            if (csThreadName == null || "".Equals(csThreadName))
               csThreadName = System.Threading.Thread.CurrentThread.GetHashCode().ToString();
			
			// Returns false with 0 if this thread has never set a code.
			if(rArgs.GetValueInt(csThreadName, out nLastError)) return true;
			else
			{
				nLastError = 0;
				return false;
			}
		}

		/// <summary>
		/// Internal method used to set the last error code generated by a requested operation.  For
		/// the calling thread...
		/// </summary>
		/// <param name="iError">The value to use to report the error.</param>
		/// <returns>True if the last error was properly set, false otherwise.</returns>
		virtual protected internal bool SetLastError( int iError )
		{			
			// Re-creates the table if it is missing or not an array, so setting a code always has
			// somewhere to go.
			if( !GetValueArray( Enum_CtiOs.CTIOS_LASTERROR, out Arguments rArgs ) || rArgs == null )
			{
				rArgs = new Arguments();
				SetValue( Enum_CtiOs.CTIOS_LASTERROR, rArgs );
			}

            // Builds the key the same way as GetLastError, so a thread reads back the code it
            // wrote.
            string index = System.Threading.Thread.CurrentThread.Name;
			if(index == null || "".Equals(index)) index = System.Threading.Thread.CurrentThread.GetHashCode().ToString();
			
			return rArgs.SetValue( index, iError );
		}

        /// <summary>
        /// overload that returns Int32s from a key into the arguments array.
        /// </summary>
        /// <param name="sPropName">string value containing the key to search.</param>
        /// <param name="nValue">returned value, valid only if operation succeeded.</param>
        /// <returns>true if the operation suceeded, otherwise false.</returns>
        virtual public bool GetValueInt( string sPropName, out int nValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it get from the current thread!!!
            if ( sPropName != null &&
                CtiOs_KeyStringMap.GetKeyID( sPropName ) == Enum_CtiOs.CTIOS_LASTERROR )
            {
                return GetLastError( out nValue );
            }
            else
            {
                return m_arProperties.GetValueInt( sPropName, out nValue );
            }
        }

        /// <summary>
        /// overload that returns uint32s from a key into the arguments array.
        /// </summary>
        /// <param name="sPropName">string value containing the key to search.</param>
        /// <param name="nValue">returned value, valid only if operation succeeded.</param>
        /// <returns>true if the operation suceeded, otherwise false.</returns>
        virtual public bool GetValueUInt( string sPropName, out long nValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it get from the current thread!!!
            if ( sPropName != null &&
                CtiOs_KeyStringMap.GetKeyID( sPropName ) == Enum_CtiOs.CTIOS_LASTERROR )
            {
                bool ret = GetLastError( out int tempValue );
									
				nValue = tempValue;
                return ret;
            }
            else
            {
                return m_arProperties.GetValueUInt( sPropName, out nValue );
            }
        }

        /// <summary>
        /// overload that returns int16s from a key into the arguments array.
        /// </summary>
        /// <param name="sPropName">string value containing the key to search.</param>
        /// <param name="nValue">returned value, valid only if operation succeeded.</param>
        /// <returns>true if the operation suceeded, otherwise false.</returns>
        virtual public bool GetValueShort( string sPropName, out short nValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it get from the current thread!!!
            if ( sPropName != null &&
                CtiOs_KeyStringMap.GetKeyID( sPropName ) == Enum_CtiOs.CTIOS_LASTERROR )
            {
                bool ret = GetLastError( out int tempValue );
									
				nValue = (short)tempValue;
                return ret;
            }
            else
            {
                return m_arProperties.GetValueShort( sPropName, out nValue );
            }
        }

        /// <summary>
        /// overload that returns uint16s from a key into the arguments array.
        /// </summary>
        /// <param name="sPropName">string value containing the key to search.</param>
        /// <param name="nValue">returned value, valid only if operation succeeded.</param>
        /// <returns>true if the operation suceeded, otherwise false.</returns>
        virtual public bool GetValueUShort( string sPropName, out int nValue )
        {
            // Watch out for CTIOS_LASTERROR, only want it get from the current thread!!!
            if ( sPropName != null &&
                CtiOs_KeyStringMap.GetKeyID( sPropName ) == Enum_CtiOs.CTIOS_LASTERROR )
            {
                return GetLastError( out nValue );
            }
            else
            {
                return m_arProperties.GetValueUShort( sPropName, out nValue );
            }
        }

        /// <summary>
        /// overload that returns boolean values from a key into the arguments array.
        /// </summary>
        /// <param name="sPropName">string value containing the key to search.</param>
        /// <param name="bValue">returned value, valid only if operation succeeded.</param>
        /// <returns>true if the operation suceeded, otherwise false.</returns>
        virtual public bool GetValueBool( string sPropName, out bool bValue )
        {
            return m_arProperties.GetValueBool( sPropName, out bValue );
        }

        /// <summary>
        /// overload that returns string values from a key into the arguments array.
        /// </summary>
        /// <param name="eKeyID">Enum_CtiOs value containing the key to search.</param>
        /// <param name="strValue">returned value, valid only if operation succeeded.</param>
        /// <returns>true if the operation suceeded, otherwise false.</returns>
        virtual public bool GetValueString( Enum_CtiOs eKeyID, out string strValue )
        {
            return m_arProperties.GetValueString( eKeyID, out strValue );
        }

        /// <summary>
        /// overload that returns string values from a key into the arguments array.
        /// </summary>
        /// <param name="sPropName">string value containing the key to search.</param>
        /// <param name="strValue">returned value, valid only if operation succeeded.</param>
        /// <returns>true if the operation suceeded, otherwise false.</returns>
        virtual public bool GetValueString( string sPropName, out string strValue )
        {
            return m_arProperties.GetValueString( sPropName, out strValue );
        }

        /// <summary>
        /// Stub method for when events are handled; it only logs a warning.
        /// </summary>
        /// <param name="sender">source of the event.</param>
        /// <param name="eventArgs">arguments of the event.</param>
        virtual protected internal void OnEvent( object sender, EventPublisher.EventPublisherEventArgs eventArgs )
        {
            LOGBYID( TraceLevel.WARN, "OnEvent, This method is not implemented in Enum_CtiOs.CTIOS_Object");
        }

        /// <summary>
        /// sets the value of an error in the thread table of thread error codes.
        /// </summary>
        /// <param name="iError">error code to report.</param>
        /// <returns>the passed error code.</returns>
        virtual public int ReportError( int iError )
        {
            // CIL_OK is never recorded. The code is returned unchanged either way, so calls can be
            // written as return ReportError(x).
            if( (int)CilError.CIL_OK != iError )
            {
                // The calling thread's entry goes into the existing table, so other threads keep theirs.
                GetValueArray( Enum_CtiOs.CTIOS_LASTERROR, out Arguments arErrors );
                if( arErrors == null ) // Shouldn't happen: the constructor creates the table.
                    LOGBYID( TraceLevel.CRIT, "ReportError, Failed to get array of thread error codes" );
                else
                {
                    string index = System.Threading.Thread.CurrentThread.Name;
                    if (index == null || "".Equals(index)) index = System.Threading.Thread.CurrentThread.GetHashCode().ToString();
                    arErrors.SetValue( index, iError );
                    LOGBYID( TraceLevel.INFO, "ReportError, Code: " + iError + ", Msg: " + iError );
                    arErrors = null;
                }                
            }

            return iError;
        }

        /// <summary>
        /// sets the value of an error in the thread table of thread error codes.
        /// </summary>
        /// <param name="eError">error code to report.</param>
        /// <returns>the passed error code.</returns>
        virtual public CilError ReportError( CilError eError )
        {
            // CIL_OK is skipped here too, and the enum value is returned unchanged.
            if( CilError.CIL_OK != eError )
            {
                // The calling thread's entry goes into the existing table, so other threads keep theirs.
                GetValueArray( Enum_CtiOs.CTIOS_LASTERROR, out Arguments arErrors );
                if( arErrors == null ) // Shouldn't happen: the constructor creates the table.
                    LOGBYID( TraceLevel.CRIT, "ReportError, Failed to get array of thread error codes" );
                else
                {
                    string index = System.Threading.Thread.CurrentThread.Name;
                    if (index == null || "".Equals(index)) index = System.Threading.Thread.CurrentThread.GetHashCode().ToString();
                    arErrors.SetValue( index, (int)eError );
                    LOGBYID( TraceLevel.INFO, "ReportError, Code: " + (int)eError + ", Msg: " + eError );
                    arErrors = null;
                }
            }

            return eError;
        }

        /// <summary>
        /// overloaded that determines if a string id is actually cataloged in the argument collection.
        /// </summary>
        /// <param name="sKey">string id to search the argument collection with.</param>
        /// <returns>true if found, otherwise false.</returns>
        virtual public bool IsValid( string sKey )
        {
            return m_arProperties.IsValid( sKey );
        }

        /// <summary>
        /// overloaded that determines if a enumeration id is actually cataloged in the argument collection.
        /// </summary>
        /// <param name="eKeyID">Enum_CtiOs id to search the argument collection with.</param>
        /// <returns>true if found, otherwise false.</returns>
		virtual public bool IsValid( Enum_CtiOs eKeyID )
		{
			return m_arProperties.IsValid( eKeyID );
		}

        /// <summary>
        /// Dumps the contents of the arguments array.
        /// </summary>
        virtual public string DumpProperties()
        {
            // Returns an empty string rather than null when there is no collection.
            if( m_arProperties == null ) return new string("".ToCharArray());
            else return m_arProperties.ToString();
        }

        /// <summary>
        /// returns a copy of all the properties being used by the object.
        /// </summary>
        /// <returns>Pointer to an Arguments object containing a deep copy of the objects contents.</returns>
        virtual public Arguments GetAllProperties()
        {
            // Returns the result of Clone rather than the live collection, or null when there is
            // none.
            if( m_arProperties == null ) return null;
            else return (Arguments)(m_arProperties.Clone());
        }

        /// <summary>
        /// returns the number of properties being used by the given object.
        /// </summary>
        /// <returns>total number of properties used by this object.</returns>
        virtual public int GetNumProperties()
        {
            // How many properties does this object have?
            if( m_arProperties == null ) return 0;
            else return m_arProperties.NumElements();
        }

        /// <summary>
        /// returns the name of a property given an index.
        /// </summary>
        /// <param name="iIndex">index value of the property to retreive the name from.</param>
        /// <param name="sPropertyName">parameter used to hold the property.</param>
        /// <returns>true if the operation succeeded, otherwise false.</returns>
        virtual public bool GetPropertyName( int iIndex, out string sPropertyName )
        {
            if( m_arProperties == null )
            {
                // The out value is an empty string, not null, when there is no collection.
                sPropertyName = new string("".ToCharArray());
                return false;
            }

            // Index order follows the order the collection keeps, so indexes run from 0 to
            // GetNumProperties() - 1.
            return m_arProperties.GetElementKey( iIndex, out sPropertyName );
        }

        /// <summary>
        /// returns the type of property this value is given an integer enumeration id.
        /// </summary>
        /// <param name="eKeyID">Enum_CtiOs value containing the property to look up.</param>
        /// <returns>ArgDataType containing the type of property.  If the operation fails, ARG_NOTSET is returned.</returns>
        virtual public ArgDataType GetPropertyType( Enum_CtiOs eKeyID )
        {
            if (m_arProperties == null)	return ArgDataType.ARG_NOTSET;

            Arg rArg = null;
            bool bRet = m_arProperties.GetValue( eKeyID, out rArg );

            // A missing key and a stored null both report ARG_NOTSET.
            if( !bRet || rArg == null ) return ArgDataType.ARG_NOTSET;

            return rArg.GetArgType();
        }

        /// <summary>
        /// returns the type of argument in the property.
        /// </summary>
        /// <param name="sPropName">string id containing the property to return the type of.</param>
        /// <returns>ArgDataType containing the value of the type of property.  If the operation fails ARG_NOTSET is returned.</returns>
        virtual public ArgDataType GetPropertyType( string sPropName )
        {
            if( m_arProperties == null ) return ArgDataType.ARG_NOTSET;

            Arg rArg = null;
            bool bRet = m_arProperties.GetValue( sPropName, out rArg );

            // Same rule as the enum overload: a missing key or a null value gives ARG_NOTSET.
            if( !bRet || rArg == null ) return ArgDataType.ARG_NOTSET;

            return rArg.GetArgType();
        }
    } // class CtiOsObject
}
