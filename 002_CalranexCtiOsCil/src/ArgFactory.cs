/*
 * Builds Arg objects from a class id, creating the three built-in kinds directly and otherwise
 * asking registered user factories in registration order until one returns a non-null Arg. The
 * factory list and logger are static, so a RegisterUserFactory call affects every later NewArg
 * call, including those made by ArgPackager.Unpack2.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;

namespace Calranex.CtiOs.Cil
{
	using System.Collections;

	using LogManager = Util.LogManager;

	public class ArgFactory
	{
		/// <summary>
		/// Holds IArgFactory entries; their add order decides which factory wins when several
		/// accept the same id.
		/// </summary>
		private static ArrayList m_vectUserFactories = new ArrayList();

		private static LogManager m_log = null;

		public static readonly int METHODS = 0x01000000;

		public static readonly int LOGIC = 0x02000000;

		public static readonly int CRIT = 0x02000001;

		public static readonly int WARN = 0x02000002;

		public ArgFactory()
		{
			m_log = LogManager.Instance();

			LOG(METHODS, "ArgFactory.ArgFactory()");

			this.Initialize();
		}

		protected internal static void LOG( int iTraceLevel, string sMessage)
		{
			// Fetched lazily so static calls work before any ArgFactory constructor has run.
			if(null == m_log)
				m_log = LogManager.Instance();

			if(null != m_log && m_log.IsTraceMaskEnabled(iTraceLevel))
				m_log.Trace( iTraceLevel, sMessage);
		}

		public static Arg NewArg(ArgClassID iClassID)
		{
			Arg oObj = null;

			LOG(METHODS, "ArgFactory.NewArg( CLASS ID " + iClassID + " )"); 

			switch(iClassID)
			{
				case ArgClassID.eArg:
				
					LOG(LOGIC, "ArgFactory.NewArg, CLASS ID " + iClassID + " (Arg)");

					return new Arg();

				case ArgClassID.eArguments:

					LOG(LOGIC, "ArgFactory.NewArg, CLASS ID " + iClassID + " (Arguments)");

					return new Arguments();

				case ArgClassID.eArgArguments:

					LOG(LOGIC, "ArgFactory.NewArg, CLASS ID " + iClassID + " (ArgArguments)");

					return new ArgArguments();
				
				// This id, like any id without a case here, falls through to the user factories.
				case ArgClassID.eUnknownArgType:

					break;
			}

			LOG(LOGIC, "ArgFactory.NewArg, CLASS ID " + iClassID + " (Unknown), checking for User Defined");

			oObj = null;

			if(m_vectUserFactories.Count > 0)
			{
				// Stops at the first non-null result, so a later factory accepting the same id is
				// never asked.
				for(int i = 0;  i < m_vectUserFactories.Count && oObj == null; ++i)
				{
					oObj = ((IArgFactory)m_vectUserFactories[i]).NewArg( Convert.ToInt32(iClassID));
				}
			}

			if(oObj == null)
			{
				LOG( CRIT, "ArgFactory.NewArg, CLASS ID " + iClassID + " (Unknown), cannot create Arg");
			}
			else
			{
				LOG( CRIT, "ArgFactory.NewArg, CLASS ID " + iClassID + " (UserDefined), is user Defined");
			}

			return oObj;
		}

		/// <summary>
		/// Null is refused with false; duplicates are not checked, so one factory can be added
		/// twice.
		/// </summary>
		public static bool RegisterUserFactory( IArgFactory Factory)
		{
			if(null == Factory)
			{
				LOG(LOGIC, "ArgFactory.RegisterUserFactory, failed to register null factory");

				return false;
			}

			LOG(METHODS, "ArgFactory.RegisterUserFactory(" + Factory.GetHashCode() + ")");

			m_vectUserFactories.Add( Factory);

			return true;
		}
		
		private void Initialize()
		{
			LOG( METHODS, "ArgFactory.Initialize()");
		}
	}
}
