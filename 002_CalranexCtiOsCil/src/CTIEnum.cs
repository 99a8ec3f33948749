/*
 * Enumerations for agent work mode, answering-machine handling, call manner, call options, call
 * placement, consult type, facility type and silent-monitor type, each numbered implicitly from
 * zero in declaration order.
 */
namespace Calranex.CtiOs.Cil
{
    /// <summary>
    /// No explicit values, so the first member is 0 and default(CTIAgentWorkMode); eAWM_NAILED_UP
    /// is 4, and inserting or reordering members shifts every later number.
    /// </summary>
    public enum CTIAgentWorkMode
    {
        eAWM_UNSPECIFIED,
        eAWM_AUTO_IN,
        eAWM_MANUAL_IN,
        eAWM_CALL_BY_CALL,
        eAWM_NAILED_UP,
    }

    public enum CTIAnsMachine
    {
        eAM_UNSPECIFIED, 
        eAM_CONNECT , 
        eAM_DISCONNECT , 
        eAM_NONE , 
        eAM_NONE_NO_MODEM , 
        /// <summary>
        /// Last member, so its implicit value is 5.
        /// </summary>
        eAM_CONNECT_NO_MODEM ,    
    }

    public enum CTICallMannerType
    {       
        eCMT_UNSPECIFIED,
        eCMT_POLITE,
        eCMT_BELLIGERENT,
        eCMT_SEMI_POLITE,
        eCMT_RESERVED,
    }

    public enum CTICallOption
    {
        eCOPT_UNSPECIFIED,
        eCOPT_CALLING_AGENT_ONLINE,      
        eCOPT_CALLING_AGENT_RESERVED,   
        eCOPT_CALLING_AGENT_NOT_RESERVED,
        eCOPT_CALLING_AGENT_BUZZ_BASE,   
        eCOPT_CALLING_AGENT_BEEP_HSET,   
        eCOPT_SERVICE_CIRCUIT_ON,        
    }

    public enum CTICallPlacementType
    {
         /// <summary>
         /// Zero and the default value, as with every first member here.
         /// </summary>
         eCPT_UNSPECIFIED,        
         eCPT_LINE_CALL,          
         eCPT_OUTBOUND,           
         eCPT_OUTBOUND_NO_ACCESS_CODE,
         eCPT_DIRECT_POSITION,  
         eCPT_DIRECT_AGENT,     
         eCPT_SUPERVISOR_ASSIST,  
    }
    
    public enum CTIConsultType
    {
        eCT_UNSPECIFIED,
        eCT_TRANSFER,
        eCT_CONFERENCE,       
    }

    public enum CTIFacilityType
    {  
       eFT_UNSPECIFIED,
       eFT_TRUNK_GROUP, 
       eFT_SKILL_GROUP,
    }
   
    /// <summary>
    /// eSilentMonitorType_NotDefined is 0, so default(SMType) yields it; eSilentMonitorType_Invalid
    /// is 3.
    /// </summary>
    public enum SMType
    {
        eSilentMonitorType_NotDefined,
        eSilentMonitorType_CTIOS,
        eSilentMonitorType_CCM,
        eSilentMonitorType_Invalid
    };
}
