using System.Runtime.InteropServices;



namespace TmService
{
    /**
     * Names of the pipes the service serves. The client library opens them by these names.
     */
    public static class ServicePipes
    {
        // Command pipe: requests in, replies out
        public const string Command = "\\\\.\\pipe\\TmServiceCommand";
        // Message pipe: interpreter output to the client
        public const string Message = "\\\\.\\pipe\\TmServiceMessage";
        // Status command pipe: status requests in, replies out
        public const string StatusCommand = "\\\\.\\pipe\\TmServiceStatusCommand";
        // Status message pipe: notifications to the client
        public const string StatusMessage = "\\\\.\\pipe\\TmServiceStatusMessage";

        // Access to the pipes: full for the system and administrators, read/write for authenticated users
        public const string Security = "D:(A;;GA;;;SY)(A;;GA;;;BA)(A;;GRGW;;;AU)";
    };

    /**
     * Command ids of a request, a reply or a notification
     */
    public enum enCommandId : int
    {
        CMD_NONE = 0,
        // Script
        CMD_FAST_RUN,
        CMD_FAST_STOP,
        CMD_LOAD_PLUGIN,
        CMD_FAST_LOAD,
        CMD_FAST_COMPILE,
        // Helpers
        CMD_GET_KEYNAME,
        CMD_GET_KEY_FROM_NAME,
        CMD_GET_KEY_ASCII,
        CMD_GET_DEADZONES,
        // Devices
        CMD_GET_FILTER_SERIAL_NO,
        CMD_GET_DEVICE_TYPE_FOR_SERIAL,
        CMD_GET_TYPE_DEVICE_COUNT,
        CMD_SET_OEM_NAME,
        CMD_DELETE_HID_CALIBRATION,
        CMD_DELETE_USB_CALIBRATION,
        CMD_USB_SET_DEAD_ZONE,
        CMD_USB_SET_LED_VALUE,
        // Status pipe: param1 / param2 switch the physical / virtual device notifications
        CMD_STATUS_NOTIFY
    };

    /**
     * Kind of a reply: its result, or a notification
     */
    public enum enCommandType : int
    {
        CMDTYPE_SUCCESS = 0,
        CMDTYPE_ERROR,
        CMDTYPE_ERR_PENDING,
        CMDTYPE_NOTIFICATION
    };

    /**
     * Notification sent on the status pipe; the values are the client's enTmServiceNotification_t
     */
    public enum _enTmServiceNotification : int
    {
        TMSN_NONE = 0,
        TMSN_INTERPRETER_ENDED = 1,
        TMSN_DEVICE_ARRIVED = 2,
        TMSN_DEVICE_REMOVED = 3
    };

    /**
     * Axis response parameters of a CMD_GET_DEADZONES request; nbValues floats follow the request
     */
    [StructLayout(LayoutKind.Sequential)]
    public struct _stTmAxesDeadZones
    {
        public float xmin;
        public float xcenter;
        public float xmax;
        public float deadzone;
        public float newcenter;
        public uint nbValues;
    };

    /**
     * A device arrival or removal, as the HID notification handler receives it
     */
    [StructLayout(LayoutKind.Sequential)]
    public struct _stTmDeviceNotification
    {
        public uint serialNo;
        public _enTmServiceNotification notification;
        // Non zero for a virtual device
        public int bVirtual;
    };

    /**
     * A request, a reply (the same request with command, type and hRes set) or a notification.
     * The data of a request or reply (dataSize bytes) follows it in the same pipe message.
     */
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _stServiceRequest
    {
        public enCommandId command;
        public enCommandType type;
        public int hRes;
        public uint dataSize;
        public int param1;
        public int param2;
        public byte indexForLEDs;
        public fixed char sParam[260];
        // Last member: the dead-zone values follow it
        public _stTmAxesDeadZones stAxesDeadZones;
    };
}
