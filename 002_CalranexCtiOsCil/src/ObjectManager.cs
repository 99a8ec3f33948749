/*
 * Keeps track of the CTI objects of one session (agents, calls, skill groups and wait objects) in
 * keyed collections, one per type, and in an index, m_collAllObjects, that maps each unique object
 * ID to the collection holding it. GetTarget is the routing entry: it runs PreProcessEvent on the
 * event arguments, drops events that IsAllowedEvent rejects, and reconciles changed IDs through
 * UpdateObjectUniqueID. It then returns the session manager for session events, or it finds the
 * target by eUniqueObjectID and creates one through CreateObject when none is stored. After the
 * target handles the event, PostEventTreatment destroys ended calls, moves the session's current
 * call, and handles agent shutdown and reset. SetSession has to run first, because CreateObject,
 * AddObject and PostEventTreatment return early without a session, and three flags (awaiting
 * recovery, processed post-logout, block all events) carry state between events.
 */
using System;
using Calranex.CtiOs;
using Calranex.CtiOs.Cil;
using Calranex.CtiOs.Util;
using Calranex.CtiOs.Util.Keywords;

namespace Calranex.CtiOs.Cil
{
    /// <summary>
    /// Each tracked object sits in the collection for its type under its unique ID, wrapped in a
    /// CilRefArg, and the same ID is a key in m_collAllObjects whose value is that collection. The
    /// methods that add, remove and rename objects update both places together, so a lookup through
    /// the index finds the container first and the object second.
    /// </summary>
    public class ObjectManager
    {
        #region prviate Vars
        /// <summary>
        /// These singular type names are what CreateObject and IsValidClassType accept;
        /// GetObjectCollection uses different plural names.
        /// </summary>
        private const string AGENT_OBJECT = "Agent";
        private const string CALL_OBJECT = "Call";
        private const string WAIT_OBJECT = "WaitObject";
        private const string SKILLGROUP_OBJECT = "SkillGroup";
        /// <summary>
        /// Values of the session's eConnectionMode, compared in InAgentMode, InMultiAgentMode and
        /// AddObject.
        /// </summary>
        private const int SINGLE_AGENT_MODE = 1;
        private const int MULTI_AGENT_MODE = 3;

