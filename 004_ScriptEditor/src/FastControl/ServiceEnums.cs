namespace FastControl
{
    /// <summary>
    /// Kind of a text that the service sends to its client: plain output, a run-time error, a
    /// compile error, or a notice that the script's running state changed.
    /// </summary>
    public enum enTmOutputType_t : int
    {
        msgInfo = 0,
        msgError,
        msgErrorCompile,
        msgNotifScriptStatusUpdate
    }

    /// <summary>
    /// Notification that the service sends on its status pipe.
    /// </summary>
    public enum enTmServiceNotification_t : int
    {
        TMSN_NONE = 0,
        TMSN_INTERPRETER_ENDED,
        TMSN_DEVICE_ARRIVED,
        TMSN_DEVICE_REMOVED
    }

    /// <summary>
    /// Bus type of a device; int-sized, since the service writes it through an out parameter.
    /// </summary>
    public enum enTmDeviceType_t : int
    {
        enTmDeviceUnknown = 0,
        enTmDeviceUSB
    }

    /// <summary>
    /// How the filter driver passes a device's reports on.
    /// </summary>
    public enum enFilterReportsMode_t : int
    {
    }
}
