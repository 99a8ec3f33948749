/*
 * Models one telephony call as a property store that sends call-control requests through its
 * session and folds incoming session events back into its properties before raising them again.
 * Request methods reject null arguments, trace, and go through MakeRequest, which writes the
 * object type and this call's unique object ID into the caller's arguments and passes them to the
 * session. OnEvent routes each event ID to a handler. Call-state handlers merge arguments via
 * SetCallProperties and then raise a monitored or plain variant, while most confirmation handlers
 * only set S_STATE_CHANGED and raise. Both directions need m_session set, and requests also need a
 * stored unique object ID.
 */
using System;
using Calranex.CtiOs.Util;
using Keywords = Calranex.CtiOs.Util.Keywords;

namespace Calranex.CtiOs.Cil
{
	/// <summary>
	/// Derives from CtiOsObject, so property storage (SetValue, GetValue, GetValueString), tracing
	/// and ReportError come from the base, and OnEvent overrides the base's event entry point.
	/// </summary>
	public class Call : CtiOsObject	// class must be public!!
	{

		// global variables
		protected internal CtiOsSession m_session = null;

		/// <summary>
		/// Sets only the object type. It leaves m_session null and seeds none of the default call
		/// properties the complex constructor writes, so requests from an object built this way
		/// fail the session check in MakeRequest.
		/// </summary>
		public Call() /* Constructor */
		{
			// Uses LOG rather than LOGBYID, the form every later method uses.
			LOG(TraceLevel.METHOD_LOW, "Call()");

			//object type
			SetValue(Keywords.Enum_CtiOs.S_OBJECTTYPE, (int) ClassID.eCallClassId);
		}		// Default telephone Constructor

