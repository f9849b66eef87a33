using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// Class to implement <see cref="IDevice"/> for PC card slot device
    /// </summary>
    internal class PCCardSlotDevice : IDeviceStateChangeable
    {
        #region Member Variables

        /// <summary>
        /// The first command's SpecInfo fixes the device id for the life of this instance; later
        /// commands do not change it.
        /// </summary>
        private string m_DeviceId = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor. Do nothing here.
        /// </summary>
        public PCCardSlotDevice()
        {
        }

        #endregion

        #region IDeviceStateChangeable Interface Implement
        /// <summary>
        /// Gets the type of device.
        /// </summary>
        /// <value>The type of device.</value>
        public CommandId DeviceType
        {
            get
            {
                return CommandId.idPCCardSlot;
            }
        }

        /// <summary>
        /// Sets the state of the device.
        /// </summary>
        /// <param name="devState">0 - disable device; otherwise enable device.</param>
        /// <returns></returns>
        public CommandResult SetDeviceState(int devState)
        {
            // If no id has been received yet, nothing happens and the result is still Normal.
            if (!string.IsNullOrEmpty(m_DeviceId))
            {
                bool isEnableDevice = devState == 0 ? false : true;

                WCFClientWrapper.EnableDevice(m_DeviceId, isEnableDevice);
            }

            return CommandResult.Normal;
        }


        /// <summary>
        /// Execs the device CMD.
        /// </summary>
        /// <param name="devCmd">The device CMD.</param>
        public void ExecDeviceCmd(CommandInfo devCmd)
        {
            if (string.IsNullOrEmpty(m_DeviceId))
            {
                m_DeviceId = devCmd.SpecInfo;
            }

            int Param1 = devCmd.Param1;
            // Only the Enable and Disable values are queued; any other parameter is ignored.
            if (Param1 == (int)CommandParam.ParamValue.Enable ||
                Param1 == (int)CommandParam.ParamValue.Disable)
            {
                //  set to change;
                DeviceStateThread.DeviceStateChange(this, Param1);
            }
        }

        /// <summary>
        /// Called when [terminate].
        /// </summary>
        /// <param name="bEnd">if set to <c>true</c> [b end].</param>
        public void Terminate(bool bEnd)
        {
            
        }
        #endregion
    }
}
