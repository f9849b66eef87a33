// Stand-in: the types of the firmware library's CLR wrapper, with only the members that the driver
// layer uses. Enums that the driver only forwards have no members here.
namespace Sony.Utilities.SSL
{
    /// <summary>
    /// System types for SuInitialize.
    /// </summary>
    public enum SuInitializeEnum
    {
    }

    /// <summary>
    /// Error codes of the last response.
    /// </summary>
    public enum SuErrorCodeEnum
    {
        drv_scnormal = 0,
    }

    /// <summary>
    /// Machine ids for SuGetMachineID.
    /// </summary>
    public enum SonyMachineIDEnum
    {
    }

    /// <summary>
    /// Message modes for SuRegWnd.
    /// </summary>
    public enum SuRegWndTypeEnum
    {
    }

    /// <summary>
    /// Video call types for SuCallVideo.
    /// </summary>
    public enum SuCallVideoTypeEnum
    {
    }

    /// <summary>
    /// Power-saving devices.
    /// </summary>
    public enum SuPSDevTypeEnum
    {
        E_SU_PS_DEVTYPE_LAN = 1,
        E_SU_PS_DEVTYPE_IDE_OPTICAL,
        E_SU_PS_DEVTYPE_USB_OPT,
    }

    /// <summary>
    /// Power-saving calls, each for one device.
    /// </summary>
    public enum SuPSCallTypeEnum
    {
        E_SU_PS_GET_LAN_VID_DID = 1,
        E_SU_PS_GET_LAN_BIOS_TO_OS,
        E_SU_PS_POWER_LAN,
        E_SU_PS_LAN_SWITCH_NUM,
        E_SU_PS_GET_IDE_OPTICAL_VID_DID,
        E_SU_PS_GET_IDE_OPTICAL_BIOS_TO_OS,
        E_SU_PS_POWER_IDE_OPTICAL,
        E_SU_PS_GET_USB_OPT_VID_DID,
        E_SU_PS_GET_USB_OPT_BIOS_TO_OS,
        E_SU_PS_POWER_USB_OPT,
        E_SU_PS_GET_USB_OPT_PORT_INDEX,
    }

    /// <summary>
    /// A driver function for SuCallDriver.
    /// </summary>
    public struct SuCDType
    {
        public uint Function;

        public SuCDType(uint function)
        {
            Function = function;
        }
    }

    /// <summary>
    /// The driver functions. They are fields, as the callers pass them by ref.
    /// </summary>
    public static class SuCDTParam
    {
        /// <summary>
        /// Reads the switch-state word.
        /// </summary>
        public static SuCDType SU_CDT_GET_DEV_SWITCH_STAT_DONGLE = new SuCDType(1);
    }
}
