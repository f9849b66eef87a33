using Sony.Utilities.SSL;
using Sony.Utilities.VPM.SPMCommon;
using Sony.Utilities.VPM.SPMDrv;
using Xunit;

namespace SPMDrv.Tests
{
    public class CommanderTests
    {
        [Fact]
        public void Lifecycle_KeepsLastResult_AndReleaseDropsQueuedChanges()
        {
            using (CommanderSession session = new CommanderSession())
            {
                session.Exec(CommandId.idColorQuality, 0, 16);
                // Read straight after Exec returns, so the colour change is expected to finish
                // inside the call.
                Assert.Equal(CommandResult.Color16Bit, session.Commander.LastCommandResult);

                // The IDE drive's power-off checks for about 1.5 s that the drive is idle; the USB
                // drive's waits behind it on the power thread.
                session.Exec(CommandId.idIDEOpticalDevice, (int)CommandFlag.DC, 0);
                session.Exec(CommandId.idUSBOpticalDevice, (int)CommandFlag.DC, 0);
                // Snapshot so the next assertion counts only the uninitialize caused by this
                // release.
                int uninitialized = StandInMachine.UninitializeCount;
                DeviceCommander.ReleaseInstance();

                Assert.Equal(uninitialized + 1, StandInMachine.UninitializeCount);
                // This poll is expected to time out: the USB drive stays powered for 3 s, so its
                // queued DC change never ran.
                Assert.False(CommanderSession.Poll(() => !StandInMachine.UsbOptical.Powered, 3000));
                // NOCHANGE is what a completed USB power-off reports, so its absence confirms the
                // change was dropped.
                Assert.DoesNotContain(CommandResult.NOCHANGE, session.Results);
                // Instance after a release is expected to build a new commander.
                Assert.NotSame(session.Commander, DeviceCommander.Instance);
            }
        }

        [Fact]
        public void NewerChangeForSameDevice_CancelsWaitingOne()
        {
            using (CommanderSession session = new CommanderSession())
            {
                // The IDE drive's DC holds the power thread, so the USB drive's DC below is still
                // waiting when its AC arrives.
                session.Exec(CommandId.idIDEOpticalDevice, (int)CommandFlag.DC, 0);
                session.Exec(CommandId.idUSBOpticalDevice, (int)CommandFlag.DC, 0);
                session.Exec(CommandId.idUSBOpticalDevice, (int)CommandFlag.AC, 0);

                Assert.True(session.WaitFor(CommandResult.SUCCESS));
                // Only the AC's SUCCESS shows; the replaced DC raised no NOCHANGE.
                Assert.DoesNotContain(CommandResult.NOCHANGE, session.Results);
                Assert.True(StandInMachine.UsbOptical.Powered);
            }
        }

        [Fact]
        public void CommandIdOutsideTheMap_IsDropped()
        {
            using (CommanderSession session = new CommanderSession())
            {
                // Ids 0 and 11 fall outside the map; neither these nor the two Terminate calls are
                // expected to throw or raise a result.
                session.Exec((CommandId)0, 0, 16);
                session.Exec((CommandId)11, 0, 16);
                DeviceCommander.Terminate(null, true);
                DeviceCommander.Terminate(new CommandInfo { CommandID = 11 }, true);

                session.Exec(CommandId.idColorQuality, 0, 16);
                // The single result shows that only the valid command raised CommandEnd.
                Assert.Equal(new[] { CommandResult.Color16Bit }, session.Results);
            }
        }
    }
}
