namespace Sony.Utilities.VPM.SPMCommon
{
    /// <summary>
    /// Command ids, numbered as DeviceCommander's map table numbers them.
    /// </summary>
    public enum CommandId
    {
        idIDEOpticalDevice = 1,
        idUSBOpticalDevice,
        idILinkDevice,
        idMSCardDevice,
        idSDCardDevice,
        idPCCardSlot,
        idModemDevice,
        idColorQuality,
        idRefreshRate,
        idEthernetControler,
    }

    /// <summary>
    /// Results of a command. Normal is never reported to the caller.
    /// </summary>
    public enum CommandResult
    {
        Normal = 0,
        Succeeded,
        FAIL,
        SUCCESS,
        NOCHANGE,
        OPERATION_NOT_SUPPORTED,
        Color16Bit,
        Color32Bit,
        HIGHEST,
        FALLBACK,
    }

    /// <summary>
    /// Flags of the optical drive commands. A flag of 0 means no flag.
    /// </summary>
    public enum CommandFlag
    {
        AC = 1,
        DC,
        SPINUP,
        SPINDOWN,
        EjectRequest,
        AutoStandBy,
    }

    /// <summary>
    /// Power options of the power-switched devices.
    /// </summary>
    public enum DevicePowerOptions
    {
        Default = 0,
        AutoOn,
        ManualOff,
        AutoStandBy,
        ManualOn,
        ManualStandBy,
        MediaEjected,
        MediaLoaded,
        EjectRequest,
        OptAutoTimeOut,
    }

    /// <summary>
    /// States of the enable/disable devices.
    /// </summary>
    public enum DeviceStateOptions
    {
        Disable = 0,
        Enable = 1,
    }

    /// <summary>
    /// Command parameter values.
    /// </summary>
    public class CommandParam
    {
        /// <summary>
        /// Values of Param1 for the enable/disable devices.
        /// </summary>
        public enum ParamValue
        {
            Disable = 0,
            Enable = 1,
        }
    }

    /// <summary>
    /// Refresh rates of the refresh rate command. High is applied as a rate; HighMaximum (the
    /// display's highest rate) and DummyforDefaultValue (no change) are markers that no rate equals.
    /// </summary>
    public enum RefreshRates
    {
        DummyforDefaultValue = 0,
        High = 60,
        HighMaximum = 0xFFFF,
    }
}
