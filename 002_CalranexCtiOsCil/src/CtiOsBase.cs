using System;
using Calranex.CtiOs.Util;

namespace Calranex.CtiOs.Cil
{
    /// <summary>
    /// Generic base class for all CIL objects.
    /// </summary>
	public class CtiOsBase
	{
        /// <summary>
        /// Per-instance lock object for the logging members. It is a distinct string built in the
        /// constructor, so locking it only serialises calls on this one object.
        /// </summary>
        private string m_csCtiOsBase;
		
		/// <summary>
		/// protected member that allows access to the logging utilities interface.
		/// </summary>
		protected internal LogManager m_log;

        /// <summary>
        /// protected member that stores the implementing class's name.
        /// </summary>
        protected internal string m_sClass;

        /// <summary>
        /// no parameter constructor.
        /// </summary>
        public CtiOsBase()
        {
            
            m_log = LogManager.Instance();
            // The text comes from the hash code and a fresh string instance is built from it, so
            // no other object locks on the same reference.
            m_csCtiOsBase = new string( ("csCtiOsBase_" + GetHashCode()).ToCharArray());
            m_sClass = Utility_Methods.GetSimpleClassName(this);
        }

       ///<summary>
       ///Satisfies the implementation of the log mechanism for all objects contained in the CIL.
       ///</summary>
       ///<param name="eTraceMask">defines the level on which the log is to be reported under.</param>
       ///<param name="sMsg">string containing the message to log.</param>
       protected internal virtual void LOG( TraceLevel eTraceMask , string sMsg )
        {
            // LOG, GetClassName and ISENABLED all serialise on this object's own lock.
            lock(m_csCtiOsBase)
            {
                // Gets the log manager again if the field was cleared, so logging picks up once an
                // instance is available.
                if( m_log == null ) m_log = LogManager.Instance();

                // only log if the object has a valid log handle
                if( m_log != null && m_log.IsTraceMaskEnabled( (int)eTraceMask ) )
                    m_log.Trace((int)eTraceMask, m_sClass + "(" + GetHashCode() + ")." + sMsg );
            }
        } // LOG

        /// <summary>
        /// returns the name of the class that implements the object.
        /// </summary>
        /// <returns>pointer to the name of the class the implements the object.</returns>
        public virtual string GetClassName()
        {
            lock(m_csCtiOsBase)
            {
                return m_sClass;
            }
        }// GetClassName

        /// <summary>
        /// checks to see if a log mask is enabled.
        /// </summary>
        /// <param name="iTraceMask">TraceLevel or trace level to test against.</param>
        /// <returns>true if the trace level is enables otherwise false.</returns>
        protected internal virtual bool ISENABLED( TraceLevel iTraceMask )
        {
            // Uses the same lazy lookup of the log manager as LOG.
            lock(m_csCtiOsBase)
            {
                if( m_log == null ) m_log = LogManager.Instance();

                // return the status
                if( m_log != null )
                    return m_log.IsTraceMaskEnabled( (int)iTraceMask );                
            }

            // Reached only when no log manager could be obtained, so every level counts as
            // disabled.
            return false;
        }

        /// <summary>
        /// returns true if the passed value is not an error code.
        /// </summary>
        /// <param name="iRetCode">integer value containing an error code.</param>
        /// <returns>true if the passed value is not an error code, otherwise false.</returns>
        public static bool CIL_SUCCESS( int iRetCode )
        {
            // Any code at or above CIL_OK counts as success, not just CIL_OK itself. CIL_FAILED is
            // the exact complement.
            return( iRetCode >= (int)CilError.CIL_OK );
        }

        /// <summary>
        /// returns true if the passed value is not an error code.
        /// </summary>
        /// <param name="eRetCode">CilError containing an error code.</param>
        /// <returns>true if the passed value is not an error code, otherwise false.</returns>
        public static bool CIL_SUCCESS( CilError eRetCode )
        {
            return ( eRetCode >= CilError.CIL_OK );
        }

        /// <summary>
        /// returns true if the passed value is an error code.
        /// </summary>
        /// <param name="iRetCode">integer value containing an error code.</param>
        /// <returns>true if the passed value is an error code, otherwise false.</returns>
        public static bool CIL_FAILED( int iRetCode )
        {
            // Strictly below CIL_OK is a failure. Together with CIL_SUCCESS, every int falls into
            // exactly one of the two.
            return( iRetCode < (int)CilError.CIL_OK );
        }

        /// <summary>
        /// returns true if the passed value is an error code.
        /// </summary>
        /// <param name="eRetCode">CilError containing an error code.</param>
        /// <returns>true if the passed value is an error code, otherwise false.</returns>
        public static bool CIL_FAILED( CilError eRetCode )
        {
            return( eRetCode < CilError.CIL_OK );
        }

        /// <summary>
        /// function meant to translate the strings from command arguments into a valid arguments object.
        /// </summary>
        /// <param name="sParam">Command line arguments in a string format to be parsed.</param>
        /// <param name="rValidParam">Pointer to an Arguments Object that contains a list of Valid parameter names.</param>
        /// <param name="rParam">Pointer to empty arguments object.</param>
        /// <returns>always E_CTIOS_METHOD_NO_IMPLEMENTED.</returns>
        public virtual CilError ParamStringToArg(string sParam, Arguments rValidParam, Arguments rParam)
        {
            //Not ready to be implemented..
            return CilError.E_CTIOS_METHOD_NO_IMPLEMENTED;
        }
	} // end class CILbase
}