		/// <summary>
		/// Seeds every listed property with a zero or empty default first and only then overlays
		/// the supplied arguments. Any key present in args therefore replaces its default. For
		/// example, args carrying CallVariable1 = "abc" leaves that property as "abc" rather than
		/// "", while CallVariable2 stays "" if args lacks it.
		/// </summary>
		public Call(CtiOsSession session, Arguments args)
		{
			LOG(TraceLevel.METHOD_LOW, "Call()");

			// The ISENABLED test keeps the string concatenation, which renders args as text, from
			// running when AVG tracing is off.
			if(ISENABLED(TraceLevel.AVG)) LOG(TraceLevel.AVG, "Call: " + args);

			// Called parties start as an empty Arguments collection rather than being absent.
			SetValue(Keywords.Enum_CtiOs.S_CALLEDPARTIES, new Arguments());

			//object type
			SetValue(Keywords.Enum_CtiOs.S_OBJECTTYPE, (int) ClassID.eCallClassId);

			// Identifiers start at 0 and the GUID as an empty string, so these keys exist in the
			// property store before the first event supplies real values.
			SetValue(Keywords.Enum_CtiOs.S_CALLID, 0);
			SetValue(Keywords.Enum_CtiOs.S_CONNECTIONCALLID, 0);
			SetValue(Keywords.Enum_CtiOs.S_CALLGUID, "");
			SetValue(Keywords.Enum_CtiOs.S_CALLSRESERVED1, 0);
			SetValue(Keywords.Enum_CtiOs.S_CALLSRESERVED2, 0);
			SetValue(Keywords.Enum_CtiOs.S_CALLSRESERVED3, 0);
			// The five call variables start as empty strings. GetCallContext later copies these
			// same five keys, while GetCallData reads keys built as CallVariable1 through
			// CallVariable10.
			SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE1, "");
			SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE2, "");
			SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE3, "");
			SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE4, "");
			SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE5, "");
			SetValue(Keywords.Enum_CtiOs.S_CALLTYPE, 0);
			SetValue(Keywords.Enum_CtiOs.S_MRDOMAIN, 0);
			SetValue(Keywords.Enum_CtiOs.S_MRDOMAINASSIGNED, 0);
			SetValue(Keywords.Enum_CtiOs.S_WRAPUPREASON, "");
			SetValue(Keywords.Enum_CtiOs.S_DIALEDNUMBER, 0);
			SetValue(Keywords.Enum_CtiOs.S_ORIGINALCONNDEVICEID, 0);
			SetValue(Keywords.Enum_CtiOs.S_LASTDEVICEINCONNECTION, 0);

			// The session is assigned before the overlay below. SetCallProperties itself never
			// touches m_session, so this order only matters for code that runs after the
			// constructor.
			m_session = session;

			// A null args reports E_CTIOS_INVALID_ARGUMENT, but the object is still created with
			// the defaults above. A failing key stops the overlay partway, and the constructor has
			// no way to return that error to its caller.
			ReportError(SetCallProperties(args));
		}		// Complex telephone constructor

		/// <summary>
		/// Static factory returning the new call as its base type, built through the complex
		/// constructor with the given session and arguments.
		/// </summary>
		public static CtiOsObject CreateCilObject(CtiOsSession session, Arguments args)
		{
			return new Call(session, args);
		}		// CreateCilObject

		/// <summary>
		/// Shared send path for every request method. The checks run in order: null args, then null
		/// session, then a missing unique object ID. The caller's args object is modified in place,
		/// and once the session is missing the object type has already been written into it.
		/// </summary>
		protected internal virtual CilError MakeRequest(int requestID, Arguments args)
		{
			// The integer request ID is cast back to EventID only so the trace shows its name.
			LOGBYID(TraceLevel.METHOD_HI, "MakeRequest(" + CtiOs_EnumStrings.EventIDToString((EventID) requestID) + ")");

			if(args == null)
			{
				LOGBYID(TraceLevel.CRIT, "MakeRequest, ERROR: Argument \"args\" is null");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}
			if(m_session == null)
			{
				LOGBYID(TraceLevel.CRIT, "MakeRequest, ERROR: session reference is null");
				return CilError.E_CTIOS_INVALID_SESSION;
			}

			// Call object id
			args.SetValue(Keywords.Enum_CtiOs.S_OBJECTTYPE, (int) ClassID.eCallClassId);

			// The unique object ID is read from this call's own properties. It is present only if
			// an earlier argument set passed through SetCallProperties with that key, or if some
			// other part of the program stored it.
			string uniqueID;
			if(!GetValueString(Keywords.Enum_CtiOs.S_UNIQUEOBJECTID, out uniqueID))
			{
				LOGBYID(TraceLevel.CRIT, "MakeRequest, ERROR: Could not get Unique Object ID");
				// The request is not sent. args already carries S_OBJECTTYPE by this point, so the
				// caller sees that key even on failure.
				return CilError.E_CTIOS_INVALID_PROPERTY;
			}
			// Copies this call's ID into the outgoing arguments so the request is tied to this
			// object, overwriting any S_UNIQUEOBJECTID the caller put there.
			args.SetValue(Keywords.Enum_CtiOs.S_UNIQUEOBJECTID, uniqueID);

			if(ISENABLED(TraceLevel.HI)) LOGBYID(TraceLevel.HI, "MakeRequest: " + args);

			// CIL_OK below means only that the arguments were passed to the session. Nothing from
			// the session call is examined.
			m_session.MakeRequest(requestID, args);
			return CilError.CIL_OK;
		}		// MakeRequest

		/// <summary>
		/// Re-raises an event through the session to listeners. A null args or null session is
		/// logged at CRIT and the event is dropped, with no error returned or reported, so callers
		/// cannot tell the event went nowhere.
		/// </summary>
		protected internal virtual void FireEvent(EventType eventType, EventID eventCode, Arguments args)
		{
			LOGBYID(TraceLevel.EVT_AVG, "FireEvent( Event: " + eventCode + " EventType: " + eventType + " )");
			// Trace text is built only when AVG tracing is enabled, since concatenating args
			// renders the whole collection.
			if(ISENABLED(TraceLevel.AVG)) LOGBYID(TraceLevel.AVG, "FireEvent: " + args);
			if(args == null)
				LOGBYID(TraceLevel.CRIT, "FireEvent, ERROR: Argument \"args\" is null");
			else
			{
				if(m_session == null)
					LOGBYID(TraceLevel.CRIT, "FireEvent, ERROR: session reference is null");
				else
					m_session.FireEvent(eventType, eventCode, args);
			}
		}		// FireEvent

		//-------------------------------------
		// interface methods
		//-------------------------------------
		public virtual CilError Answer(Arguments args)
		{
			// Every request method below follows this shape: reject null args with a WARN trace,
			// trace the request, call MakeRequest with its own request ID, and report the result.
			// Only the request ID differs.
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Answer, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			// The request is traced at EVT_HI, with its parameters at EVT_HI_PARM, before it is
			// sent, so it appears in the trace even when MakeRequest later fails.
			TraceObjectEventArgs(EventID.eAnswerCallRequest, args, "Answer", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eAnswerCallRequest, args);

			// Returns whatever ReportError yields for err. Clear, ClearConnection and SetCallData
			// instead report and then return err itself.
			return ReportError(err);
		}		// Answer

		/// <summary>
		/// Sends eClearCallRequest. It reports the error and returns err directly rather than the
		/// value of ReportError.
		/// </summary>
		public virtual CilError Clear(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Clear, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eClearCallRequest, args, "Clear", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eClearCallRequest, args);

			ReportError(err);
			return err;
		}		// Clear

		/// <summary>
		/// Sends eClearConnectionRequest and, like Clear, returns err unchanged after reporting it.
		/// </summary>
		public virtual CilError ClearConnection(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "ClearConnection, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eClearConnectionRequest, args, "ClearConnection", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eClearConnectionRequest, args);

			ReportError(err);
			return err;
		}		// ClearConnection

		/// <summary>
		/// Sends eHoldCallRequest. This object's properties change only when the later held event
		/// or confirmation is merged through OnEvent.
		/// </summary>
		public virtual CilError Hold(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Hold, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eHoldCallRequest, args, "Hold", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eHoldCallRequest, args);

			return ReportError(err);
		}		// Hold

		public virtual CilError Retrieve(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Retrieve, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eRetrieveCallRequest, args, "Retrieve", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eRetrieveCallRequest, args);

			return ReportError(err);
		}		// Retrieve

		/// <summary>
		/// Builds a fresh collection with the keys CallVariable1 through CallVariable10, plus
		/// S_CALLDATA when this call holds it. Because absent variables get a placeholder, the
		/// result always contains those ten variable keys.
		/// </summary>
		public virtual Arguments GetCallData()
		{
			LOGBYID(TraceLevel.EVT_HI, "GetCallData()");

			Arguments args = new Arguments();
			if(args == null)
			{
				LOGBYID(TraceLevel.CRIT, "GetCallData, Failed to create Arguments object");
				return null;
			}

			// i runs 0 to 9 and the key uses i + 1, so the first pass reads CallVariable1 and the
			// last reads CallVariable10.
			for(int i = 0; i < 10; i++)
			{
				string tmp = "CallVariable" + Convert.ToString(i + 1);

				Arg arg;
				// Reads the stored Arg as it is, without converting it to a string, so each
				// variable keeps whatever type it was stored with.
				bool ok = GetValue(tmp, out arg);
				if(ok)
					args.SetValue(tmp, arg);
				else
					args.SetValue(tmp, " ");
			}
			Arg callData;
			bool hasCallData = GetValue(Keywords.Enum_CtiOs.S_CALLDATA, out callData);
			// Call data is copied only when present. Unlike the variables, it is left out rather
			// than filled with a placeholder.
			if(hasCallData)
				args.SetValue(Keywords.Enum_CtiOs.S_CALLDATA, callData);
			return args;
		}		// GetCallData

		/// <summary>
		/// Collects, as strings, the reserved fields 2 and 1, CallVariable1 through 5 and the
		/// wrap-up reason, adding each only when it can be read as a string. It returns null rather
		/// than an empty collection when none of them can be read.
		/// </summary>
		public virtual Arguments GetCallContext()
		{
			LOGBYID(TraceLevel.EVT_HI, "GetCallContext()");

			Arguments args = new Arguments();
			if(args == null)
			{
				LOGBYID(TraceLevel.CRIT, "GetCallContext, Failed to create Arguments object");
				return null;
			}

			string str_reserved2;
			bool ok1 = GetValueString(Keywords.Enum_CtiOs.S_CALLSRESERVED2, out str_reserved2);
			if(ok1) args.SetValue(Keywords.Enum_CtiOs.S_CALLSRESERVED2, str_reserved2);

			string str_reserved1;
			bool ok2 = GetValueString(Keywords.Enum_CtiOs.S_CALLSRESERVED1, out str_reserved1);
			if(ok2) args.SetValue(Keywords.Enum_CtiOs.S_CALLSRESERVED1, str_reserved1);

			string str_variable1;
			bool ok3 = GetValueString(Keywords.Enum_CtiOs.S_CALLVARIABLE1, out str_variable1);
			if(ok3) args.SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE1, str_variable1);

			string str_variable2;
			bool ok4 = GetValueString(Keywords.Enum_CtiOs.S_CALLVARIABLE2, out str_variable2);
			if(ok4) args.SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE2, str_variable2);

			string str_variable3;
			bool ok5 = GetValueString(Keywords.Enum_CtiOs.S_CALLVARIABLE3, out str_variable3);
			if(ok5) args.SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE3, str_variable3);

			string str_variable4;
			bool ok6 = GetValueString(Keywords.Enum_CtiOs.S_CALLVARIABLE4, out str_variable4);
			if(ok6) args.SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE4, str_variable4);

			string str_variable5;
			bool ok7 = GetValueString(Keywords.Enum_CtiOs.S_CALLVARIABLE5, out str_variable5);
			if(ok7) args.SetValue(Keywords.Enum_CtiOs.S_CALLVARIABLE5, str_variable5);

			string str_wrapupReason;
			bool ok8 = GetValueString(Keywords.Enum_CtiOs.S_WRAPUPREASON, out str_wrapupReason);
			if(ok8) args.SetValue(Keywords.Enum_CtiOs.S_WRAPUPREASON, str_wrapupReason);

			// An empty collection becomes null, so callers must check for null before using the
			// result.
			if(args.NumElements() <= 0) // nothing to send back
				args = null;

			return args;
		}		// GetCallContext

		/// <summary>
		/// Sends eSetCallDataRequest but does not write the new values into this object. Local
		/// properties change only when a later event is merged through SetCallProperties.
		/// </summary>
		public virtual CilError SetCallData(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "SetCallData, Arguments object is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eSetCallDataRequest, args, "SetCallData", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eSetCallDataRequest, args);

			ReportError(err);
			return err;
		}		// SetCallData

		/// <summary>
		/// Sends eDeflectCallRequest using the same pattern as Answer.
		/// </summary>
		public virtual CilError Deflect(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Deflect, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eDeflectCallRequest, args, "Deflect", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eDeflectCallRequest, args);

			return ReportError(err);
		}		// Deflect

		/// <summary>
		/// Sends eAlternateCallRequest.
		/// </summary>
		public virtual CilError Alternate(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Alternate, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eAlternateCallRequest, args, "Alternate", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eAlternateCallRequest, args);

			return ReportError(err);
		}		// Alternate

		/// <summary>
		/// Sends eReconnectCallRequest.
		/// </summary>
		public virtual CilError Reconnect(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Reconnect, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eReconnectCallRequest, args, "Reconnect", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eReconnectCallRequest, args);

			return ReportError(err);
		}		// Reconnect

		/// <summary>
		/// err starts as CIL_OK but is always overwritten by MakeRequest before it is returned.
		/// </summary>
		public virtual CilError MakeConsultCall(Arguments args)
		{
			CilError err = CilError.CIL_OK;

			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "MakeConsultCall, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			string Enterprise;
			// Reads CallVariable4 from the caller's arguments, not from this call's properties. It
			// is used only to label the trace line and is sent unchanged with the rest of args.
			bool ok = args.GetValueString(Keywords.Enum_CtiOs.S_CALLVARIABLE4, out Enterprise);
			if(ok)
				TraceObjectEventArgs(EventID.eConsultationCallRequest, args, "MakeConsultCall( " + Enterprise + " )", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			else
				TraceObjectEventArgs(EventID.eConsultationCallRequest, args, "MakeConsultCall", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);


			err = MakeRequest((int) EventID.eConsultationCallRequest, args);

			return ReportError(err);
		}		// MakeConsultCall

		/// <summary>
		/// Sends eTransferCallRequest.
		/// </summary>
		public virtual CilError Transfer(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Transfer, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eTransferCallRequest, args, "Transfer", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eTransferCallRequest, args);

			return ReportError(err);
		}		// Transfer

		/// <summary>
		/// Sends eConferenceCallRequest.
		/// </summary>
		public virtual CilError Conference(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Conference, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eConferenceCallRequest, args, "Conference", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eConferenceCallRequest, args);

			return ReportError(err);
		}		// Conference

		/// <summary>
		/// Sends eSingleStepTransferRequest.
		/// </summary>
		public virtual CilError SingleStepTransfer(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "SingleStepTransfer, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eSingleStepTransferRequest, args, "SingleStepTransfer", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eSingleStepTransferRequest, args);

			return ReportError(err);
		}		// SingleStepTransfer

		/// <summary>
		/// Sends eSingleStepConferenceRequest.
		/// </summary>
		public virtual CilError SingleStepConference(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "SingleStepConference, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eSingleStepConferenceRequest, args, "SingleStepConference", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eSingleStepConferenceRequest, args);

			return ReportError(err);
		}		// SingleStepConference

		/// <summary>
		/// Sends eSnapshotCallRequest. The matching confirmation is one of the few that
		/// OnSnapshotCallConf merges into this call's properties.
		/// </summary>
		public virtual CilError Snapshot(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "Snapshot, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eSnapshotCallRequest, args, "Snapshot", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eSnapshotCallRequest, args);

			return ReportError(err);
		}		// Snapshot

		/// <summary>
		/// Sends eSendDTMFRequest.
		/// </summary>
		public virtual CilError SendDTMFSignal(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "SendDTMFSignal, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eSendDTMFRequest, args, "SendDTMFSignal", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eSendDTMFRequest, args);

			return ReportError(err);
		}		// SendDTMFSignal

		/// <summary>
		/// Sends eStartRecordingRequest. Its confirmation, eCallStartRecordingConf, is merged into
		/// properties before it is raised.
		/// </summary>
		public virtual CilError StartRecord(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "StartRecord, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eStartRecordingRequest, args, "StartRecord", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eStartRecordingRequest, args);

			return ReportError(err);
		}		// StartRecord

		/// <summary>
		/// Sends eStopRecordingRequest.
		/// </summary>
		public virtual CilError StopRecord(Arguments args)
		{
			if(args == null)
			{
				LOGBYID(TraceLevel.WARN, "StopRecord, Argument \"args\" is null.");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			TraceObjectEventArgs(EventID.eStopRecordingRequest, args, "StopRecord", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);
			CilError err = MakeRequest((int) EventID.eStopRecordingRequest, args);

			return ReportError(err);
		}		// StopRecord

		/// <summary>
		/// Entry point for session events addressed to this call. A null eventArgs is reported as
		/// CIL_FAIL and dropped. An unknown event ID reports E_CTIOS_INVALID_EVENTID. Each handled
		/// event reports CIL_OK here, while the handler reports its own failures.
		/// </summary>
		protected internal override void OnEvent(Object sender, EventPublisher.EventPublisherEventArgs eventArgs)
		{
			// test for NULL eventArgs
			if(eventArgs == null)
			{
				LOGBYID(TraceLevel.HI, "OnEvent<Call object>: Event came with NO Data, will NOT be processed.");
				ReportError(CilError.CIL_FAIL);
				return;
			}

			LOGBYID(TraceLevel.METHOD_AVG, "OnEvent(\"" + (EventID) eventArgs.iEventID + ")");

			// A missing payload is replaced on the eventArgs object itself, so every handler gets
			// a non-null args. An empty set merges nothing and still lets the handler raise its
			// event.
			if(eventArgs.rArgs == null)
			{
				eventArgs.rArgs = new Arguments();
				if(eventArgs.rArgs == null)
				{
					LOGBYID(TraceLevel.HI, "OnEvent, Failed to create Arguments object");
					ReportError((int) CilError.E_CTIOS_ARGUMENT_ALLOCATION_FAILED);
					return;
				}
			}

			if(ISENABLED(TraceLevel.AVG))
				LOGBYID(TraceLevel.AVG, "OnEvent," + eventArgs.rArgs.DumpArgs());

			CilError err = CilError.CIL_OK;

			switch((EventID) eventArgs.iEventID)
			{
				
				// Button enablement changes are the only case raised under eButtonEnablementEvent
				// rather than eCallEvent.
				case EventID.eButtonEnablementMaskChange :
					OnCallButtonEnablementMaskChange(eventArgs.rArgs);
					break;
				// The call-state events from here through eCallDequeuedEvent merge their arguments
				// into this call and can be raised as monitored variants.
				case EventID.eCallDeliveredEvent:
					OnCallDeliveredEvent(eventArgs.rArgs);
					break;

				case EventID.eCallEstablishedEvent:
					OnCallEstablishedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallHeldEvent:
					OnCallHeldEvent(eventArgs.rArgs);
					break;

				case EventID.eCallRetrievedEvent:
					OnCallRetrievedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallClearedEvent:
					OnCallClearedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallConnectionClearedEvent:
					OnCallConnectionClearedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallOriginatedEvent:
					OnCallOriginatedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallFailedEvent:
					OnCallFailedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallConferencedEvent:
					OnCallConferencedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallTransferredEvent:
					OnCallTransferredEvent(eventArgs.rArgs);
					break;

				case EventID.eCallDivertedEvent:
					OnCallDivertedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallServiceInitiatedEvent:
					OnCallServiceInitiatedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallQueuedEvent:
					OnCallQueuedEvent(eventArgs.rArgs);
					break;

				case EventID.eCallBeginEvent:
					OnCallBeginEvent(eventArgs.rArgs);
					break;

				case EventID.eCallEndEvent:
					OnCallEndEvent(eventArgs.rArgs);
					break;

				case EventID.eCallDataUpdateEvent:
					OnCallDataUpdateEvent(eventArgs.rArgs);
					break;

				case EventID.eCallReachedNetworkEvent:
					OnCallReachedNetworkEvent(eventArgs.rArgs);
					break;
				case EventID.eCallDequeuedEvent:
					OnCallDequeuedEvent(eventArgs.rArgs);
					break;
				// The recording confirmations merge their arguments like the state events but are
				// never raised as monitored variants.
				case EventID.eCallStartRecordingConf:
					OnCallStartRecordingConf(eventArgs.rArgs);
					break;
				case EventID.eCallStopRecordingConf:
					OnCallStopRecordingConf(eventArgs.rArgs);
					break;
				// Failure, request-confirmation, DTMF and RTP cases from here on skip the merge
				// and only mark S_STATE_CHANGED before raising.
				case EventID.eControlFailureConf:
					OnControlFailureConf(eventArgs.rArgs);
					break;
				case EventID.eFailureConf:
					OnFailureConf(eventArgs.rArgs);
					break;
				case EventID.eAlternateCallConf:
					OnAlternateCallConf(eventArgs.rArgs);
					break;

				case EventID.eAnswerCallConf:
					OnAnswerCallConf(eventArgs.rArgs);
					break;

				case EventID.eClearCallConf:
					OnClearCallConf(eventArgs.rArgs);
					break;

				case EventID.eClearConnectionConf:
					OnClearConnectionConf(eventArgs.rArgs);
					break;

				case EventID.eConferenceCallConf:
					OnConferenceCallConf(eventArgs.rArgs);
					break;

				case EventID.eConsultationCallConf:
					OnConsultationCallConf(eventArgs.rArgs);
					break;

				case EventID.eDeflectCallConf:
					OnDeflectCallConf(eventArgs.rArgs);
					break;

				case EventID.eHoldCallConf:
					OnHoldCallConf(eventArgs.rArgs);
					break;

				case EventID.eReconnectCallConf:
					OnReconnectCallConf(eventArgs.rArgs);
					break;

				case EventID.eRetrieveCallConf:
					OnRetrieveCallConf(eventArgs.rArgs);
					break;

				case EventID.eTransferCallConf:
					OnTransferCallConf(eventArgs.rArgs);
					break;

				// The snapshot confirmation is the exception among confirmations: its handler
				// merges the returned call state.
				case EventID.eSnapshotCallConf:
					OnSnapshotCallConf(eventArgs.rArgs);
					break;
				case EventID.eSendDTMFConf:
					OnSendDTMFSignalConf(eventArgs.rArgs);
					break;
				case EventID.eRTPStartedEvent:
					OnCallRTPStartedEvent(eventArgs.rArgs);
					break;
				case EventID.eRTPStoppedEvent:
					OnCallRTPStoppedEvent(eventArgs.rArgs);
					break;
				// An unrecognized ID is not passed to any handler and is not raised to listeners.
				default:
					err = CilError.E_CTIOS_INVALID_EVENTID;
					break;
			}
			// Reports err for every routed event, including CIL_OK when the event was handled.
			ReportError(err);
		}		// OnEvent

		/// <summary>
		/// Raises the event only when the merge succeeds. Unlike the call-state handlers, it passes
		/// err to ReportError on success as well as on failure.
		/// </summary>
		protected internal virtual void OnCallButtonEnablementMaskChange(Arguments args)
		{
			TraceObjectEventArgs(EventID.eButtonEnablementMaskChange, args, "OnCallButtonEnablementMaskChange", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(CtiOsBase.CIL_SUCCESS(err))
				FireEvent(EventType.eButtonEnablementEvent, EventID.eButtonEnablementMaskChange, args);
			ReportError(err);
		}		// OnCallButtonEnablementMaskChange

		/// <summary>
		/// Merges first so listeners see the updated properties when the event is raised. A failed
		/// merge is reported and nothing is raised, and the properties applied before the failing
		/// key stay in place.
		/// </summary>
		protected internal virtual void OnCallDeliveredEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallDeliveredEvent, args, "OnCallDeliveredEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			// Reads the flag from the incoming event arguments. If the key is absent or cannot be
			// read as a bool, ok is false and the plain event is raised.
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			// For example, S_ISMONITORCALL = true raises eMonitoredCallDeliveredEvent, while false
			// or a missing key raises eCallDeliveredEvent. Both are raised with the same args
			// under eCallEvent.
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallDeliveredEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallDeliveredEvent, args);
		}		// OnCallDeliveredEvent

		/// <summary>
		/// Uses the same merge-then-raise logic as OnCallDeliveredEvent, choosing between
		/// eMonitoredCallEstablishedEvent and eCallEstablishedEvent.
		/// </summary>
		protected internal virtual void OnCallEstablishedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallEstablishedEvent, args, "OnCallEstablishedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallEstablishedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallEstablishedEvent, args);
		}		// OnCallEstablishedEvent

		/// <summary>
		/// A held event updates the stored properties from its arguments before listeners are told,
		/// so a listener reading this call sees the values the event carried.
		/// </summary>
		protected internal virtual void OnCallHeldEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallHeldEvent, args, "OnCallHeldEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallHeldEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallHeldEvent, args);
		}		// OnCallHeldEvent

		/// <summary>
		/// Mirrors the held handler, choosing eMonitoredCallRetrievedEvent when the monitor flag is
		/// true.
		/// </summary>
		protected internal virtual void OnCallRetrievedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallRetrievedEvent, args, "OnCallRetrievedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallRetrievedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallRetrievedEvent, args);
		}		// OnCallRetrievedEvent

		/// <summary>
		/// The merge still runs when the call is cleared, so the object keeps the final values from
		/// the event. Nothing here removes the object or resets its properties.
		/// </summary>
		protected internal virtual void OnCallClearedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallClearedEvent, args, "OnCallClearedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallClearedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallClearedEvent, args);
		}		// OnCallClearedEvent

		/// <summary>
		/// Same pattern, raising eMonitoredCallConnectionClearedEvent or
		/// eCallConnectionClearedEvent.
		/// </summary>
		protected internal virtual void OnCallConnectionClearedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallConnectionClearedEvent, args, "OnCallConnectionClearedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallConnectionClearedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallConnectionClearedEvent, args);
		}		// OnCallConnectionClearedEvent

		/// <summary>
		/// Same pattern for call origination.
		/// </summary>
		protected internal virtual void OnCallOriginatedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallOriginatedEvent, args, "OnCallOriginatedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallOriginatedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallOriginatedEvent, args);
		}		// OnCallOriginatedEvent

		/// <summary>
		/// A call failure is still merged and raised as a normal call-state event, not routed
		/// through the failure-confirmation handlers.
		/// </summary>
		protected internal virtual void OnCallFailedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallFailedEvent, args, "OnCallFailedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallFailedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallFailedEvent, args);
		}		// onCallFailedEvent

		/// <summary>
		/// Same pattern. The conferenced event's arguments overwrite matching stored keys one by
		/// one.
		/// </summary>
		protected internal virtual void OnCallConferencedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallConferencedEvent, args, "OnCallConferencedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallConferencedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallConferencedEvent, args);
		}		// OnCallConferencedEvent

		/// <summary>
		/// Same pattern for transfers.
		/// </summary>
		protected internal virtual void OnCallTransferredEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallTransferredEvent, args, "OnCallTransferredEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallTransferredEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallTransferredEvent, args);
		}		// OnCallTransferredEvent

		/// <summary>
		/// Same pattern for diverted calls.
		/// </summary>
		protected internal virtual void OnCallDivertedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallDivertedEvent, args, "OnCallDivertedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallDivertedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallDivertedEvent, args);
		}		// OnCallDivertedEvent

		/// <summary>
		/// Same pattern for service-initiated events.
		/// </summary>
		protected internal virtual void OnCallServiceInitiatedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallServiceInitiatedEvent, args, "OnCallServiceInitiatedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallServiceInitiatedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallServiceInitiatedEvent, args);
		}		// OnCallServiceInitiatedEvent

		/// <summary>
		/// Same pattern for queued calls.
		/// </summary>
		protected internal virtual void OnCallQueuedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallQueuedEvent, args, "OnCallQueuedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallQueuedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallQueuedEvent, args);
		}		// OnCallQueuedEvent

		/// <summary>
		/// Call begin events also pass through SetCallProperties, so an S_UNIQUEOBJECTID they carry
		/// becomes this call's ID through SetUniqueObjectID.
		/// </summary>
		protected internal virtual void OnCallBeginEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallBeginEvent, args, "OnCallBeginEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallBeginEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallBeginEvent, args);
		}		// OnCallBeginEvent

		/// <summary>
		/// Call end events merge and raise like the others. They do not clear m_session or any
		/// stored property.
		/// </summary>
		protected internal virtual void OnCallEndEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallEndEvent, args, "OnCallEndEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallEndEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallEndEvent, args);
		}		// OnCallEndEvent

		/// <summary>
		/// Call data updates merge their arguments here, which is how values sent with SetCallData
		/// can come back into this object.
		/// </summary>
		protected internal virtual void OnCallDataUpdateEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallDataUpdateEvent, args, "OnCallDataUpdateEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallDataUpdateEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallDataUpdateEvent, args);
		}		// OnCallDataUpdateEvent

		/// <summary>
		/// Same pattern for calls reaching the network.
		/// </summary>
		protected internal virtual void OnCallReachedNetworkEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallReachedNetworkEvent, args, "OnCallReachedNetworkEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallReachedNetworkEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallReachedNetworkEvent, args);
		}		// OnCallReachedNetworkEvent

		/// <summary>
		/// Same pattern for dequeued calls.
		/// </summary>
		protected internal virtual void OnCallDequeuedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallDequeuedEvent, args, "OnCallDequeuedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(!CtiOsBase.CIL_SUCCESS(err))
			{
				ReportError(err);
				return;
			}

			bool bValue;
			bool ok = args.GetValueBool(Keywords.Enum_CtiOs.S_ISMONITORCALL, out bValue);
			if(ok && bValue != false)
				FireEvent(EventType.eCallEvent, EventID.eMonitoredCallDequeuedEvent, args);
			else
				FireEvent(EventType.eCallEvent, EventID.eCallDequeuedEvent, args);
		}		// OnCallDequeuedEvent

		/// <summary>
		/// Merges the snapshot's arguments before raising eSnapshotCallConf, and reports err
		/// whether or not the merge succeeded.
		/// </summary>
		protected internal virtual void OnSnapshotCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eSnapshotCallConf, args, "OnSnapshotCallConf", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(CtiOsBase.CIL_SUCCESS(err))
				FireEvent(EventType.eCallEvent, EventID.eSnapshotCallConf, args);
			ReportError(err);
		}		// OnSnapshotCallConf

		/// <summary>
		/// Merges and raises only on success. The merge result is then reported in either case.
		/// </summary>
		protected internal virtual void OnCallStartRecordingConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallStartRecordingConf, args, "OnCallStartRecordingConf", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(CtiOsBase.CIL_SUCCESS(err))
				FireEvent(EventType.eCallEvent, EventID.eCallStartRecordingConf, args);
			ReportError(err);
		}		// OnCallStartRecordingConf

		/// <summary>
		/// Same as the start-recording confirmation, for eCallStopRecordingConf.
		/// </summary>
		protected internal virtual void OnCallStopRecordingConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eCallStopRecordingConf, args, "OnCallStopRecordingConf", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			CilError err = SetCallProperties(args);
			if(CtiOsBase.CIL_SUCCESS(err))
				FireEvent(EventType.eCallEvent, EventID.eCallStopRecordingConf, args);
			ReportError(err);
		}		// OnCallStopRecordingConf

		/// <summary>
		/// Traced at CRIT, with parameters at WARN, unlike the other confirmations. Nothing is
		/// merged into the properties, and the event is raised unconditionally.
		/// </summary>
		protected internal virtual void OnControlFailureConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eControlFailureConf, args, "OnControlFailureConf", TraceLevel.CRIT, TraceLevel.WARN);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			// The flag was written into the same args object listeners receive, so they see
			// S_STATE_CHANGED set to 1.
			FireEvent(EventType.eCallEvent, EventID.eControlFailureConf, args);
		}		// OnControlFailureConf

		/// <summary>
		/// Handles general failures the same way as control failures: no merge, flag set, then
		/// raised.
		/// </summary>
		protected internal virtual void OnFailureConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eFailureConf, args, "OnFailureConf", TraceLevel.CRIT, TraceLevel.WARN);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eFailureConf, args);
		}		// OnFailureConf

		/// <summary>
		/// Request confirmations from here on leave this call's properties untouched. Only the
		/// S_STATE_CHANGED flag is added before raising.
		/// </summary>
		protected internal virtual void OnAlternateCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eAlternateCallConf, args, "OnAlternateCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eAlternateCallConf, args);
		}		// OnAlternateCallConf

		/// <summary>
		/// The answer confirmation is raised with the flag set. The call's stored state changes
		/// only through a later call-state event.
		/// </summary>
		protected internal virtual void OnAnswerCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eAnswerCallConf, args, "OnAnswerCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eAnswerCallConf, args);
		}		// OnAnswerCallConf

		/// <summary>
		/// Same flag-and-raise handling for the clear-call confirmation.
		/// </summary>
		protected internal virtual void OnClearCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eClearCallConf, args, "OnClearCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eClearCallConf, args);
		}		// OnClearCallConf

		/// <summary>
		/// Same handling for the clear-connection confirmation.
		/// </summary>
		protected internal virtual void OnClearConnectionConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eClearConnectionConf, args, "OnClearConnectionConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eClearConnectionConf, args);
		}		// OnClearConnectionConf

		/// <summary>
		/// Same handling for the conference confirmation.
		/// </summary>
		protected internal virtual void OnConferenceCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eConferenceCallConf, args, "OnConferenceCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eConferenceCallConf, args);
		}		// OnConferenceCallConf

		/// <summary>
		/// Same handling for the consultation call confirmation.
		/// </summary>
		protected internal virtual void OnConsultationCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eConsultationCallConf, args, "OnConsultationCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eConsultationCallConf, args);
		}		// OnConsultationCallConf

		/// <summary>
		/// Same handling for the deflect confirmation.
		/// </summary>
		protected internal virtual void OnDeflectCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eDeflectCallConf, args, "OnDeflectCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eDeflectCallConf, args);
		}		// OnDeflectCallConf

		/// <summary>
		/// Same handling for the hold confirmation.
		/// </summary>
		protected internal virtual void OnHoldCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eHoldCallConf, args, "OnHoldCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eHoldCallConf, args);
		}		// OnHoldCallConf

		/// <summary>
		/// Same handling for the reconnect confirmation.
		/// </summary>
		protected internal virtual void OnReconnectCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eReconnectCallConf, args, "OnReconnectCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eReconnectCallConf, args);
		}		// OnReconnectCallConf

		/// <summary>
		/// Same handling for the retrieve confirmation.
		/// </summary>
		protected internal virtual void OnRetrieveCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eRetrieveCallConf, args, "OnRetrieveCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eRetrieveCallConf, args);
		}		// OnRetrieveCallConf

		/// <summary>
		/// Same handling for the transfer confirmation.
		/// </summary>
		protected internal virtual void OnTransferCallConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eTransferCallConf, args, "OnTransferCallConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eTransferCallConf, args);
		}		// OnTransferCallConf

		/// <summary>
		/// The DTMF confirmation arrives as eSendDTMFConf and is raised under that same ID.
		/// </summary>
		protected internal virtual void OnSendDTMFSignalConf(Arguments args)
		{
			TraceObjectEventArgs(EventID.eSendDTMFConf, args, "OnSendDTMFSignalConf", TraceLevel.EVT_AVG, TraceLevel.EVT_AVG_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eSendDTMFConf, args);
		}		// OnSendDTMFSignalConf

		/// <summary>
		/// RTP events are not confirmations, yet like them they skip the property merge. They only
		/// set the flag and are raised as call events.
		/// </summary>
		protected internal virtual void OnCallRTPStartedEvent(Arguments args)
		{

			TraceObjectEventArgs(EventID.eRTPStartedEvent, args, "OnCallRTPStartedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eRTPStartedEvent, args);
		}		// OnCallRTPStartedEvent

		/// <summary>
		/// Same handling for RTP stopped.
		/// </summary>
		protected internal virtual void OnCallRTPStoppedEvent(Arguments args)
		{
			TraceObjectEventArgs(EventID.eRTPStoppedEvent, args, "OnCallRTPStoppedEvent", TraceLevel.EVT_HI, TraceLevel.EVT_HI_PARM);

			// let the user of CIL know that cpStateChanged will most likely be soon following
			args.SetValue(Keywords.Enum_CtiOs.S_STATE_CHANGED, 1);

			FireEvent(EventType.eCallEvent, EventID.eRTPStoppedEvent, args);
		}		// OnCallRTPStoppedEvent

		//-------------------------------------
		// helper methods
		//-------------------------------------
		private CilError SetCallProperties(Arguments args)
		{
			// Null arguments return E_CTIOS_INVALID_ARGUMENT before anything is logged or changed.
			if(args == null)
			{
				LOGBYID(TraceLevel.CRIT, "SetCallProperties, Argument \"args\" is null");
				return CilError.E_CTIOS_INVALID_ARGUMENT;
			}

			LOGBYID(TraceLevel.METHOD_AVG, "SetCallProperties()");
			if(ISENABLED(TraceLevel.METHOD_LOW)) LOGBYID(TraceLevel.METHOD_LOW, "SetCallProperties, " + args);


			bool keyok; bool elemok;
			// Element indices are 1-based and inclusive of NumElements. For example, with three
			// elements the loop reads indices 1, 2 and 3.
			for(int i = 1; i <= args.NumElements(); i++)
			{
				string key;
				keyok = args.GetElementKey(i, out key);
				Arg arg;
				elemok = args.GetElement(i, out arg);
				// An element whose key or value cannot be read is skipped silently, and the loop
				// continues.
				if(keyok)
				{
					if(elemok)
					{
						// The unique-ID key is matched ignoring case, so a differently cased
						// spelling still updates the object's ID.
						if(string.Compare(key, Keywords.String_CtiOs.S_UNIQUEOBJECTID, true) == 0)
						{
							string uniqueID;
							// If the ID cannot be read as a string, only a CRIT log results. The
							// raw value is still stored by SetValue below.
							if(arg.GetValueString(out uniqueID))
								SetUniqueObjectID(uniqueID);
							else
								LOGBYID(TraceLevel.CRIT, "SetCallProperties, Unexpected error obtaining unique object ID");
						}
						// Incoming keys become property names as they stand, so any key is
						// accepted. The first rejected key ends the merge: for keys A, B and C
						// where B fails, A stays stored and C is never applied.
						if(!SetValue(key, arg))
							return CilError.E_CTIOS_INVALID_PROPERTY;
					}
				}
			}
			// Also returned for an empty argument set, in which case nothing is changed.
			return CilError.CIL_OK;
		}		// SetCallProperties
	}
}
