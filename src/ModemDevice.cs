/*
 * Handles enable and disable commands for a single modem device. ExecDeviceCmd records the device
 * ID from the first command that carries one, then passes Enable or Disable requests to
 * DeviceStateThread. SetDeviceState sends the chosen state for that ID through
 * WCFClientWrapper.EnableDevice.
 */
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    class ModemDevice : IDeviceStateChangeable
    {
        #region constructors
        public ModemDevice()
        { }
        #endregion

        #region IDevice members

        public CommandId DeviceType
        {
            get { return CommandId.idModemDevice; }    // 7
        }

        // Set device state(enabled or disabled)
        public CommandResult SetDeviceState( int devState )
        {
            // If no ID has been recorded yet, no request is sent, but Succeeded is still returned.
            if( false == string.IsNullOrEmpty( m_DeviceId ) )
            {
                // Zero disables the device; any other value, such as 1, enables it.
                bool bState = ( 0 == devState ) ? false : true;
                WCFClientWrapper.EnableDevice( m_DeviceId, bState );   //wcf-proxy
            }

            return CommandResult.Succeeded;
        }

        public void ExecDeviceCmd( CommandInfo devCmd )
        {
            // The ID is kept from the first command with a non-empty SpecInfo, and later values
            // are ignored.
            if( true == string.IsNullOrEmpty( m_DeviceId ) )
            {
                m_DeviceId = devCmd.SpecInfo;
            }

            int nNextStatus = devCmd.Param1;
            // Any Param1 other than Enable or Disable is dropped.
            if( ( (int)CommandParam.ParamValue.Enable == nNextStatus || (int)CommandParam.ParamValue.Disable == nNextStatus ) )
            {
                DeviceStateThread.DeviceStateChange( this, nNextStatus );  //send request disbale/enable  device
            }
        }

        public void Terminate( bool bEnd )
        {
        }

        #endregion

        #region members
        string m_DeviceId = string.Empty;
        #endregion
    }
}