        /// <summary>
        /// Cached logger; LOG and ISENABLED fetch it again if it is null.
        /// </summary>
        private LogManager m_log; 
        /// <summary>
        /// Both session references are assigned only by SetSession.
        /// </summary>
        private CtiOsSession m_Session;
        private SessionManager m_SessManager;
        //--
        private Arguments m_collAgents; // contains all the agent objects
        private Arguments m_collCalls; // contains all the call objects
        private Arguments m_collSkillGrps; // contains all the skillgroup objects
        private Arguments m_collWaitObj; // contains all the waitObjects
		private Arguments m_collDevices;//contains all the device objects
        /// <summary>
        /// The value stored for each ID is the collection for that object's type, not the object
        /// itself, so it is read with GetValueArray or by casting to Arguments.
        /// </summary>
        private Arguments m_collAllObjects; // Contains all in scope objects for the session manager...
        /// <summary>
        /// Set only through SetAwaitingRecovery; while it is true, an agent shutdown in
        /// PostEventTreatment does not reset the session's agent.
        /// </summary>
        private bool      m_bIsAwaitingRecovery;
        /// <summary>
        /// While true, GetTarget creates no new objects for unknown IDs. It is set on an agent
        /// shutdown and cleared after the agent reset or through SetProcessedPostLogout.
        /// </summary>
        private bool      m_bProcessedPostLogout;
        /// <summary>
        /// Taken from each event's eBlockAllEvents key in PreProcessEvent; while true,
        /// IsAllowedEvent admits only its fixed list of events.
        /// </summary>
        private bool      m_bIsBlockAllEvents;
        #endregion
        public ObjectManager() {
            // The logger is fetched before anything else so the constructor's own trace line can
            // be written.
            m_log = LogManager.Instance(); LOG(TraceLevel.METHOD_LOW, "ObjectManager()");
            // All flags start false and the collections start empty, so the first events for each
            // ID go through creation in GetTarget.
            m_bIsAwaitingRecovery = false;
            m_bProcessedPostLogout = false;
            m_bIsBlockAllEvents = false;
            m_collAgents = new Arguments(); 
            m_collCalls = new Arguments(); 
            m_collSkillGrps = new Arguments(); 
            m_collWaitObj = new Arguments();
            m_collAllObjects = new Arguments();
        }//ctor
        /// <summary>Logs</summary>
        /// <param name="eTraceMask">Log trace level</param>
        /// <param name="sMsg">Log message</param>
        /// <returns>Nothing.</returns>
        protected internal virtual void LOG(TraceLevel eTraceMask, string sMsg) {
            // The trace level is passed to the logger as its integer mask value.
            int iMask = (int)eTraceMask;
            if (m_log == null) m_log = LogManager.Instance();
            // The message is dropped unless this mask is enabled; callers that build costly
            // strings check ISENABLED first so the concatenation is skipped as well.
            if (m_log != null        &&
                m_log.IsTraceMaskEnabled(iMask)) {
                // The instance hash code in the prefix lets traces from several managers be told
                // apart.
                m_log.Trace(iMask,  "ObjectManager(" + GetHashCode() + ")." + sMsg); }
        }//LOG
        /// <summary>
        /// Only the agent, call, skill-group and device collections are cleared here, and their IDs
        /// leave m_collAllObjects. The wait-object collection and its IDs are not touched.
        /// </summary>
        public virtual void CleanCollections() {
            // Positions are 1-based and the walk goes from the last down to 1, so removing entry i
            // leaves the positions still to visit, 1 to i-1, untouched. Example: three index
            // entries with a wait object at position 2 gives i=3 removed, i=2 kept, i=1 removed.
            for (int i = m_collAllObjects.NumElements(); i >= 1; i--)
                if (m_collAllObjects.GetElementKey(i, out string sKey) && m_collAllObjects.GetValueArray(sKey, out Arguments rColl) && rColl != m_collWaitObj) m_collAllObjects.RemoveItem(sKey);
            // The null and count checks only avoid a log line for a collection that is empty;
            // Clear is what empties it.
            if (m_collAgents   != null && m_collAgents.NumElements() > 0)   {LOG(TraceLevel.LOW,    "CleanCollections, Clearing Agent collection except for current Agent..."); m_collAgents.Clear();      }
            if (m_collCalls    != null && m_collCalls.NumElements() > 0)    {LOG(TraceLevel.LOW,    "CleanCollections, Clearing Call collection..."); m_collCalls.Clear();     }
            if (m_collSkillGrps!= null && m_collSkillGrps.NumElements() > 0){LOG(TraceLevel.LOW,    "CleanCollections, Clearing SkillGroup collection..."); m_collSkillGrps.Clear();    }
            if (m_collDevices  != null && m_collDevices.NumElements() > 0)  {LOG(TraceLevel.LOW,    "CleanCollections, Clearing Device collection..."); m_collDevices.Clear();   }
        }//CleanCollections
        /// <summary>
        /// Builds an object for one of the four type names, reads its eUniqueObjectID, files it
        /// under that ID in its type collection and in the index, and returns it. The result is
        /// null when there is no session, the type is unknown, the constructor throws, or the ID is
        /// missing or empty; in those cases nothing is stored.
        /// </summary>
        public virtual CtiOsObject CreateObject(string sClassType, Arguments rInitArg){
            LOG(TraceLevel.METHOD_LOW, "CreateObject( " + sClassType + " )");
            // The session check comes first because the agent, call and skill-group constructors
            // are given m_Session.
            if (m_Session == null) { LOG(TraceLevel.CRIT, "CreateObject, Failed --Session object is null."); return null; }
            if (!IsValidClassType(sClassType)){ LOG(TraceLevel.HI, "CreateObject, Unknown class type " + sClassType); return null; }

            CtiOsObject rObject = null;
            // Only the constructors are inside the try; an exception there is logged and turned
            // into a null result.
            try{
                //Create the object...
                if          (sClassType.Equals(AGENT_OBJECT))           rObject = new Agent(m_Session, rInitArg);
                else if     (sClassType.Equals(CALL_OBJECT))            rObject = new Call(m_Session, rInitArg);
                else if     (sClassType.Equals(SKILLGROUP_OBJECT))      rObject = new SkillGroup(m_Session, rInitArg);
                else if     (sClassType.Equals(WAIT_OBJECT))            rObject = new WaitObject(rInitArg); //Created for every call made via WM call utilities
			}
			catch (Exception e) { LOG(TraceLevel.CRIT, "CreateObject, Caught exception on create a new Object:" + sClassType + e.Message); return null; }

            // Reached only when no branch above matched, which IsValidClassType already rules out
            // for the four known names.
            if (rObject == null) { LOG(TraceLevel.HI, "CreateObject, Failed to create object of type " + sClassType); return null; }

            //Are we getting a UniqueObject ID??
            Arg rArg;
            // If the object cannot report eUniqueObjectID, it is discarded without a log line and
            // never enters a collection.
            if (!rObject.GetValue(Enum_CtiOs.eUniqueObjectID, out rArg)) return null; //Core will always supply a UniqueObject ID -- eGeneratedUniqueObjectID or eLrmUniqueObjectID
            // GetValue can succeed with a null Arg; then sUniqueObjectID stays null and the
            // empty-ID check below rejects the object.
            string sUniqueObjectID = null; if (null != rArg) rArg.GetValueString(out sUniqueObjectID);
            // The log text is built only when METHOD_AVG tracing is on.
            if (ISENABLED(TraceLevel.METHOD_AVG)){
                if      (null != rArg && null != sUniqueObjectID)     LOG(TraceLevel.METHOD_AVG, "CreateObject, Created object \"" + sUniqueObjectID + "\" of type \"" + rObject.GetClassName() + "\"" );
                else if (null != rArg)                                LOG(TraceLevel.METHOD_AVG, "CreateObject, Created object " + rObject.GetHashCode() + " of type \"" + rObject.GetClassName() + "\"" );
                else                                                  LOG(TraceLevel.METHOD_AVG, "CreateObject, Created object " + rObject.GetHashCode() + " of type \"" + rObject.GetClassName() + "\"" );}
            // Both null and the empty string are rejected, so no object is ever filed under an
            // empty key.
            if (sUniqueObjectID == null || sUniqueObjectID.Length == 0){ LOG(TraceLevel.HI, "CreateObject, Failed to create UniqueObjectID for object of type " + sClassType); return null; }

            // The runtime type picks the collection; registration comes before the CONFIG trace in
            // every branch.
            if (rObject is Agent)
            {
                // The object is wrapped in a CilRefArg for the type collection, and the index
                // entry points at m_collAgents, so GetObjectByID can resolve it in two steps.
                m_collAgents.SetValue(sUniqueObjectID, new CilRefArg(rObject));
                m_collAllObjects.SetValue(sUniqueObjectID, m_collAgents);
                // These values are read only for the CONFIG trace below and change no state.
                string sAgentID=null; string sAgentExtension = null; string sAgentInstrument=null; int iPeripheralID; int iPeripheralType;
                rObject.GetValueString(Enum_CtiOs.eAgentExtension, out sAgentExtension);
                rObject.GetValueString(Enum_CtiOs.eAgentDesktopInstrument, out sAgentInstrument); //used for EMR..
                rObject.GetValueString(Enum_CtiOs.eAgentID, out sAgentID);
				rObject.GetValueInt(Enum_CtiOs.ePeripheralID, out iPeripheralID);
                rObject.GetValueInt(Enum_CtiOs.ePeripheralType, out iPeripheralType);
                LOG(TraceLevel.CONFIG, "CreateObject,  Agent ID --------- " + sAgentID + "\n               Instrument ------- " + sAgentInstrument + "\n               Extension -------- " + sAgentExtension +
                                       "\n               PeripheralID ----- " + iPeripheralID + "\n               PeripheralType---- " + iPeripheralType);
            }
            else if (rObject is Call)
            {
                // Calls are filed the same way, under m_collCalls, before deciding whether this
                // call becomes the session's current call.
                m_collCalls.SetValue(sUniqueObjectID, new CilRefArg(rObject));
                m_collAllObjects.SetValue(sUniqueObjectID, m_collCalls);
               
                // bFetchedValue ends up true only when rInitArg exists, the key reads successfully
                // and its value is true; a null rInitArg or a missing key counts as false.
                bool bFetchValue = false;   bool bArgFetchValue  = false;   bool bFetchedValue = false;
                if (null != rInitArg)  bArgFetchValue = rInitArg.GetValueBool(Enum_CtiOs.eOKToCreateAsCurrentCall, out bFetchValue);
                bFetchedValue = (bArgFetchValue) ? bFetchValue : false;
                    
                // A call becomes current only when the flag is false and the session has no
                // current call yet, so an existing current call is not replaced. Example: calls A
                // then B arrive without the flag; A becomes current and B does not. Calls flagged
                // by PreProcessEvent's nested-data step are not made current here.
                if (! bFetchedValue && // ... create as current call
                    m_Session.GetCurrentCall() == null)
                    m_Session.SetCurrentCall((Call)rObject);                    

				// All five reads must succeed for the trace to be written; the values are used
				// only for logging.
				string sConnectionDeviceIDType;   string sConnectionDeviceID;   string sConnectionCallID;   string sCallType;   string sCallStatus;
                //Get Connection Device ID Type    
                if (rObject.GetValueString(Enum_CtiOs.eConnectionDeviceIDType, out sConnectionDeviceIDType) &&
                    rObject.GetValueString(Enum_CtiOs.eConnectionDeviceID, out sConnectionDeviceID)         && 
                    rObject.GetValueString(Enum_CtiOs.eConnectionCallID, out sConnectionCallID)             &&
                    rObject.GetValueString(Enum_CtiOs.eCallType, out sCallType)                             &&
                    rObject.GetValueString(Enum_CtiOs.eCallStatus, out sCallStatus))
                {
                    LOG(TraceLevel.CONFIG, "CreateObject,  Connection Device ID Type --------- " + sConnectionDeviceIDType + "\n               Connection Device ID      --------- " + sConnectionDeviceID + 
                                           "\n               Connection Call ID        --------- " + sConnectionCallID + "\n               Call Type                 --------- " + sCallType + "\n               CallStatus                --------- " + sCallStatus);
                }
            }
            else if(rObject is SkillGroup)
            {
                // Skill groups are filed under m_collSkillGrps with the index pointing there; the
                // following reads serve only the trace.
                m_collSkillGrps.SetValue(sUniqueObjectID, new CilRefArg(rObject));
                m_collAllObjects.SetValue(sUniqueObjectID, m_collSkillGrps);
                string sSkillGrpNumber;     string sSkillGrpID;         string sSkillGrpState;
                if (rObject.GetValueString(Enum_CtiOs.ePeripheralNumber, out sSkillGrpNumber) &&
                    rObject.GetValueString(Enum_CtiOs.eCtiOsID, out sSkillGrpID) &&
                    rObject.GetValueString(Enum_CtiOs.eSkillGroupState, out sSkillGrpState))
                {
                    LOG(TraceLevel.CONFIG, "CreateObject,  Skill Group Number --------- " + sSkillGrpNumber + "\n               Skill Group ID     --------- ;\n               Skill Group Name   --------- " + sSkillGrpID + 
                                           "\n               Skill Group State  --------- " + sSkillGrpState);
                }
            }
            else if (rObject is WaitObject)
            {
                // Wait objects get their own collection and index entries, like the other types.
                m_collWaitObj.SetValue(sUniqueObjectID, new CilRefArg(rObject));
                m_collAllObjects.SetValue(sUniqueObjectID, m_collWaitObj);
                // The event mask dump is logged at METHOD_LOW rather than CONFIG.
                LOG(TraceLevel.METHOD_LOW, "CreateObject,  Wait Object ------ " + ((WaitObject)rObject).DumpEventMask());
            }
            // The returned reference is the same object that the collection wrapper holds.
            return rObject;

        }//CreateObject
        /// <summary>
        /// Uses the index to find the object's collection by eUniqueObjectID, removes the entry
        /// from that collection and from the index, and returns true. It returns false for a null
        /// object, an ID the index does not know, or an index entry without a collection. Only the
        /// bookkeeping entries go; the object itself is not changed.
        /// </summary>
        public virtual bool DestroyObject(CtiOsObject rObject) {
            if (rObject == null) {return false;}

            string sClassType = rObject.GetClassName();
            // The success of this read only affects which log text is chosen; bSucceeded is
            // overwritten by the collection lookup before it is tested.
            string sUniqueObjectID; bool bSucceeded = rObject.GetValueString(Enum_CtiOs.eUniqueObjectID, out sUniqueObjectID);
            if (sUniqueObjectID != null && sUniqueObjectID.Length > 0) LOG(TraceLevel.METHOD_AVG, "DestroyObject( " + sUniqueObjectID + " )");
            else LOG(TraceLevel.METHOD_AVG, "DestroyObject( " + sClassType + "." + rObject.GetHashCode() + " )" );

            if (m_collAllObjects.IsValid(sUniqueObjectID)){
                Arguments rCollection = null; bSucceeded = m_collAllObjects.GetValueArray(sUniqueObjectID, out rCollection);
                if (rCollection == null || !bSucceeded){ LOG(TraceLevel.WARN, "DestroyObject, Attempt to find the specific collection where an object instance of type  belongs" + sClassType + "FAILED"); return false; }
                //Knock it out of the collection...
                rCollection.RemoveItem(sUniqueObjectID);
                // Removing the index entry too keeps the two maps in step; otherwise GetObjectByID
                // would find a collection that no longer holds the ID.
                m_collAllObjects.RemoveItem(sUniqueObjectID);
                // The count is taken after the removal, so it shows how many objects of that type
                // remain.
                LOG(TraceLevel.CONFIG, "DestroyObject, Num Objects = " + rCollection.NumElements() + ", in Collection of " + sClassType);
                return true;
            }else{ LOG(TraceLevel.WARN, "DestroyObject, Attempted to destroy an object instance of type " + sClassType + "that does not exists in this session"); return false; }
        }//DestroyObject
        /// <summary>
        /// Does the same bookkeeping removal as DestroyObject, but is keyed by ID and returns
        /// nothing; an unknown ID is silently ignored.
        /// </summary>
        public virtual void RemoveObjFromCollection(string sUniqueObjectID) {
            if (sUniqueObjectID == null) return;
            if (m_collAllObjects.IsValid(sUniqueObjectID)) {
                Arguments rCollection=null; bool bSucceeded = m_collAllObjects.GetValueArray(sUniqueObjectID, out rCollection);
                if (rCollection == null || !bSucceeded) { LOG(TraceLevel.WARN, "RemoveObjFromCollection, Attempt to find the specific collection where an object instance of type  belongs FAILED"); return; }
                rCollection.RemoveItem(sUniqueObjectID);
                m_collAllObjects.RemoveItem(sUniqueObjectID);
            }
        }//RemoveObjFromCollection
        /// <summary>
        /// Looks up in two steps, from the index to the type collection and then from the
        /// collection to the CilRefArg, which yields the object. rObj is null and the result is
        /// false whenever any step fails.
        /// </summary>
        public virtual bool GetObjectByID(string sUniqueObjectID, out CtiOsObject rObj) {
            rObj=null;
            if (sUniqueObjectID == null) { return false; }
            Arguments rArg=null; bool bSucceeded = m_collAllObjects.GetValueArray(sUniqueObjectID, out rArg);
            if (rArg==null ||!bSucceeded) { return false; }
            Arg rValue=null; bSucceeded = rArg.GetValue(sUniqueObjectID, out rValue);
            if (rValue==null || !bSucceeded) { return false; }
            // The cast relies on every entry in a type collection being a CilRefArg, which is how
            // this class stores all of them.
            return ((CilRefArg)rValue).GetValue(out rObj);
        }//GetObjectByID
        /// <summary>
        /// Accepts plural names ("Agents", "Calls", "SkillGroups", "WaitObjects"), not the singular
        /// names CreateObject takes; any other name, including null, gives null. The live
        /// collection is returned, so a caller that changes it bypasses the index.
        /// </summary>
        public virtual Arguments GetObjectCollection(string sClassType) {
            if (sClassType == null)                 return null;
            if (sClassType.Equals("Agents"))        return m_collAgents;
            if (sClassType.Equals("Calls"))         return m_collCalls;
            if (sClassType.Equals("SkillGroups"))   return m_collSkillGrps;
            if (sClassType.Equals("WaitObjects"))   return m_collWaitObj ;
            //Retuns null otherwise
            return null;
        }//GetObjectCollection
        /// <summary>
        /// True only when the session reports connection mode 1; no session, or a mode that cannot
        /// be read, counts as not in agent mode.
        /// </summary>
        private bool InAgentMode() {
            if (m_Session == null) return false;
            int iConnMode; if (!m_Session.GetValueInt(Enum_CtiOs.eConnectionMode, out iConnMode)) { LOG(TraceLevel.WARN, "InAgentMode, Could not get Session mode"); return false; }
            return (SINGLE_AGENT_MODE == iConnMode);
        } //InAgentMode
        /// <summary>
        /// True only when the session reports connection mode 3, with the same fallbacks as
        /// InAgentMode.
        /// </summary>
        private bool InMultiAgentMode() {
            if (m_Session == null) { return false; }
            int iConnMode; if (!m_Session.GetValueInt(Enum_CtiOs.eConnectionMode, out iConnMode)) { LOG(TraceLevel.WARN, "InMultiAgentMode, Could not get Session mode"); return false; }
            return (MULTI_AGENT_MODE == iConnMode);
        } //InMultiAgentMode
        /// <summary>
        /// Renames an object already filed in ObjCollection when the event identifies it by a
        /// different ID, so the lookup in GetTarget finds it instead of creating a duplicate. The
        /// LRM block and the generated-ID block are independent, and both can run for one event.
        /// Each block moves the CilRefArg to the new key in ObjCollection and in the index.
        /// </summary>
        private void UpdateObjectUniqueID(Arguments ObjCollection, Arguments rObjectParam) {
            bool bSucceeded; Arg rArg; CtiOsObject rObj; string sOldUniqueObjectID;
            // GetTarget passes null when the event is neither an agent nor a call event, and then
            // nothing is renamed.
            if (ObjCollection == null) return;
			//	When CtiOS request a LRM, the UniqueObject ID's differs from the Unique key in the Object Manager.  Therefore, update has to be done to 
			//	to match them to avoid object creation
            if (rObjectParam.IsValid(Enum_CtiOs.eLrmUniqueObjectID)){
                // The stored key is the LRM ID. Example: an event with eLrmUniqueObjectID "L1" and
                // eUniqueObjectID "U1", where the collection holds "L1"; the entry moves to "U1"
                // and the object's own eUniqueObjectID is set to "U1".
                bSucceeded = rObjectParam.GetValueString(Enum_CtiOs.eLrmUniqueObjectID, out sOldUniqueObjectID);
                //If it's not the unique object id key, there is nothing to do
                if (ObjCollection.IsValid(sOldUniqueObjectID)){
                    if (bSucceeded){
                        bSucceeded = ObjCollection.GetValue(sOldUniqueObjectID, out rArg);
                        rObj=null; if (bSucceeded && rArg  !=null) bSucceeded = ((CilRefArg)rArg).GetValue(out rObj);
                        ObjCollection.RemoveItem(sOldUniqueObjectID);
                        m_collAllObjects.RemoveItem(sOldUniqueObjectID);
                        // The new key defaults to the old one, so if the event has no
                        // eUniqueObjectID or the object could not be unwrapped, the entry is put
                        // back under the same key.
                        string sNewUniqueObjectID=sOldUniqueObjectID;
                        if (rObjectParam.IsValid(Enum_CtiOs.eUniqueObjectID) && rObj != null) {
                            if (rObjectParam.GetValueString(Enum_CtiOs.eUniqueObjectID, out sNewUniqueObjectID)) rObj.SetValue(Enum_CtiOs.eUniqueObjectID, sNewUniqueObjectID);
                        }
                        // The same CilRefArg is stored again, so the object reference is unchanged
                        // and only its key moves.
                        ObjCollection.SetValue(sNewUniqueObjectID, rArg);
                        m_collAllObjects.SetValue(sNewUniqueObjectID, ObjCollection);
                    }
                }
            }
            // In this block the stored key is the event's current eUniqueObjectID, and the
            // generated ID becomes the new key.
            if (rObjectParam.IsValid(Enum_CtiOs.eGeneratedUniqueObjectID)){
                bSucceeded = rObjectParam.GetValueString(Enum_CtiOs.eUniqueObjectID, out sOldUniqueObjectID);
                if(ObjCollection.IsValid(sOldUniqueObjectID) && bSucceeded != false) {
                    // The object is unwrapped so its own eUniqueObjectID can be set to the
                    // generated ID.
                    rObj=null; if (ObjCollection.GetValue(sOldUniqueObjectID, out rArg)) bSucceeded = ((CilRefArg)rArg).GetValue(out rObj);
                    ObjCollection.RemoveItem(sOldUniqueObjectID);
                    m_collAllObjects.RemoveItem(sOldUniqueObjectID); 
                    string sNewUniqueObjectID;
                    if ( rObjectParam.GetValueString(Enum_CtiOs.eGeneratedUniqueObjectID, out sNewUniqueObjectID)) rObj.SetValue(Enum_CtiOs.eUniqueObjectID, sNewUniqueObjectID);
                    // The event arguments are rewritten as well: the generated key is removed, the
                    // old ID is kept as eSessionUniqueObjectID, and eUniqueObjectID becomes the
                    // generated ID. Example: "S7" with generated "G7" ends as eUniqueObjectID "G7"
                    // and eSessionUniqueObjectID "S7", and the entry is filed under "G7".
                    rObjectParam.RemoveItem(Enum_CtiOs.eGeneratedUniqueObjectID); rObjectParam.SetValue(Enum_CtiOs.eSessionUniqueObjectID, sOldUniqueObjectID);
                    rObjectParam.SetValue(Enum_CtiOs.eUniqueObjectID, sNewUniqueObjectID);
                    ObjCollection.SetValue(sNewUniqueObjectID, rArg);
                    m_collAllObjects.SetValue(sNewUniqueObjectID, ObjCollection);
                }else{
                    // If no object is filed under the old ID, only the arguments are rewritten, so
                    // the later lookup and any CreateObject call in GetTarget use the generated
                    // ID.
                    string sNewUniqueObjectID;
                    if (rObjectParam.GetValueString(Enum_CtiOs.eGeneratedUniqueObjectID, out sNewUniqueObjectID)){
                        rObjectParam.RemoveItem(Enum_CtiOs.eGeneratedUniqueObjectID); 
                        rObjectParam.SetValue(Enum_CtiOs.eSessionUniqueObjectID, sOldUniqueObjectID);
                        rObjectParam.SetValue(Enum_CtiOs.eUniqueObjectID, sNewUniqueObjectID);
                    }
                }}
        } //UpdateObjectUniqueID
        /// <summary>Adds an object with a unique ID to the collection. This can be used to add Agent objects in multi agent mode.</summary>
        /// <param name="rCtiOsObject">Object to be added.</param>
        /// <param name="rObjectParam">Parameters associated with the specified object.</param>
        /// <returns>true if successful, false otherwise.</returns>
        public virtual bool AddObject(CtiOsObject rCtiOsObject, Arguments rObjectParam){
            // Only agents are accepted, and only with a session whose connection mode can be read.
            if (m_Session == null) { return false; }
            if (!(rCtiOsObject is Agent)) { LOG(TraceLevel.WARN, "AddObject, Argument rCtiOsObject is not a valid Agent object"); return false; }
            int iConnMode; 
            bool bSucceeded = m_Session.GetValueInt(Enum_CtiOs.eConnectionMode, out iConnMode);
			if (!bSucceeded) { LOG(TraceLevel.WARN, "AddObject, Could not get Connection Mode"); return false; }
            // Any mode other than 1 or 3 makes the call return false without storing anything.
            if (SINGLE_AGENT_MODE == iConnMode || MULTI_AGENT_MODE == iConnMode){
                //Get object id, try Generated, if that fails, lrm...    
                string sUniqueObjectID; bSucceeded = rCtiOsObject.GetValueString(Enum_CtiOs.eUniqueObjectID, out sUniqueObjectID);
                // If eUniqueObjectID is missing or empty, eLrmUniqueObjectID is tried as the key.
                if (sUniqueObjectID == null || sUniqueObjectID.Length == 0 || !bSucceeded) bSucceeded = rCtiOsObject.GetValueString(Enum_CtiOs.eLrmUniqueObjectID, out sUniqueObjectID);
                if (sUniqueObjectID == null || sUniqueObjectID.Length == 0 || !bSucceeded) return false; //CIL didn't supply us a unique ID...
                // An ID already in the index, whatever its type, makes the call return false and
                // leaves the existing entry in place.
                if (!m_collAllObjects.IsValid(sUniqueObjectID)) {
                    CilRefArg rValue = new CilRefArg(rCtiOsObject);
                    m_collAgents.SetValue(sUniqueObjectID, rValue);
                    m_collAllObjects.SetValue(sUniqueObjectID, m_collAgents);
                    return true; //We're done..
                }
            }
            return false;
        }//AddObject
        /// <summary>
        /// The order of steps matters. PreProcessEvent runs first because it updates the block flag
        /// and merges nested data that later steps read. The filter follows, and IDs are reconciled
        /// before the lookup so that a renamed object is found and not duplicated. The result is
        /// the session manager for session events, otherwise an existing or newly created object,
        /// or null when the event is blocked, has no ID, or no object fits.
        /// </summary>
        public virtual CtiOsObject GetTarget(int iEventID, Arguments rObjectParam){
            LOG(TraceLevel.METHOD_AVG, "GetTarget( " + (EventID)iEventID + " )");
            CtiOsObject rObject = null;
            //Pre-Process the object to see if we even want to proceed.
            PreProcessEvent(iEventID, rObjectParam);
            if (!IsAllowedEvent((EventID)iEventID)) return null;  // ... get out to we can stop all event processing for this session.

            // In multi-agent mode this one event ID gets an extra reconciliation against the agent
            // collection before the general one below.
            if (InMultiAgentMode() && iEventID == 3) UpdateObjectUniqueID(m_collAgents, rObjectParam);
            // Session events are answered here, before any ID is needed, and they never create
            // objects.
            if (IsSessionEvent(iEventID)) return m_SessManager;
            
            Arguments rObjectCollection = null;
            // In single-agent mode agent events use the agent collection; otherwise call events
            // use calls and agent events use agents. Any other event leaves the collection null,
            // and UpdateObjectUniqueID then does nothing.
            if (     InAgentMode() && IsAgentEvent(iEventID))     rObjectCollection = m_collAgents;
            else if(IsCallEvent(iEventID))                        rObjectCollection = m_collCalls;
            else if (IsAgentEvent(iEventID))                      rObjectCollection = m_collAgents;
            UpdateObjectUniqueID(rObjectCollection, rObjectParam);	//Used to be in InAgentMode() && IsAgentEvent(iEventID)

            // This read comes after reconciliation, so it sees the ID as rewritten by
            // UpdateObjectUniqueID.
            string  sUniqueObjectID        ;    bool   bSucceeded = rObjectParam.GetValueString(Enum_CtiOs.eUniqueObjectID       , out sUniqueObjectID        );
            // An event without a unique ID cannot be routed to an object and is discarded.
            if (null == sUniqueObjectID || !bSucceeded){
                if (ISENABLED(TraceLevel.CRIT)) LOG(TraceLevel.CRIT, "GetTarget, UniqueObjectID missing in Event (" + (EventID)iEventID + "). Discarding event and args: " + rObjectParam);
                return null;
            }
            if (ISENABLED(TraceLevel.METHOD_LOW)) LOG(TraceLevel.METHOD_LOW, "GetTarget, " + rObjectParam);

            bool bNeedToCreateNewObject=true;
            Arg rValue;
            // The index value is the type collection; it is cast to Arguments and then checked for
            // the ID itself.
            if (m_collAllObjects.IsValid(sUniqueObjectID)) {
                bSucceeded = m_collAllObjects.GetValue(sUniqueObjectID, out rValue);
                if (!bSucceeded) { LOG(TraceLevel.WARN, "GetTarget, Unable to get collection for object " + sUniqueObjectID); return null; }
                Arguments rCollection = (Arguments)rValue;
                if (rCollection.IsValid(sUniqueObjectID)) {
                    rObject=null;  Arg arg; if (rCollection.GetValue(sUniqueObjectID, out arg)) bSucceeded= ((CilRefArg)arg).GetValue(out rObject);
                    // No new object is made when one is found, and also when unwrapping fails; in
                    // that case rObject stays null and the event goes unhandled rather than
                    // creating a second object.
                    if (rObject != null || !bSucceeded) bNeedToCreateNewObject = false;
                }
            }
            // After a shutdown has set m_bProcessedPostLogout, unknown IDs create nothing.
            // Otherwise the event category picks the type, and skill groups are created here even
            // though they get no ID reconciliation above.
            if (!m_bProcessedPostLogout && bNeedToCreateNewObject){
                if (IsAgentEvent(iEventID) ){ rObject = CreateObject(AGENT_OBJECT, rObjectParam); LOG(TraceLevel.ALWAYS, "GetTarget, Created new Agent for UniqueObjectID:" + sUniqueObjectID +".");}
                else if (IsCallEvent(iEventID) ){ rObject = CreateObject(CALL_OBJECT, rObjectParam); LOG(TraceLevel.ALWAYS, "GetTarget, Created new Call for UniqueObjectID:" + sUniqueObjectID +".");}
                else if (IsSkillGrpEvent(iEventID) ){ rObject = CreateObject(SKILLGROUP_OBJECT, rObjectParam); LOG(TraceLevel.ALWAYS, "GetTarget, Created new SkillGroup for UniqueObjectID:" + sUniqueObjectID +".");}
                else LOG(TraceLevel.WARN, "GetTarget, Unknown Event Received, EventID: 0x" + Convert.ToString(iEventID, 16));
            }
            // This warning also covers blocked creation after logout and failed creation, not only
            // unknown events.
            if (rObject == null)  LOG(TraceLevel.WARN, "GetTarget, No CTIOS Objects can process EventID: 0x" + Convert.ToString(iEventID, 16));
            return rObject;

        }//GetTarget
        /// <summary>
        /// Tests membership in the fixed set of session-level events that GetTarget hands to the
        /// session manager.
        /// </summary>
        public static bool IsSessionEvent(int iEventID){
            EventID eEvent = (EventID)iEventID;
            switch (eEvent){
                //Session Event checks:
                case EventID.eSessionEventBegin                 :
                case EventID.eOnConnection                :
                case EventID.eOnConnectionClosed                :
                case EventID.eOnConnectionFailure                :
                case EventID.eOnConnectionRejected              :
                case EventID.eOnCILError                        :
                case EventID.eCTIOSFailureEvent                 :
                case EventID.eOnHeartbeat                       :
                case EventID.eOnMissingHeartbeat                :
                case EventID.eOnMonitorModeEstablished          :
                case EventID.eLogToServerConf                   :
                case EventID.eIdentifyClientConf                :
                case EventID.eAgentPrecallEvent                 :
                case EventID.eAgentPrecallAbortEvent            :
                case EventID.eMonitoredAgentPrecallEvent        :
                case EventID.eMonitoredAgentPrecallAbortEvent   :
                case EventID.eBeginReconnectionEvent            :
                case EventID.eBeginRecoveryEvent                :
                case EventID.eEndReconnectionEvent              :
                case EventID.eEndRecoveryEvent                  :
                case EventID.eConfigurationLoadFailedEvent      :
                case EventID.eSessionEventEnd                   :
                case EventID.eCallTranslationRouteEvent:
                case EventID.eGlobalSettingsDownloadConf:
                case EventID.eGlobalSettingsDownloadFailedEvent:
                case EventID.eGlobalSettingsChangeEvent:
                case EventID.eConnectionStateEvent:
                case EventID.eSystemInfoEvent:
                case EventID.eSnapshotDeviceConf:
                case EventID.eSnapshotDeviceFailedEvent:
                case EventID.eSnapshotDeviceEvent:
                    return true;
            }//switch
            return false;
        }//IsSessionEvent
        /// <summary>
        /// Agent events, including statistics, monitor start and stop, and make-call results, are
        /// routed to or create Agent objects in GetTarget.
        /// </summary>
        public static bool IsAgentEvent(int iEventID){               
            EventID eEvent = (EventID)iEventID;
            switch (eEvent){
                //Agent Event checks
                case EventID.eAgentInfoEvent                    :
                case EventID.eAgentStateEvent                   :
                case EventID.eAgentDeskSettingsConf             :
                case EventID.eAgentStateConf                    :
                case EventID.eChatMessageEvent                  :
                case EventID.eEmergencyCallEvent                :
                case EventID.eQueryAgentStateConf                 :
                case EventID.eDeskSettingsChangeEvent           :
                case EventID.eLogoutConf                        :
                case EventID.eReloadAgentStateEvent             :
                case EventID.eSetAgentStateConf                 :
                case EventID.eAgentStateFailedEvent             :
                    //QueryAgent Events...                      
                case EventID.eQueryAgentStatisticsConf          :
                case EventID.eQueryAgentStatisticsFailedEvent   :
                case EventID.eOnNewAgentStatisticsEvent         :
                case EventID.eSessionMonitorStartConf                  :
                case EventID.eSessionMonitorStopConf                   :
				case EventID.eMonitorStopFailedEvent            :
				case EventID.eMonitorStartFailedEvent           :
                case EventID.eMonitoredAgentInfoEvent			:
                case EventID.eMakeCallFailedEvent               :
                case EventID.eMakeCallConf                      :
                    return true;
            }//switch
            return false;                
        }//IsAgentEvent
        /// <summary>
        /// Only these two events make GetTarget create a SkillGroup for an unknown ID.
        /// </summary>
        public static bool IsSkillGrpEvent(int iEventID)
        {
            EventID eEvent = (EventID)iEventID;
            switch (eEvent){
                //Skill Event checks
                case EventID.eSkillInfoEvent                    :
                case EventID.eOnNewSkillGroupStatisticsEvent    :
                                      return true;
            }//switch
            return false;
        }//IsSkillGrpEvent
        /// <summary>
        /// Call events are routed to the call collection and create a Call for an unknown ID.
        /// </summary>
        public static bool IsCallEvent(int iEventID){                
            EventID eEvent = (EventID)iEventID;
            switch (eEvent){
                //Call Event checks
                case EventID.eCallBeginEvent                    :
                case EventID.eCallEndEvent                      :
                case EventID.eCallDeliveredEvent                    :
                case EventID.eCallDivertedEvent                     :
                case EventID.eCallEstablishedEvent                  :
                case EventID.eCallOriginatedEvent                   :
                case EventID.eCallQueuedEvent                       :
                case EventID.eSendDTMFConf                      :
                case EventID.eCallTransferredEvent                  :
                case EventID.eCallInfoEvent                     :
                case EventID.eCallConferencedEvent                  :
                case EventID.eCallFailedEvent                   :
                case EventID.eCallDataUpdateEvent               :
                case EventID.eSnapshotCallEvent                 :
                case EventID.eSnapshotCallConf                  :
                case EventID.eSnapshotCallFailedEvent           :
                case EventID.eRTPStartedEvent                   :
                case EventID.eRTPStoppedEvent                   :
                case EventID.ePostRouteEvent                    :
                case EventID.ePostRoute                         :
                case EventID.ePostRouteFailed                   :
                case EventID.eCallRetrievedEvent                    :
                case EventID.eCallHeldEvent                         :
                case EventID.eCallDataEvent                     :
                case EventID.eCallDequeuedEvent                 :
                case EventID.eSubscribedEvent                   :
                case EventID.eUnSubscribedEvent                 :
                case EventID.eClearCallConf                     :
                case EventID.eClearCallFailedEvent              :
                case EventID.eAnswerCallConf                    :
                case EventID.eAnswerCallFailedEvent             :
                case EventID.eButtonEnablementMaskChange        :
                case EventID.eMonitoredCallEvent                :
                case EventID.eMakePredictiveCallConf            :
                case EventID.eMakePredictiveCallFailedEvent     :
                case EventID.eMakePreviewCallConf               :
                case EventID.eMakePreviewCallFailedEvent        :
                case EventID.eMoveConferenceStartedEvent        :
                    {return true;}
            }//switch
            return false;
        }//IsCallEvent
        /// <summary>
        /// Both references are stored together; until this runs, creation, AddObject and post-event
        /// handling return early.
        /// </summary>
        public virtual void SetSession(CtiOsSession rSession, SessionManager rSessionManager) { m_Session = rSession; m_SessManager = rSessionManager; }//SetSession
        /// <summary>
        /// Runs after the target has handled the event; it acts only on call-end and agent-state
        /// events and does nothing without a session.
        /// </summary>
        public virtual void PostEventTreatment(CtiOsObject rObject, int iEventID, Arguments rArgs){
            if (m_Session == null) return;
            switch (iEventID){
                // The ended call is cleared as current if it was current, then removed from the
                // collections. In single-agent mode, when the event is not flagged and exactly one
                // call remains, that call becomes current. Example: calls A (current) and B; A
                // ends, the current call becomes null, A is removed, B is the only call left and
                // becomes current.
                case (int)EventID.eCallEndEvent             : {
                        // The current call is cleared when it is the call that ended.
                        Call rCall = m_Session.GetCurrentCall();
                        if (rObject.Equals(rCall)) m_Session.SetCurrentCall(null);
                        DestroyObject(rObject);
                        //Synthesized calls are OK to be set.
                        int iCreatedBySysGenerated;
                        // A failed read counts the same as a value of 0.
                        bool bSucceeded = rArgs.GetValueInt(Enum_CtiOs.eOKToCreateAsCurrentCall, out iCreatedBySysGenerated);
                        if (!bSucceeded || iCreatedBySysGenerated == 0) { //Check to see if there are any calls left
                            //If we are in agent mode, we have to make sure that there are no calls left otherwise a countdown timer call may be hanging around.
                            if (InAgentMode() && m_collCalls.NumElements() == 1){
                                string sKey = null; CtiOsObject rNewCall=null;
                                if (m_collCalls.GetElementKey(1, out sKey) && sKey != null && GetObjectByID(sKey, out rNewCall)){
                                    rCall = (Call)rNewCall; m_Session.SetCurrentCall(rCall); //...otherwise the session will not have a current call anymore
                                }
                            }//if
                        }
                        break;}
                // Agent-state handling applies only in single-agent mode; exceptions are caught
                // and logged so that post-processing cannot break event delivery.
                case (int)EventID.eAgentStateEvent            : {
                    if (InAgentMode()) {
                        try {
                            // A missing eEventType is treated as ES_Normal, which goes to the
                            // default branch.
                            short iCode;bool bSucceeded = rArgs.GetValueShort(Enum_CtiOs.eEventType, out iCode);
                            if (!bSucceeded) iCode = (short)ESTypes.ES_Normal;
                            switch(iCode){
                                // The shutdown handling runs only when the event carries no
                                // eOKToCreateAsCurrentCall key.
                                case (int)ESTypes.ES_Shutdown   : {
                                    if (!rArgs.IsValid(Enum_CtiOs.eOKToCreateAsCurrentCall)) {
                                        //When session goes agent reserved or login fails
                                        int iRetCode; bool bNotReady = false;
                                        // With no script error code, or any code other than 50002,
                                        // the logout counts as processed, which stops GetTarget
                                        // from creating objects.
                                        if (!rArgs.GetValueUShort(Enum_CtiOs.eScriptErrorCode, out iRetCode))
                                            m_bProcessedPostLogout = true; 
                                        else if (iRetCode == 50002) { //Script Error Code 50002 = NOT_READY_2
                                            bNotReady = true;
                                            m_bProcessedPostLogout = false;
                                        }
                                        else m_bProcessedPostLogout = true;
                                        // The reset request goes to the agent, with this manager
                                        // as sender, before any reset, so the agent can react
                                        // while it is still attached.
                                        EventPublisher.EventPublisherEventArgs e = new EventPublisher.EventPublisherEventArgs((int)EventID.eSessionRequestReset, rArgs);
                                        rObject.OnEvent(this, e); //...rObject is the current agent
                                        // In the not-ready case the method returns here, leaving
                                        // the agent attached and object creation allowed.
                                        if (bNotReady) return;
                                        // While recovery is awaited, the agent is kept and
                                        // m_bProcessedPostLogout stays true, so GetTarget creates
                                        // nothing until the flag is cleared elsewhere.
                                        if (!m_bIsAwaitingRecovery) {   //Only "kill" the agent if we are not in core recovery mode...
                                          //This is done to put the session (and agent) in a completely "unauthenticated" state.
                                          //Reset the Agent that is tied to the session (this is all Agent support mode)
                                            m_Session.ResetAgent();
                                            // Cleared after the reset so objects for the next
                                            // login can be created again.
                                            m_bProcessedPostLogout = false;
                                        }
                                    }
                                    break;}
                                default: {
                                    // The session's agent is cleared only when events are blocked
                                    // and iEventID also equals 35.
                                    if(InAgentMode() && 35 == iEventID && m_bIsBlockAllEvents){
                                        m_Session.SetAgent(null);} //Agents has logout when we are in ICM (recovery or normal) mode and core supresses events
                                    break;}
                            }//switch
                        }
                        catch (Exception ex) { LOG(TraceLevel.CRIT, "PostEventTreatment, Caught exception: " + ex); }
                    }//if
                    break;}
            // Any other event ID gets no post-processing.
            default: break;}//switch
        }//PostEvent
        /// <summary>
        /// Every event is allowed unless the block flag is set; then only the listed session-level
        /// events and three agent events pass. A session event left off this list, such as
        /// eSnapshotDeviceFailedEvent, is dropped while blocking is on.
        /// </summary>
        public bool IsAllowedEvent(EventID nEventId){
            bool bValidEvent = true;                
            if (m_bIsBlockAllEvents){
                switch(nEventId){
                    //Global...
                    case (EventID.eOnConnection)             :
                    case (EventID.eSessionEventBegin)              :
                    case (EventID.eOnConnectionClosed)             :
                    case (EventID.eOnConnectionFailure)             :
                    case (EventID.eOnConnectionRejected)           :
                    case (EventID.eOnCILError)                     :
                    case (EventID.eCTIOSFailureEvent)              :
                    case (EventID.eOnHeartbeat)                    :
                    case (EventID.eOnMissingHeartbeat)             :
                    case (EventID.eOnMonitorModeEstablished)       :
                    case (EventID.eLogToServerConf)                :
                    case (EventID.eIdentifyClientConf)             :
                    case (EventID.eAgentPrecallEvent)              :
                    case (EventID.eAgentPrecallAbortEvent)         :
                    case (EventID.eMonitoredAgentPrecallEvent)     :
                    case (EventID.eMonitoredAgentPrecallAbortEvent) :
                    case (EventID.eBeginReconnectionEvent)         :
                    case (EventID.eBeginRecoveryEvent)             :
                    case (EventID.eEndReconnectionEvent)           :
                    case (EventID.eEndRecoveryEvent)               :
                    case (EventID.eConfigurationLoadFailedEvent)   :
                    case (EventID.eSessionEventEnd)                :
                    case (EventID.eCallTranslationRouteEvent)      :
                    case (EventID.eGlobalSettingsDownloadConf)     :
                    case (EventID.eGlobalSettingsDownloadFailedEvent):
                    case (EventID.eGlobalSettingsChangeEvent)      :
                    case EventID.eConnectionStateEvent             :
                    case EventID.eSystemInfoEvent                  :
                    case EventID.eSnapshotDeviceEvent              :
                    case EventID.eSnapshotDeviceConf               :
                    //Agent...
                    case (EventID.eAgentInfoEvent)                 :
                    case (EventID.eAgentStateEvent)                :
                    case EventID.eAgentDeskSettingsConf            :
                        bValidEvent = true; break;
                    default                                        : bValidEvent = false; break;
                }
            }
            return bValidEvent;
        }//IsAllowedEvent
        /// <summary>
        /// Exposes the flag that PreProcessEvent last read from an event.
        /// </summary>
        public bool GetBlockAllEvents() { return m_bIsBlockAllEvents; }//GetBlockAllEvents
        /// <summary>
        /// Changes rArgs in place and returns the same instance, or null for null input; GetTarget
        /// ignores the return value and relies on the in-place changes.
        /// </summary>
        public virtual Arguments PreProcessEvent(int iEventID, Arguments rArgs){
            //General Pre Event processing...overriden for core specific events 
            //Things to note:
            //      (1) ObjectManager::GetTarget will be called for all events...each event can have additional pre-processing in here, but if you
            //      need to return a specific Object, you'll have to overload GetTarget and do it yourself.
            if (rArgs == null) return null;
            Arguments rNestedArgs; bool bSucceeded=false;
            // The flag changes only when an event carries the key, so its value holds across later
            // events that lack it.
            if (rArgs.IsValid(Enum_CtiOs.eBlockAllEvents))      rArgs.GetValueBool(Enum_CtiOs.eBlockAllEvents, out m_bIsBlockAllEvents);
            // On a disconnect confirmation, eNotifyPeer is set to the opposite of the block flag.
            if (iEventID == (int)EventID.eDisconnectConf){ //Disconnect
                if  (m_bIsBlockAllEvents) rArgs.SetValue(Enum_CtiOs.eNotifyPeer,false);
                else rArgs.SetValue(Enum_CtiOs.eNotifyPeer,true);
            }
            // Without nested data the arguments are returned unchanged.
            bSucceeded = rArgs.GetValueArray(Enum_CtiOs.eNestedUDMData, out rNestedArgs);
            if (rNestedArgs == null || !bSucceeded) return rArgs;

            //Add the contents to the Event Args 
            //  --Note we should really only need to add the nested Args in to the current structure as opposed to copying?
            rArgs.SetValueArguments(rNestedArgs); //May need to do this at a later point but for now we'll do it here.
            // Events with merged nested data are flagged, so CreateObject does not make such a
            // call current.
            rArgs.SetValue(Enum_CtiOs.eOKToCreateAsCurrentCall, true);
            // The nested key is removed after merging, so its contents stay only at the top level.
            rArgs.RemoveItem(Enum_CtiOs.eNestedUDMData);
            return rArgs;                                       
        }//PreProcessEvent
        /// <summary>
        /// Read only by the agent shutdown branch in PostEventTreatment.
        /// </summary>
        public virtual void SetAwaitingRecovery(bool bIsAwaitingRecovery) { m_bIsAwaitingRecovery = bIsAwaitingRecovery; }//SetAwaitingRecovery
        /// <summary>
        /// Lets callers skip building costly log strings; it returns false when no logger can be
        /// obtained.
        /// </summary>
        protected internal virtual bool ISENABLED(TraceLevel eTraceMask) {
            int iMask = (int)eTraceMask;
            if (m_log == null)      m_log = LogManager.Instance();
            if (m_log != null)      return m_log.IsTraceMaskEnabled(iMask);
            else                    return false;
        }//ISENABLED
        /// <summary>
        /// Any code at or above CIL_OK counts as success, so positive informational codes pass as
        /// well.
        /// </summary>
        public static bool CIL_SUCCESS(int iRetCode)            { return (iRetCode >= (int)CilError.CIL_OK); }
        public static bool CIL_SUCCESS(CilError eRetCode)       { return ((int)eRetCode >= (int)CilError.CIL_OK); }
        /// <summary>
        /// The failure checks are simply the negation of CIL_SUCCESS for both the int and the enum
        /// form.
        /// </summary>
        public static bool CIL_FAILED(int iRetCode)             { return !CIL_SUCCESS(iRetCode); }
        public static bool CIL_FAILED(CilError eRetCode)        { return !CIL_SUCCESS(eRetCode); }
         /// <summary>Sets Processed Post Logout</summary>
        /// <param name="bValue">True or False</param>
        /// <returns>Nothing.</returns>
        protected internal virtual void SetProcessedPostLogout(bool bValue) { m_bProcessedPostLogout = bValue; }
        /// <summary>Determines if provided class type is handled by the CIL Object Manager</summary>
        /// <param name="sType">Class type to check</param>
        /// <returns>True if the class is valid, false otherwise.</returns>
        protected internal virtual bool IsValidClassType(string sType) {
            // string.Equals compares ordinally and is case-sensitive, so "agent" is rejected, and
            // a null sType gives false.
            if(AGENT_OBJECT.Equals(sType) || CALL_OBJECT.Equals(sType) || SKILLGROUP_OBJECT.Equals(sType) || WAIT_OBJECT.Equals(sType)) return true;
            return false;
        }
    }//class
}//namespace
