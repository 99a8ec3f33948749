using Calranex.CtiOs.Util;

namespace Calranex.CtiOs.Cil
{
    /// <summary>
    /// This is an abstract base class for CIL arguments.
    /// </summary>
    public class ArgBase
    {
        /// <summary>
        /// The Instrument name.
        /// </summary>
        protected internal string m_cs;

        /// <summary>
        /// The simple class name.
        /// </summary>
        protected internal string m_sClass;

        /// <summary>
        /// The LogManager reference.
        /// </summary>
        protected internal LogManager m_log;

        /// <summary>
        /// Abstract constructor for the class. Sets the log reference, the instrument name and the class name.
        /// </summary>
        protected internal ArgBase()
        {
            // Get reference to the log manager.
            m_log = LogManager.Instance();
            // Set instrument name.
            m_cs = "ArgBase_" + this.GetHashCode();
            // Set class name.
            m_sClass = Utility_Methods.GetSimpleClassName(this);
        }
    }
}
