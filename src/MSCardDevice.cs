/*
 * Enables or disables a memory-card device through the WCF service. ExecDeviceCmd takes the device
 * ID from the first command's SpecInfo and passes only the Enable or Disable value to
 * DeviceStateThread, which calls back into SetDeviceState. Terminate does nothing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Sony.Utilities.SSL;
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// MSCardDevice Class
    /// </summary>
    class MSCardDevice : IDeviceStateChangeable
    {
        /// <summary>
        /// MemoryStickPro デバイスID
        /// </summary>
        private string m_DeviceId = String.Empty;

        public MSCardDevice()
        {
        }


        #region IDevice メンバ

        public CommandId DeviceType
        {
            get
            {
                return CommandId.idMSCardDevice;
            }
        }

        #endregion

        #region IDeviceStateChangeable メンバ

        /// <summary>
        /// Returns Succeeded when the service did the enable or disable, else FAIL; with no cached
        /// device ID nothing is sent.
        /// </summary>
        public CommandResult SetDeviceState(int devState)
        {
            if (!string.IsNullOrEmpty(m_DeviceId))
            {
                // Any nonzero state enables, and 0 disables.
                bool enable = (0 == devState) ? false : true;

                if (WCFClientWrapper.EnableDevice(m_DeviceId,enable))
                {
                    return CommandResult.Succeeded;
                }
            }
            return CommandResult.FAIL;
        }

        #endregion

        #region IDevice メンバ

        public void ExecDeviceCmd(CommandInfo devCmd)
        {
            // Only the first command's SpecInfo is kept. Later commands cannot change the ID once
            // it is non-empty.
            if (string.IsNullOrEmpty(m_DeviceId))
            {
                m_DeviceId = devCmd.SpecInfo;
            }
            
            int param1 = devCmd.Param1;
            
            // Values other than Disable and Enable are ignored, and nothing is queued.
            switch (param1)
            {
                case (int)DeviceStateOptions.Disable:
                case (int)DeviceStateOptions.Enable:
                    DeviceStateThread.DeviceStateChange(this, param1);
                    break;
            }
        }

        #endregion

        #region IDeviceTerminater メンバ

        
        public void Terminate(bool bEnd)
        {
           // 特に処理は必要無し
            return;
        }

        #endregion
    }
}
