/*
 * Connects one session to a CTI OS server and logs one agent into it, with OnEvent receiving the
 * session's events as its registered listener. ConnectSession builds the connection arguments and
 * subscribes two local handlers. It then blocks on a manual-reset handle until OnEvent relays a
 * connection or failure event through OnSessionConnection or OnSessionConnectionFailure, or until
 * Timeout passes. LoginAgent hands an Agent to the kept session, and OnEvent calls Login on that
 * agent when an agent-mode event arrives, then records the device ID. Dispose disconnects the kept
 * session and stops listening to it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Calranex.CtiOs.Cil;
using static Calranex.CtiOs.Cil.EventPublisher;
using Calranex.CtiOs.Util.Keywords;

namespace MultiplyCtiosSessionTest
{
    class CtiosConnector : IGenericEvents, IDisposable
    {
        /// <summary>
        /// Milliseconds ConnectSession waits for an outcome; a connection that arrives later still
        /// counts as a failure, because the handlers are already removed.
        /// </summary>
        private const int Timeout = 15000;

        // Метод обработчика события
        public delegate void EventHandler(Object sender, EventPublisherEventArgs eventArgs);

        // Событие, ля которого можно назначать обработчики подключения/отключения
        public event EventHandler OnSessionConnection;
        public event EventHandler OnSessionConnectionFailure;

        // Текстовые ID для отладки
        public string Id = "-1";
        /// <summary>
        /// These are defaults; Program overwrites host, port, login, password, instrument and Id
        /// before connecting, while peripheralId keeps its default.
        /// </summary>
        public string host = "10.202.255.11";
        public string port = "42028";

        public string login = "AG2";
        public string password = "<agent2-password>";
        public string instrument = "9502";
        public string peripheralId = "5001";

        /// <summary>
        /// Stays empty until a login made in OnEvent succeeds, then holds the agent's instrument
        /// value.
        /// </summary>
        public string DeviceID = string.Empty;

        // Созданная сессия, сохраняется для будущего использования
        public CtiOsSession ConnectorSession = null;
        /// <summary>
        /// Set by LoginAgent and cleared by Dispose; OnEvent reads it to decide whether an
        /// agent-mode event can log in.
        /// </summary>
        public Agent ConnectorAgent = null;

        /// <summary>
        /// Returns true only when Connect returns CIL_OK and a connection event arrives within
        /// Timeout.
        /// </summary>
        public bool ConnectSession()
        {
            var ctiosHost = host;
            // The same host and port are given for both the A and B sides, so both point at one
            // server.
            var ctiosHostOut = host;
            var ctiosPort = port;
            var ctiosPortOut = port;
            // Empty, so TryParse fails below and no heartbeat interval is set.
            var ctiosHeartBeat = String.Empty;
            Arguments args = new Arguments();
            if (!String.IsNullOrEmpty(ctiosHost))
                args.SetValue(Enum_CtiOs.CTIOS_CTIOSHOST_A, ctiosHost);
            if (!String.IsNullOrEmpty(ctiosHostOut))
                args.SetValue(Enum_CtiOs.CTIOS_CTIOSHOST_B, ctiosHostOut);

            int portNumber;
            // A port that is not a number is skipped; for example, "abc" sets no
            // CTIOS_CTIOSPORT_A.
            if (Int32.TryParse(ctiosPort, out portNumber))
                args.SetValue(Enum_CtiOs.CTIOS_CTIOSPORT_A, portNumber);
            if (Int32.TryParse(ctiosPortOut, out portNumber))
                args.SetValue(Enum_CtiOs.CTIOS_CTIOSPORT_B, portNumber);

            int heartbeatInterval;
            if (Int32.TryParse(ctiosHeartBeat, out heartbeatInterval))
                args.SetValue(Enum_CtiOs.CTIOS_HEARTBEAT, heartbeatInterval);

            // Устанавливаем значения изначально как неудачные
            bool isSessionConnected = false;

            // Создаем ctiOsSession
            CtiOsSession ctiOsSession = new CtiOsSession();

            // Добавляем обработчик события на создание сессии
            ctiOsSession.AddEventListener(this, SubscriberList.eAllInOneList);

            // Задаем объект ожидания
            using var waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
            // The flag is written before Set, so once WaitOne returns, the main thread reads the
            // value the handler chose.
            EventHandler onConnectionHandler = delegate(object sender, EventPublisherEventArgs eventArgs)
            {
                isSessionConnected = true;
                waitHandle.Set();
            };
            // Subscribed before Connect, so an outcome raised while Connect runs is still caught.
            OnSessionConnection += onConnectionHandler;
            EventHandler connectionFailureHandler = delegate(object sender, EventPublisherEventArgs eventArgs)
            {
                int errorCode;
                eventArgs.rArgs.GetValueInt(Enum_CtiOs.CTIOS_REJECTIONCODE, out errorCode);
                // A plain connect-fail rejection does not end the wait, so the session can keep
                // trying until it connects, fails another way or Timeout passes.
                if (errorCode == CilConnection.eConnectFail)
                    return;
                isSessionConnected = false;
                waitHandle.Set();
            };
            OnSessionConnectionFailure += connectionFailureHandler;
            var result = ctiOsSession.Connect(args);
            // Without CIL_OK there is no wait and isSessionConnected stays false.
            if (result == CilError.CIL_OK)
                waitHandle.WaitOne(Timeout);
            // Removing the handlers stops later connection events on a kept session from calling
            // Set on the handle the using declaration disposes.
            OnSessionConnection -= onConnectionHandler;
            OnSessionConnectionFailure -= connectionFailureHandler;
            // Only a connected session is kept. On failure, the session is disconnected, so it
            // stops its connect attempts, and this object stops listening to it.
            if (isSessionConnected)
                ConnectorSession = ctiOsSession;
            else
            {
                ctiOsSession.Disconnect(new Arguments());
                ctiOsSession.RemoveEventListener(this, SubscriberList.eAllInOneList);
            }
            return isSessionConnected;
        }

        /// <summary>
        /// This needs ConnectSession to have succeeded first. ConnectorAgent is set before
        /// SetAgent, because the agent-mode event that logs it in may arrive before SetAgent returns.
        /// </summary>
        public bool LoginAgent()
        {
            // Without a connected session there is nothing to attach the agent to.
            if (ConnectorSession == null)
                return false;
            Agent target = new Agent();

            target.SetValue(Enum_CtiOs.CTIOS_AGENTID, login);
            target.SetValue(Enum_CtiOs.CTIOS_AGENTPASSWORD, password);
            target.SetValue(Enum_CtiOs.CTIOS_AGENTINSTRUMENT, instrument);
            target.SetValue(Enum_CtiOs.CTIOS_PERIPHERALID, peripheralId);

            ConnectorAgent = target;
            CilError status = ConnectorSession.SetAgent(target);
            if (status != CilError.CIL_OK)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keys are numbered from one, so for two IDs the arguments hold Event1 and Event2.
        /// ConnectorSession must already be set.
        /// </summary>
        private WaitObject CreateWaitEventsObject(List<EventID> eventIds)
        {
            var waitObjArg = new Arguments();
            for (var i = 0; i < eventIds.Count; i++)
            {
                waitObjArg.SetValue(string.Format("Event{0}", i + 1), (int)eventIds[i]);
            }

            return this.ConnectorSession.CreateWaitObject(waitObjArg);
        }

        private WaitObject CreateWaitEventsObject(EventID eventId)
        {
            return CreateWaitEventsObject(new List<EventID> { eventId });
        }

        /// <summary>
        /// Receives every event from the session, because it was registered with the all-in-one
        /// list. Heartbeats are dropped first, and events not listed below do nothing.
        /// </summary>
        public void OnEvent(object sender, EventPublisherEventArgs eventArgs)
        {
            if (eventArgs == null)
                return;

            var eventId = (EventID)eventArgs.iEventID;

            if (eventId == EventID.eOnHeartbeat)
                return;
            
            switch (eventId)
            {
                // OnSessionConnection has a subscriber only while ConnectSession is waiting, so
                // later connection events are just logged.
                case EventID.eOnConnection:
                    Console.WriteLine(@"Session connected. Login={0}", login);
                    if (OnSessionConnection != null)
                        OnSessionConnection(sender, eventArgs);
                    break;

                case EventID.eCallBeginEvent:
                    Console.WriteLine(@"Call begin. Id = {0}", Id);
                    break;

                case EventID.eOnConnectionFailure:
                    if (OnSessionConnectionFailure != null)
                        OnSessionConnectionFailure(sender, eventArgs);
                    break;

                // The agent logs in again on every local connection state change, using the same
                // fields as LoginAgent. Before LoginAgent has set the agent there is none to log in.
                case EventID.eSetAgentModeEvent:
                    if (ConnectorAgent == null)
                        return;
                    var loginArguments = new Arguments();
                    loginArguments.SetValue(Enum_CtiOs.CTIOS_AGENTID, login);
                    loginArguments.SetValue(Enum_CtiOs.CTIOS_AGENTPASSWORD, password);
                    loginArguments.SetValue(Enum_CtiOs.CTIOS_AGENTINSTRUMENT, instrument);
                    loginArguments.SetValue(Enum_CtiOs.CTIOS_PERIPHERALID, peripheralId);

                    // If the login fails, DeviceID keeps its previous value.
                    CilError status = ConnectorAgent.Login(loginArguments);
                    if (status != CilError.CIL_OK)
                    {
                        return;
                    }

                    string deviceId = null;
                    // The device ID is read back from the agent's instrument field after the
                    // login.
                    ConnectorAgent.GetValueString(Enum_CtiOs.CTIOS_AGENTINSTRUMENT, out deviceId);
                    DeviceID = deviceId;

                    return;
            }

        }

        /// <summary>
        /// Works only when a session was kept; because it nulls both fields, a second call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (ConnectorSession != null)
            {
                ConnectorSession.Disconnect(new Arguments());
                ConnectorSession.RemoveEventListener(this, SubscriberList.eAllInOneList);
                ConnectorSession = null;
                ConnectorAgent = null;
            }
        }
    }
}
