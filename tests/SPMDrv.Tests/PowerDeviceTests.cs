using Microsoft.Win32;
using Sony.Utilities.SSL;
using Sony.Utilities.VPM.SPMCommon;
using Sony.Utilities.VPM.SPMDrv;
using Xunit;

namespace SPMDrv.Tests
{
    /// <summary>
    /// The optical drives (ids 1, 2) and the LAN controller (id 10) on the stand-in firmware.
    /// </summary>
    public class PowerDeviceTests
    {
        [Fact]
        public void UsbDrive_OffOnDc_OnOnAc_DcRefusedWithDisc()
        {
            using (CommanderSession session = new CommanderSession())
            {
                StandInDevice usb = StandInMachine.UsbOptical;

                session.Exec(CommandId.idUSBOpticalDevice, (int)CommandFlag.DC, 0);
                // A completed power-off reports NOCHANGE, not SUCCESS.
                Assert.True(session.WaitFor(CommandResult.NOCHANGE));
                Assert.False(usb.Powered);

                session.Exec(CommandId.idUSBOpticalDevice, (int)CommandFlag.AC, 0);
                Assert.True(session.WaitFor(CommandResult.SUCCESS));
                Assert.True(usb.Powered && usb.Enabled);

                // With a disc present the DC is refused and the drive keeps its power.
                usb.HasDisc = true;
                session.Exec(CommandId.idUSBOpticalDevice, (int)CommandFlag.DC, 0);
                Assert.True(session.WaitFor(CommandResult.OPERATION_NOT_SUPPORTED));
                Assert.True(usb.Powered);
            }
        }

        [Fact]
        public void UsbDrive_DcWithItsEnumKeyGone_StillPowersOff()
        {
            using (CommanderSession session = new CommanderSession())
            {
                StandInDevice usb = StandInMachine.UsbOptical;
                // Drops the last backslash segment, so an id such as A\B\C gives A\B and the whole
                // device entry under Enum is deleted.
                string usbId = usb.DeviceId.Substring(0, usb.DeviceId.LastIndexOf('\\'));
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Enum\" + usbId);

                session.Exec(CommandId.idUSBOpticalDevice, (int)CommandFlag.DC, 0);
                // Power-off is expected to succeed without the device's Enum key.
                Assert.True(session.WaitFor(CommandResult.NOCHANGE));
                Assert.False(usb.Powered);
            }
        }

        [Fact]
        public void IdeDrive_DefaultCommandOnEnabledDrive_Succeeds()
        {
            using (CommanderSession session = new CommanderSession())
            {
                // Flag 0 on a drive that is already enabled is expected to report SUCCESS and
                // leave it powered.
                session.Exec(CommandId.idIDEOpticalDevice, 0, 0);
                Assert.True(session.WaitFor(CommandResult.SUCCESS));
                Assert.True(StandInMachine.IdeOptical.Powered);
            }
        }

        [Fact]
        public void IdeDrive_DcWithDisc_IsRefused()
        {
            using (CommanderSession session = new CommanderSession())
            {
                StandInMachine.IdeOptical.HasDisc = true;
                session.Exec(CommandId.idIDEOpticalDevice, (int)CommandFlag.DC, 0);

                Assert.True(session.WaitFor(CommandResult.OPERATION_NOT_SUPPORTED));
                Assert.True(StandInMachine.IdeOptical.Powered);
            }
        }

        [Fact]
        public void Lan_ManualStandByWithSwitchOn_PowersOn()
        {
            using (CommanderSession session = new CommanderSession())
            {
                StandInDevice lan = StandInMachine.Lan;
                // Start the LAN controller off so that powering it on can be observed.
                lan.Powered = false;

                session.Exec(CommandId.idEthernetControler, 0, (int)DevicePowerOptions.ManualStandBy);
                // Polled rather than waited for by result, since only the device state is checked.
                Assert.True(CommanderSession.Poll(() => lan.Powered && lan.Enabled, 5000));
            }
        }

        [Fact]
        public void Terminate_PowersDevicesBackOn_OnlyAtTheEnd()
        {
            using (CommanderSession session = new CommanderSession())
            {
                // All devices start off, so any power seen later comes from Terminate.
                foreach (StandInDevice device in StandInMachine.Devices)
                {
                    device.Powered = false;
                }
                CommandId[] ids = { CommandId.idIDEOpticalDevice, CommandId.idUSBOpticalDevice, CommandId.idEthernetControler };

                foreach (CommandId id in ids)
                {
                    // With false, Terminate is expected to leave every device off.
                    DeviceCommander.Terminate(new CommandInfo { CommandID = (int)id }, false);
                }
                Assert.All(StandInMachine.Devices, device => Assert.False(device.Powered));

                foreach (CommandId id in ids)
                {
                    // With true, each device is powered and enabled again.
                    DeviceCommander.Terminate(new CommandInfo { CommandID = (int)id }, true);
                }
                Assert.All(StandInMachine.Devices, device => Assert.True(device.Powered && device.Enabled));
            }
        }
    }
}
