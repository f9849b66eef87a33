using Sony.Utilities.VPM.SPMCommon;
using Xunit;

namespace SPMDrv.Tests
{
    /// <summary>
    /// The enable/disable path of ids 3 to 7, up to the WCF call (which Mono can't make).
    /// </summary>
    public class StateDeviceTests
    {
        [Fact]
        public void EnableWithoutSpecInfo_ModemSucceeds_MemoryStickFails_OtherParamsQueueNothing()
        {
            using (CommanderSession session = new CommanderSession())
            {
                session.Exec(CommandId.idModemDevice, 0, 1);
                Assert.True(session.WaitFor(CommandResult.Succeeded));

                // The state thread runs in order, so the modem's change would end before this FAIL.
                session.Exec(CommandId.idModemDevice, 0, 2);
                session.Exec(CommandId.idMSCardDevice, 0, 1);
                Assert.True(session.WaitFor(CommandResult.FAIL));
                Assert.Equal(new[] { CommandResult.Succeeded, CommandResult.FAIL }, session.Results);
            }
        }
    }
}
