using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// Class to implement <see cref="IDevice"/> for Color Quality (16bit or 32bit) Device
    /// </summary>
    internal class ColorQualityDevice : IDevice
    {

        #region Constant Definition

        private const int DEFAULT_QUALLITY = 32;
        #endregion

        /// <summary>
        /// Constructor. Do nothing here.
        /// </summary>
        public ColorQualityDevice()
        {
        }

        #region IDevice Interface Implement
        /// <summary>
        /// Gets the type of device.
        /// </summary>
        /// <value>The type of device.</value>
        public CommandId DeviceType
        {
            get
            {
                return CommandId.idColorQuality;
            }
        }

        /// <summary>
        /// Execs the device CMD.
        /// </summary>
        /// <param name="devCmd">The device command. (command id + device path + value)</param>
        public void ExecDeviceCmd(CommandInfo devCmd)
        {
            CommandResult lastResult = CommandResult.Normal;

            int colorQuality = devCmd.Param1;
            // 0xFFFF means "no change": nothing is set and no result is reported.
            if (colorQuality != 0xFFFF)
            {
                switch (colorQuality)
                {
                    case 16:
                        {
                            if (GdiAPIStaticWrapper.SetDisplayColor(colorQuality))
                            {
                                lastResult = CommandResult.Color16Bit;
                            }
                            break;
                        }
                    // Only 16 and 32 are accepted. Any other value, or a failed SetDisplayColor,
                    // leaves the result as Normal, and the commander does not report Normal
                    // results.
                    case DEFAULT_QUALLITY:
                        {
                            if (GdiAPIStaticWrapper.SetDisplayColor(colorQuality))
                            {
                                lastResult = CommandResult.Color32Bit;
                            }
                            break;
                        }
                    default:
                        break;
                }

                DeviceCommander dc = DeviceCommander.Instance;
                if (dc != null)
                {
                    dc.LastCommandResult = lastResult;
                }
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
