namespace FastPlugins.FastControl
{
    /// <summary>
    /// Result codes of the service control library that the program tells apart when the service
    /// can't be reached (Parameters.ParametersInit). The script editor handles the same values.
    /// </summary>
    public enum HR : uint
    {
        TM_E_DEVICENOTREADY = 0xE7,
        TM_E_FALCODEVICENOSUPPORT = 0x426,
        TM_E_DEVICENOTOPEN = 0x427,
        TM_E_DEVICEOPENERROR = 0x582,
        HR_E_DELLCUSTOMACTIONNOTEXIST = 0x666
    }
}
