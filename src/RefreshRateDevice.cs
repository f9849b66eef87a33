/*
 * Applies refresh-rate commands through GdiAPIStaticWrapper and records the outcome on
 * DeviceCommander as HIGHEST or FALLBACK. The highest supported rate is queried on the first
 * command and compared with the rate that was set.
 */
using Sony.Utilities.SSL;
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// フレームとレート変更デバイスを実現
    /// </summary>
    class RefreshRateDevice : IDevice
    {
        /// <summary>
        /// -1 means not yet queried. The lookup repeats on every command while the cached value
        /// stays below 0.
        /// </summary>
        private int m_SupporedFreq = -1;
 
        const int RR_PREHIGHLEVEL = 59;

        /// <summary>
        /// プロパティ
        /// </summary>
        public CommandId DeviceType
        {
            get
            {
                return CommandId.idRefreshRate;
            }
        }

        #region IDevice メンバ

        public void ExecDeviceCmd(CommandInfo devCmd)
        {
            if (m_SupporedFreq < 0)
            {
                //利用可能な最高リフレッシュレートを取得しておきます
                m_SupporedFreq = GdiAPIStaticWrapper.GetRefreshRate((int)RefreshRates.HighMaximum);
            }
            
            CommandResult ret = CommandResult.FAIL;
            
            int param1 = devCmd.Param1;

            // Any value other than the dummy default updates LastCommandResult, including values
            // that match no case and so leave FAIL.
            if (param1 != (int)RefreshRates.DummyforDefaultValue)   // デフォルトなし
            {
                switch (param1)
                {
                    case (int)RefreshRates.HighMaximum:
                        // Sets the cached maximum, so a successful set here always reports
                        // HIGHEST.
                        param1 = m_SupporedFreq;
                        if (GdiAPIStaticWrapper.SetRefreshRate(param1))
                        {
                            if (param1 == m_SupporedFreq)
                            {
                                ret = CommandResult.HIGHEST;
                            }
                            else
                            {
                                ret = CommandResult.FALLBACK;
                            }
                        }
                        break;

                    case RR_PREHIGHLEVEL:  
                    case (int)RefreshRates.High:
                        if (GdiAPIStaticWrapper.SetRefreshRate(param1))    
                        {
                            // For High or RR_PREHIGHLEVEL, the result is HIGHEST only if the value
                            // equals the cached maximum and FALLBACK otherwise. For example, with
                            // a cached maximum of 60, setting 59 gives FALLBACK.
                            if (param1 == m_SupporedFreq)
                            {
                                ret = CommandResult.HIGHEST;
                            }
                            else
                            {
                                ret = CommandResult.FALLBACK;
                            }
                        }
                        break;
                }

                DeviceCommander dcmd = DeviceCommander.Instance;
                if (dcmd != null)
                {
                    dcmd.LastCommandResult = ret;
                }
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
