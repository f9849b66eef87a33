using Sony.Utilities.VPM.SPMCommon;
using Xunit;

namespace SPMDrv.Tests
{
    public class DisplayTests
    {
        [Fact]
        public void ColourQuality_Sets16And32_Ignores24()
        {
            using (CommanderSession session = new CommanderSession())
            {
                session.Exec(CommandId.idColorQuality, 0, 16);
                Assert.Equal(16, GdiAPIStaticWrapper.ColorBits);
                session.Exec(CommandId.idColorQuality, 0, 32);
                Assert.Equal(32, GdiAPIStaticWrapper.ColorBits);
                session.Exec(CommandId.idColorQuality, 0, 24);
                // 24 bits is not applied: the depth stays 32 and no third result is raised.
                Assert.Equal(32, GdiAPIStaticWrapper.ColorBits);

                Assert.Equal(new[] { CommandResult.Color16Bit, CommandResult.Color32Bit }, session.Results);
            }
        }

        [Fact]
        public void RefreshRate_HighestFallbackAndFail()
        {
            using (CommanderSession session = new CommanderSession())
            {
                session.Exec(CommandId.idRefreshRate, 0, (int)RefreshRates.HighMaximum);
                Assert.Equal(75, GdiAPIStaticWrapper.RefreshRate);
                session.Exec(CommandId.idRefreshRate, 0, (int)RefreshRates.High);
                // High settles on 60, reported as FALLBACK.
                Assert.Equal(60, GdiAPIStaticWrapper.RefreshRate);
                // Of this call and the next, only one raises a result, FAIL, and the rate stays at
                // 60.
                session.Exec(CommandId.idRefreshRate, 0, 59);
                session.Exec(CommandId.idRefreshRate, 0, (int)RefreshRates.DummyforDefaultValue);
                Assert.Equal(60, GdiAPIStaticWrapper.RefreshRate);

                Assert.Equal(new[] { CommandResult.HIGHEST, CommandResult.FALLBACK, CommandResult.FAIL }, session.Results);
            }
        }
    }
}
