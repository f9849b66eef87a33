/*
 * Declares the contracts that device handlers implement. Each device runs commands, can be
 * terminated and reports its command id, and two extensions add power or state setting that
 * returns a CommandResult.
 */
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    internal delegate CommandResult DeviceChangeHandler( int nextStatus );

    interface IDevice
    {
        void ExecDeviceCmd( CommandInfo devCmd );

        void Terminate( bool bEnd );

        CommandId DeviceType
        {
            get;
        }
    }

    interface IDevicePowerChangeable : IDevice
    {
        CommandResult SetDevicePower( int devPower );
    }

    interface IDeviceStateChangeable : IDevice
    {
        CommandResult SetDeviceState( int devState );
    }
}
