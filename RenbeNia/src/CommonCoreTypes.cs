namespace RenbeNia
{
    /// <summary>
    /// Statuses the core reports. The values follow dorrezo.EStatusType one for one, so the
    /// wrapper passes a core status on by casting it.
    /// </summary>
    public enum EnumStatusFromCore
    {
        SUCCESS = 0,
        NO_ERROR,
        STATUS_INVALID_PASSWORD,
        STATUS_PASSWORD_ATTEMPT_TIMEOUT,
        AUTHENTICATION_FAILED,          //the link to the device could not be set up
        BLUETOOTH_CONNECTION_FAILED,
        STATUS_CONNECTION_LOST          //the device dropped the link or stopped answering
    }//end enum EnumStatusFromCore

    public enum EnumVersionStatus
    {
        VER_IN_SYNC = 0,
        VER_NEW_AVAILABLE,
        VER_NOT_VERIFIABLE,
        VER_TERMINAL
    }//end enum EnumVersionStatus

    public enum EnumDisconnectReason
    {
        DISCONNECTED_BY_REQUEST = 0,
        DISCONNECTED_DUE_TO_TIMEOUT
    }//end enum EnumDisconnectReason

    public enum EnumDiscoveryStatus
    {
        DISCOVERY_ACTIVE = 0,
        DISCOVERY_NOT_ACTIVE
    }//end enum EnumDiscoveryStatus

}//end namespace RenbeNia

namespace RenbeNia.CommonCoreTypes
{
    /// <summary>
    /// Kinds of message the core queues for the viewer; the values follow dorrezo.EMessageType.
    /// </summary>
    public enum EnumMessageFromCoreType
    {
        OPEN_CLIENT_RESPONSE = 0,
        CONNECT_RESPONSE,
        DEVICE_DISCONNECTED,
        FRAME_BUFFER_RESIZED,
        FRAME_BUFFER_UPDATED,
        SERVICE_ADDED,
        SERVICE_REMOVED,
        DISCOVERY_STATUS_CHANGED,
        VERSION_STATUS
    }//end enum EnumMessageFromCoreType

}//end namespace RenbeNia.CommonCoreTypes
