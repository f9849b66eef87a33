// Stand-in: the CLR wrapper of the native library that talks to the laptop's firmware. It answers
// from the stand-in machine (StandInMachine) instead of the firmware.
using System;

namespace Sony.Utilities.SSL
{
    /// <summary>
    /// The firmware library's wrapper, on the stand-in machine.
    /// </summary>
    public class BravafenUtilsWrapper
    {
        #region Member Variables

        private bool m_bInitialized = false;
        #endregion

        #region Methods

        /// <summary>
        /// Opens the connection to the firmware.
        /// </summary>
        public bool Initialize()
        {
            m_bInitialized = true;
            return true;
        }

        /// <summary>
        /// Closes the connection; also accepted after a failed Initialize.
        /// </summary>
        public void Uninitialize()
        {
            m_bInitialized = false;
            StandInMachine.CountUninitialize();
        }

        public void SuDetach()
        {
        }

        public void SuInitialize(SuInitializeEnum dwInitType)
        {
        }

        public SuErrorCodeEnum SuGetLastErrorCode()
        {
            return SuErrorCodeEnum.drv_scnormal;
        }

        public bool SuGetMachineID(ref SonyMachineIDEnum renMachineID)
        {
            return false;
        }

        /// <summary>
        /// Whether SuCallDriver has the function: only the switch-state word here.
        /// </summary>
        public bool SuIsSupportedFunction(ref SuCDType rstSuCDType)
        {
            return rstSuCDType.Function == SuCDTParam.SU_CDT_GET_DEV_SWITCH_STAT_DONGLE.Function;
        }

        /// <summary>
        /// Calls a driver function. The switch-state word has the LAN switch at
        /// StandInMachine.LAN_SWITCH_BIT.
        /// </summary>
        public bool SuCallDriver(ref SuCDType rstSuCDType, ref uint pdwParam)
        {
            if (!m_bInitialized || !SuIsSupportedFunction(ref rstSuCDType))
            {
                return false;
            }
            pdwParam = StandInMachine.LanSwitchOn ? (1u << StandInMachine.LAN_SWITCH_BIT) : 0u;
            return true;
        }

        /// <summary>
        /// Controls a power-saving device: *_VID_DID packs the vendor id in the low 16 bits and
        /// the device id in the high 16, *_BIOS_TO_OS reads the power state (1 on, 0 off),
        /// POWER_* with 1 or 0 switches it, GET_USB_OPT_PORT_INDEX gives the USB port and
        /// LAN_SWITCH_NUM the LAN switch's bit. A call of another device returns false.
        /// </summary>
        public bool SuCallPowerSaving(SuPSDevTypeEnum enDev, SuPSCallTypeEnum enCallType, ref uint rdwParam)
        {
            StandInDevice device = null;
            switch (enDev)
            {
                case SuPSDevTypeEnum.E_SU_PS_DEVTYPE_LAN:
                    device = StandInMachine.Lan;
                    break;
                case SuPSDevTypeEnum.E_SU_PS_DEVTYPE_IDE_OPTICAL:
                    device = StandInMachine.IdeOptical;
                    break;
                case SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT:
                    device = StandInMachine.UsbOptical;
                    break;
            }
            if (!m_bInitialized || device == null || DeviceOfCall(enCallType) != enDev)
            {
                return false;
            }

            switch (enCallType)
            {
                case SuPSCallTypeEnum.E_SU_PS_GET_LAN_VID_DID:
                case SuPSCallTypeEnum.E_SU_PS_GET_IDE_OPTICAL_VID_DID:
                case SuPSCallTypeEnum.E_SU_PS_GET_USB_OPT_VID_DID:
                    rdwParam = (uint)(device.ProductId << 16) | (uint)device.VendorId;
                    return true;

                case SuPSCallTypeEnum.E_SU_PS_GET_LAN_BIOS_TO_OS:
                case SuPSCallTypeEnum.E_SU_PS_GET_IDE_OPTICAL_BIOS_TO_OS:
                case SuPSCallTypeEnum.E_SU_PS_GET_USB_OPT_BIOS_TO_OS:
                    rdwParam = device.Powered ? 1u : 0u;
                    return true;

                case SuPSCallTypeEnum.E_SU_PS_POWER_LAN:
                case SuPSCallTypeEnum.E_SU_PS_POWER_IDE_OPTICAL:
                case SuPSCallTypeEnum.E_SU_PS_POWER_USB_OPT:
                    if (rdwParam > 1)
                    {
                        return false;
                    }
                    device.Powered = (rdwParam == 1);
                    return true;

                case SuPSCallTypeEnum.E_SU_PS_GET_USB_OPT_PORT_INDEX:
                    rdwParam = (uint)device.PortIndex;
                    return true;

                case SuPSCallTypeEnum.E_SU_PS_LAN_SWITCH_NUM:
                    rdwParam = StandInMachine.LAN_SWITCH_BIT;
                    return true;
            }
            return false;
        }

        public bool SuRegWnd(IntPtr hWnd, SuRegWndTypeEnum dwMsgTypeFlags)
        {
            return false;
        }

        public void SuUnRegWnd(IntPtr hWnd)
        {
        }

        public bool SuCallVideo(SuCallVideoTypeEnum enCallType, IntPtr pBuffer, ref uint rdwBufferSize)
        {
            return false;
        }

        public bool SuGetSNCXFunctionChn(uint dwFunction, ref uint rdwChn)
        {
            return false;
        }

        public bool SuEnableSNCXEvents()
        {
            return false;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The device that a power-saving call belongs to.
        /// </summary>
        private static SuPSDevTypeEnum DeviceOfCall(SuPSCallTypeEnum enCallType)
        {
            switch (enCallType)
            {
                case SuPSCallTypeEnum.E_SU_PS_GET_LAN_VID_DID:
                case SuPSCallTypeEnum.E_SU_PS_GET_LAN_BIOS_TO_OS:
                case SuPSCallTypeEnum.E_SU_PS_POWER_LAN:
                case SuPSCallTypeEnum.E_SU_PS_LAN_SWITCH_NUM:
                    return SuPSDevTypeEnum.E_SU_PS_DEVTYPE_LAN;
                case SuPSCallTypeEnum.E_SU_PS_GET_IDE_OPTICAL_VID_DID:
                case SuPSCallTypeEnum.E_SU_PS_GET_IDE_OPTICAL_BIOS_TO_OS:
                case SuPSCallTypeEnum.E_SU_PS_POWER_IDE_OPTICAL:
                    return SuPSDevTypeEnum.E_SU_PS_DEVTYPE_IDE_OPTICAL;
                default:
                    return SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT;
            }
        }
        #endregion
    }
}
