using System;
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// Class to implement <see cref="IDevice"/> for iLink device
    /// </summary>
    internal class ILinkDevice : IDeviceStateChangeable
    {
        /// <summary>
        /// Acts on the whole 1394 device class, not on one device instance.
        /// </summary>
        private static Guid m_ClassGuid = DeviceClassGuid.GUID_DEVCLASS_1394;

        /// <summary>
        /// Constructor. Do nothing here.
        /// </summary>
        public ILinkDevice()
        {
        }

        #region IDeviceStateChangeable Interface Implement
        /// <summary>
        /// Gets the type of device.
        /// </summary>
        /// <value>The type of device.</value>
        public CommandId DeviceType
        {
            get
            {
                return CommandId.idILinkDevice;
            }
        }

        /// <summary>
        /// Sets the state of the device.
        /// </summary>
        /// <param name="devState">0 - disable device; otherwise enable device.</param>
        /// <returns></returns>
        public CommandResult SetDeviceState(int devState)
        {
            bool isEnableDevice = devState == 0 ? false : true;

            // A class the service could not switch is reported as FAIL.
            if (!WCFClientWrapper.EnableDeviceClass(ref m_ClassGuid, isEnableDevice))
            {
                return CommandResult.FAIL;
            }
                            
            return CommandResult.Normal;
        }

        /// <summary>
        /// Execs the device CMD.
        /// </summary>
        /// <param name="devCmd">The device CMD.</param>
        public void ExecDeviceCmd(CommandInfo devCmd)
        {
            int Param = devCmd.Param1;
            if (Param == (int)CommandParam.ParamValue.Enable ||
                Param == (int)CommandParam.ParamValue.Disable)
            {
                //  set to change;
                DeviceStateThread.DeviceStateChange(this, Param);
            }
        }

        /// <summary>
        /// Called when [terminate].
        /// </summary>
        /// <param name="bEnd">if set to <c>true</c> [b end].</param>
        public void Terminate(bool bEnd)
        {
            //  Nothing to terminate;
        }
        #endregion
    }
}
