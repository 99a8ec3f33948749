/*
 * Routes session-level events to one CtiOsSession. OnEvent switches on the numeric event ID and
 * calls the matching handler on the session set through SetSession, passing the event's argument
 * bag through unchanged. SetSession and OnEvent lock on the same instance, so a session swap never
 * interleaves with a dispatch, and events for one manager are handled one after another.
 * SetSession has to run before the first listed event arrives, since dispatch calls straight
 * through m_Session.
 */
namespace Calranex.CtiOs.Cil
{
    using Calranex.CtiOs.Util;

    public class SessionManager : CtiOsObject
    {
        /// <summary>
        /// Shorthand trace levels: LOW for the constructor, AVG for the dispatch log line and WARN
        /// for unknown events.
        /// </summary>
        private static readonly TraceLevel LOW = TraceLevel.METHOD_LOW;
        private static readonly TraceLevel AVG = TraceLevel.METHOD_AVG;
        private static readonly TraceLevel WARN = TraceLevel.WARN;
        /// <summary>
        /// The target of every dispatched event; it is replaced only through SetSession, under the
        /// instance lock.
        /// </summary>
        private CtiOsSession m_Session = null;

        public SessionManager()
        {
            LOG(LOW, "SessionManager.SessionManager()");
        }

        public virtual void SetSession(CtiOsSession rSession)
        {
            // Holding the lock means a swap waits for any dispatch in progress to finish, and the
            // next event goes to the new session.
            lock (this)
            {
                m_Session = rSession;
            }
        }

        protected internal override void OnEvent(object sender, EventPublisher.EventPublisherEventArgs eventArgs)
        {
            // The lock stays held while the session's handler runs, so a slow handler also delays
            // SetSession and any other event sent to this manager.
            lock (this)
            {
                // An event with no payload at all is logged and reported as CIL_FAIL instead of
                // being dispatched.
                if (eventArgs == null)
                {
                    LOGBYID(TraceLevel.HI, "OnEvent<SessionManager object>: Event came with NO Data, will NOT be processed.");
                    ReportError((int) CilError.CIL_FAIL);
                    return;
                }
                LOG(AVG, "SessionManager::OnEvent( " + ((EventID) eventArgs.iEventID) + " )");
                // Each of the eighteen listed IDs maps to one session handler that receives the
                // event's rArgs, which may itself be null; the switch adds no checks of its own.
                switch (((EventID) eventArgs.iEventID))
                {
                    case EventID.eOnConnection:
                        m_Session.OnConnection(eventArgs.rArgs);
                        break;

                    case EventID.eOnConnectionClosed:
                        m_Session.OnConnectionClosed(eventArgs.rArgs);
                        break;

                    case EventID.eOnConnectionRejected:
                        m_Session.OnConnectionRejected(eventArgs.rArgs);
                        break;

                    case EventID.eOnConnectionFailure:
                        m_Session.OnConnectionFailure(eventArgs.rArgs);
                        break;

                    case EventID.eOnCILError:
                        m_Session.OnCILError(eventArgs.rArgs);
                        break;

                    case EventID.eOnHeartbeat:
                        m_Session.OnHeartbeat(eventArgs.rArgs);
                        break;

                    case EventID.eOnMissingHeartbeat:
                        m_Session.OnMissingHeartbeat(eventArgs.rArgs);
                        break;

                    case EventID.eOnMonitorModeEstablished:
                        m_Session.OnMonitorModeEstablished(eventArgs.rArgs);
                        break;

                    case EventID.eGlobalSettingsDownloadConf:
                        m_Session.OnGlobalSettingsDownloadConf(eventArgs.rArgs);
                        break;

                    case EventID.eSnapshotDeviceConf:
                        m_Session.OnSnapshotDeviceConf(eventArgs.rArgs);
                        break;

                    case EventID.eCTIOSFailureEvent:
                        m_Session.OnCtiOsFailure(eventArgs.rArgs);
                        break;

                    case EventID.eCallTranslationRouteEvent:
                        m_Session.OnTranslationRoute(eventArgs.rArgs);
                        break;

                    case EventID.eAgentPrecallEvent:
                        m_Session.OnAgentPrecallEvent(eventArgs.rArgs);
                        break;

                    case EventID.eAgentPrecallAbortEvent:
                        m_Session.OnAgentPrecallAbortEvent(eventArgs.rArgs);
                        break;

                    case EventID.eMonitoredAgentPrecallEvent:
                        m_Session.OnMonitoredAgentPrecallEvent(eventArgs.rArgs);
                        break;

                    case EventID.eMonitoredAgentPrecallAbortEvent:
                        m_Session.OnMonitoredAgentPrecallAbortEvent(eventArgs.rArgs);
                        break;

                    case EventID.eLogToServerConf:
                        m_Session.OnLogToServerConf(eventArgs.rArgs);
                        break;

                    case EventID.eIdentifyClientConf:
                        m_Session.OnIdentifyClientConf(eventArgs.rArgs);
                        break;

                    // Unlisted IDs are only logged at WARN; unlike the null case, no error is
                    // reported.
                    default:
                        LOG(WARN, "SessionManager.OnEvent: event not found.");
                        break;
                }
            }
        }
    }
}
