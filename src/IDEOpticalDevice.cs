/*
 * Controls power for an IDE optical drive and runs a 30-second auto-off timer. Each command,
 * whether a timer tick or an external one, goes through DevicePowerThread into SetDevicePower.
 * SetDevicePower maps the requested option onto a power direction, timer arming and two persistent
 * flags, then calls SetOptPower. SetOptPower combines firmware power-saving calls, checks for
 * loaded media and drive use, and Device Manager enable requests with rescans and sleeps. The
 * drive's device ID is resolved once from a firmware-derived hardware ID string and cached. A
 * power-off refused because of media or use re-arms the timer, so the off request is retried.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.IO;
using Sony.Utilities.SSL;
using Sony.Utilities.VPM.SPMCommon;
using System.Threading;

using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// IDEOpticalDevice class
    /// </summary>
    class IDEOpticalDevice : IDevicePowerChangeable
    {
        #region private

        /// <summary>
        /// ヘルパーパス
        /// </summary>
        private const string m_OptEnum = "IDE";
        
        /// <summary>
        /// 光学デバイス
        /// </summary>
        private string m_OptDeviceID = String.Empty;
        
        /// <summary>
        /// ベンダID
        /// </summary>
        private string m_HCID       = String.Empty;
        /// <summary>
        /// Static and passed by ref to DeviceManager.GetDevByHCID, so it is shared across
        /// instances.
        /// </summary>
        private static Guid m_OptClassGuid = DeviceClassGuid.GUID_DEVCLASS_CDROM;
        /// <summary>
        /// Persisted result of SetDevicePower's optEnable. It seeds optEnable on the next call and
        /// blocks auto-off arming on MediaEjected while it is true.
        /// </summary>
        private bool   m_bManualPower  = false;
        /// <summary>
        /// Persisted manualOn. While true, EjectRequest does not start the auto-off timer. It is
        /// reset to false by any option that does not set or carry it.
        /// </summary>
        private bool   m_bManualPowerOn = false;
        /// <summary>
        /// Set by MediaLoaded and cleared by MediaEjected or by the timer seeing the media gone. It
        /// lets the first tick after removal skip the power-off.
        /// </summary>
        private bool   m_IsMediaLoaded = false;

        /// <summary>
        /// 光学デバイス固有名
        /// </summary>
        private const string OPT_DEVICENAME = "CDROM0";

        /// <summary>
        /// 監視タイマー
        /// </summary>
        System.Timers.Timer m_AutoTimer = new System.Timers.Timer();
        #endregion
        /// <summary>
        /// Win32 GetDriveType; CheckMediaLoaded compares its result with 5 (DRIVE_CDROM).
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint GetDriveType(string lpRootPathName);    

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IDEOpticalDevice()
        {
            // 自動電源ＯＦＦ機能の初期化
            m_AutoTimer.Interval = 30000;                       // 制限時間（３０秒）
            // The timer starts disarmed. Because AutoReset keeps its default of true, it keeps
            // firing every 30 s until something disables it.
            m_AutoTimer.Enabled = false;  
            m_AutoTimer.Elapsed += new ElapsedEventHandler(AutoTimer_Elapsed);
        }

        /// <summary>
        /// AutoTimer_Elapsed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void AutoTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // If media was loaded and is now gone, this tick only clears the flag and leaves the
            // timer running, so the power-off comes on the next tick, 30 s later.
            if (m_IsMediaLoaded && !CheckMediaLoaded())
            {
                m_IsMediaLoaded = false;
                return;
            }
            // The timer is disarmed before the ManualOff is queued, so a refused power-off can
            // re-arm it for the retry.
            m_AutoTimer.Enabled = false;                       // 自動電源ＯＦＦ検知停止
            // メディア装着がなかった時、インベントハンドラを呼び出す。
            DevicePowerThread.DevicePowerChange(this, (int)DevicePowerOptions.ManualOff);
        }


        /// <summary>
        /// プロパティ
        /// </summary>
        public CommandId DeviceType
        {
            get
            {
                return CommandId.idIDEOpticalDevice;
            }
        }

        #region IDevicePowerChangeable メンバ

        /// <summary>
        /// 光学ドライブ電源、有効/無効を切り替える
        /// </summary>
        /// <param name="devPower">切り替えモード指定</param>
        /// <returns>結果</returns>
        public CommandResult SetDevicePower(int devPower)
        {
            CommandResult result = CommandResult.FAIL;
            // optEnable starts from the stored flag, so options that do not assign it keep the
            // previous value. manualOn starts false, so such options also reset m_bManualPowerOn.
            bool optEnable = m_bManualPower;
            bool manualOn  = false;
            bool bPower = true;
            bool bChange = false;
            
            switch ((DevicePowerOptions)devPower)
            {
                // Both options power the drive off. AutoOn marks optEnable true and keeps
                // manualOn, while ManualOff clears optEnable.
                case DevicePowerOptions.AutoOn:     // 優先設定ＯＮ
                case DevicePowerOptions.ManualOff:  // 手動ＯＦＦ
                    if ((int)DevicePowerOptions.AutoOn == devPower)
                    {
                        manualOn = m_bManualPowerOn;
                        optEnable = true;
                    }
                    else
                    {
                        optEnable = false;
                    }
                    m_AutoTimer.Enabled = false;                       // 自動電源ＯＦＦ検知停止
                    bPower = false;
                    bChange = true;
                    break;
                // Both options power on, set both flags, and stop the auto-off timer.
                case DevicePowerOptions.AutoStandBy:        // 優先設定ＳＴＢＹ
                case DevicePowerOptions.ManualOn:   // 手動ＯＮ
                    manualOn = true;
                    optEnable = true;
                    m_AutoTimer.Enabled = false;                       // 自動電源ＯＦＦ検知停止
                    bPower = true;
                    bChange = true;
                    break;
                // Powers on but leaves optEnable false. The timer is armed only after a SUCCESS
                // result below.
                case DevicePowerOptions.ManualStandBy:
                    optEnable = false;
                    m_AutoTimer.Enabled = false;                       // 自動電源ＯＦＦ検知停止
                    bPower = true;
                    bChange = true;
                    break;
                // The timer is armed only when it is not already running, the drive is not flagged
                // as enabled, and no media is detected.
                case DevicePowerOptions.MediaEjected:
                    m_IsMediaLoaded = false;
                    if (!m_AutoTimer.Enabled && !optEnable && !CheckMediaLoaded())
                    {
                        m_AutoTimer.Enabled = true;                            // 自動電源ＯＦＦ検知開始
                    }
                    manualOn = m_bManualPowerOn;
                    break;
                case DevicePowerOptions.MediaLoaded:
                    m_IsMediaLoaded = true;
                    if (m_AutoTimer.Enabled)
                    {
                        m_AutoTimer.Enabled = false;
                    }
                    manualOn = m_bManualPowerOn;
                    break;
                // Without manual-on, this clears optEnable and restarts the countdown from zero,
                // because disabling and re-enabling a System.Timers.Timer resets its interval.
                case DevicePowerOptions.EjectRequest:
                    if (!m_bManualPowerOn)
                    {
                        optEnable = false;
                        m_AutoTimer.Enabled = false;
                        m_AutoTimer.Enabled = true; 
                    }
                    manualOn = m_bManualPowerOn;
                    break;
                // Options that only touch the timer leave bChange false, so SetOptPower is not
                // called and the result stays FAIL. Values outside this switch behave the same
                // way.
                case DevicePowerOptions.OptAutoTimeOut:
                    if (m_AutoTimer.Enabled)
                    {
                        m_AutoTimer.Enabled = false;
                    }
                    manualOn = m_bManualPowerOn;
                    break;
            }
            if (bChange)
            {
                result = SetOptPower(bPower);
                if (CommandResult.OPERATION_NOT_SUPPORTED == result)
                {
                    // For an AutoOn power-off refused because of media or use that changed
                    // optEnable, the flag is cleared and a fresh countdown is started so the off
                    // is retried.
                    if ((int)DevicePowerOptions.AutoOn == devPower && m_bManualPower != optEnable)
                    {
                        m_AutoTimer.Enabled = false;
                        m_AutoTimer.Enabled = true;     // 自動監視
                        optEnable = false;
                    }
                    // A refused ManualOff, which the timer itself queues, reports FAIL and
                    // restarts the 30 s countdown. The drive therefore keeps retrying until the
                    // media or use is gone.
                    if ((int)DevicePowerOptions.ManualOff == devPower)
                    {
                        result = CommandResult.FAIL;
                        m_AutoTimer.Enabled = false;
                        m_AutoTimer.Enabled = true;     // 自動監視
                    }
                }
                else if (CommandResult.NOCHANGE == result)
                {
                    // NOCHANGE means the drive is already under the non-OS state or was just
                    // powered off, so auto-off monitoring stops.
                    if (m_AutoTimer.Enabled)
                    {
                        m_AutoTimer.Enabled = false;
                    }
                }
                else if (CommandResult.SUCCESS == result)
                {
                    if (DevicePowerOptions.ManualStandBy == (DevicePowerOptions)devPower)
                    {
                        m_AutoTimer.Enabled = false;                       // 自動電源ＯＦＦ検知停止
                        m_AutoTimer.Enabled = true;                        // 自動電源ＯＦＦ検知開始
                    }
                }
            }
            // The flags are written even when the power change failed, so the next call starts
            // from the new state.
            m_bManualPower = optEnable;
            m_bManualPowerOn = manualOn;
            return result;
        }
        
        #endregion 

        #region IDevice メンバ

        public void ExecDeviceCmd(CommandInfo devParam)
        {
            GetOptDeviceID();

            int param1 = devParam.Param1;

            // The flag overrides Param1 for every listed case. Any other flag passes Param1
            // through unchanged.
            switch (devParam.Flag)
            {
                case (int)CommandFlag.AC:
                    param1 = (int)DevicePowerOptions.ManualOn;
                    break;

                case (int)CommandFlag.DC:
                    param1 = (int)DevicePowerOptions.AutoOn;
                    break;

                case (int)CommandFlag.SPINUP:
                    param1 = (int)DevicePowerOptions.MediaLoaded;
                    break;

                case (int)CommandFlag.SPINDOWN:
                    param1 = (int)DevicePowerOptions.MediaEjected;
                    break;

                case (int)CommandFlag.EjectRequest:
                    // リムーバブルメディアが装着されていない時は、電源を復帰する。
                    if (param1 == (int)DevicePowerOptions.Default) // フラグが0
                    {
                        param1 = (int)DevicePowerOptions.EjectRequest;
                    }
                    else
                    {
                        return;
                    }
                    break;

                case (int)CommandFlag.AutoStandBy:
                    param1 = (int)DevicePowerOptions.OptAutoTimeOut;
                    break;

                default:
                    break;
            }

            // フラグが設定されていない時は、パラメータをデフォルト値に設定。
            if (devParam.Flag == 0 && param1 == (int)DevicePowerOptions.Default) // フラグが0
            {
                param1 = (int)DevicePowerOptions.ManualStandBy;
            }

            DevicePowerThread.DevicePowerChange(this, param1);
        }
        
        #endregion

        #region IDeviceTerminater メンバ

        public void Terminate(bool bEnd)
        {
            if (!bEnd) { return; }

            // コントロールクラスからnullを返却されたら、処理を抜ける
            BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
            if (instance == null) { return; }

            // BIOS→OS引継ぎ状態を取得
            uint pwrOpt = 1;
            if (!instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_IDE_OPTICAL,                    // デバイスタイプ
                                            SuPSCallTypeEnum.E_SU_PS_GET_IDE_OPTICAL_BIOS_TO_OS,            // 処理
                                            ref pwrOpt))
            {
                return;
            }

            // Power is restored only when firmware reports handover value 0.
            if (pwrOpt != 0) { return; }

            // 光学デバイスをONするか
            pwrOpt = 1;
            if (!instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_IDE_OPTICAL,                    // デバイスタイプ
                                            SuPSCallTypeEnum.E_SU_PS_POWER_IDE_OPTICAL,                     // 処理
                                            ref pwrOpt))
            {
                return;
            }

            // 光学ドライブが見えるまでWaitする
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(2000);
                DeviceManager.ScanDevList();
                Thread.Sleep(500);
                GetOptDeviceID();
                if (!String.IsNullOrEmpty(m_OptDeviceID))
                {
                    break;
                }

            }
            // DeviceManager.ScanDevList()で光学ドライブが表示されなかった場合、
            // デバイスマネージャから強制的に認識させる
            GetOptDeviceID();
            if (!String.IsNullOrEmpty(m_OptDeviceID))
            {
                // Force-enables through DeviceManager directly, then waits another 2 s and rescans
                // so that the drive is enumerated.
                DeviceManager.EnableDevice(this.m_OptDeviceID, true, false);
            }

            Thread.Sleep(2000);
            // ２秒後に再ScanDevListする
            DeviceManager.ScanDevList();
        }

        #endregion

        #region private

        /// <summary>
        /// 光学ドライブの電源を制御
        /// </summary>
        /// <param name="devEnable">有効/無効</param>
        /// <returns>結果</returns>
        private CommandResult SetOptPower(bool devEnable)
        {
            CommandResult result = CommandResult.FAIL;

            // コントロールクラスからnullを返却されたら、処理を抜ける
            BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
            // With no singleton the result is FAIL, whatever the direction.
            if (instance == null) { return result; }

           if (devEnable)
           {
                bool ignoreSameState = true;
                GetOptDeviceID();

                // If the ID is known and the device is already enabled, the result is SUCCESS
                // without any firmware call.
                if ((!String.IsNullOrEmpty(m_OptDeviceID)) && devEnable == DeviceManager.IsDeviceEnable(m_OptDeviceID))
                {
                    ignoreSameState = false;
                    result = CommandResult.SUCCESS;
                }

                if(ignoreSameState)
                { 
                    uint pwrOpt = 1;
                    // Firmware power 1 is requested first. The enable loop runs only if this call
                    // succeeds; otherwise the result stays FAIL.
                    if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_IDE_OPTICAL,
                                                   SuPSCallTypeEnum.E_SU_PS_POWER_IDE_OPTICAL,
                                                   ref pwrOpt))
                    {
                        int i = 0;
                        // The body runs up to 6 times (i from 0 to 5). A pass either enables the
                        // known device after two 0.5 s waits around a rescan, or waits 2 s and
                        // rescans when the ID is still unknown. It stops as soon as the enable
                        // state matches.
                        do
                        {
                            GetOptDeviceID();
                            if (!String.IsNullOrEmpty(m_OptDeviceID))
                            {
                                // SleepでDevice側の準備待ち
                                Thread.Sleep(500);
                                WCFClientWrapper.ScanDevList();
                                Thread.Sleep(500);

                                WCFClientWrapper.EnableDeviceGeneral(m_OptDeviceID, devEnable); // デバイスマネージャ有効化要求
                            }
                            else
                            {
                                Thread.Sleep(2000);
                                WCFClientWrapper.ScanDevList();
                            }
                           if (devEnable == DeviceManager.IsDeviceEnable(m_OptDeviceID))
                           {
                               break;
                           }
                        }
                        while (i++ < 5);

                        Thread.Sleep(2000);
                        // 光学ドライブの列挙
                        WCFClientWrapper.ScanDevList();

                        // SUCCESS is returned once the firmware call succeeded, even if the loop
                        // ran out without seeing the device enabled.
                        result = CommandResult.SUCCESS;
                    }
                }
            }
            else
            {
                // BIOS→OS引継ぎ状態を取得
                uint uiCmdNum = 1;
                if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_IDE_OPTICAL,             // デバイスタイプ
                                               SuPSCallTypeEnum.E_SU_PS_GET_IDE_OPTICAL_BIOS_TO_OS,     // 処理
                                               ref uiCmdNum))
                {

                    // BIOS→OS引継ぎ受けなし
                    if (uiCmdNum == 1)
                    {
                        // Loaded media or a drive in use refuses the power-off with
                        // OPERATION_NOT_SUPPORTED. SetDevicePower uses that result to re-arm the
                        // auto-off timer.
                        if (CheckMediaLoaded() || CheckOPTInUse())
                        {
                            result = CommandResult.OPERATION_NOT_SUPPORTED;
                        }
                        else
                        {
                            GetOptDeviceID();
                            if (!String.IsNullOrEmpty(m_OptDeviceID))
                            {
                                // The order is Device Manager disable, a 0.5 s wait, a rescan,
                                // then firmware power 0. NOCHANGE reports a successful firmware
                                // off, and with no known ID the result stays FAIL.
                                WCFClientWrapper.EnableDeviceGeneral(m_OptDeviceID, devEnable);
                                // SleepでDevice側の準備待ち
                                Thread.Sleep(500);
                                WCFClientWrapper.ScanDevList();
                                uiCmdNum = 0;
                                if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_IDE_OPTICAL,
                                                               SuPSCallTypeEnum.E_SU_PS_POWER_IDE_OPTICAL,
                                                               ref uiCmdNum))
                                {
                                    result = CommandResult.NOCHANGE;
                                }

                                Thread.Sleep(2000);

                                WCFClientWrapper.ScanDevList(); // 光学ドライブの列挙
                            }
                        }
                    }
                    else
                    {
                        result = CommandResult.NOCHANGE;
                     
                        WCFClientWrapper.ScanDevList();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// メディア装着チェック
        /// </summary>
        /// <returns>メディア装着有無</returns>
        private bool CheckMediaLoaded()
        {
            // デバイスからOSへ制御を引き継ぎしているかのチェック
            BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
            if (instance == null)
            {
                return false;
            }
            uint uiCmdNum = 1;
            // Reports media only when firmware returns handover value 1. A failed query or any
            // other value gives false.
            if (!instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_IDE_OPTICAL,            // デバイスタイプ
                                            SuPSCallTypeEnum.E_SU_PS_GET_IDE_OPTICAL_BIOS_TO_OS,    // 処理
                                            ref uiCmdNum))
            {
                return false;
            }
            else
            {
                // BIOS→OS引継ぎ受けなし
                if (uiCmdNum != 1)
                {
                    return false;
                }
            }
            GetOptDeviceID();
            
            bool result = false;
            // Only the first logical drive of CD-ROM type is checked. Later optical drives are
            // ignored, and with none the result is false.
            if (DeviceManager.IsDeviceEnable(m_OptDeviceID))
            {
                string[] drives = Directory.GetLogicalDrives();
                for (int i = 0; i < drives.Length; i++)
                {
                    if (5 == GetDriveType(drives[i]))       // GetDriveTypeでメディア装着チェック
                    {
                        result = DeviceManager.OptHasMediaLoaded(drives[i]);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 光学ドライブが動作中かどうかチェック
        /// </summary>
        /// <returns>動作中かどうか</returns>
        private bool CheckOPTInUse()
        {
            bool ret = false;

            // Up to 3 checks, with 500 ms after each miss, so a drive that stays idle costs about
            // 1.5 s.
            for (int count = 0; count < 3; count++)
            {
                ret = DeviceManager.OptHasDisc(OPT_DEVICENAME) ||
                      DeviceManager.IsOptOpen(OPT_DEVICENAME);
                if (ret)
                {
                    break;
                }
                Thread.Sleep(500);
            }
            return ret;
        }

        /// <summary>
        /// 光学デバイスID取得
        /// </summary>
        private void GetOptDeviceID()
        {
            // The lookup is skipped once an ID is cached. It needs the hardware ID from GetHCID,
            // so a failed firmware query leaves both empty and the lookup is retried later.
            if (string.IsNullOrEmpty(m_OptDeviceID))
            {
                // optical HCを取得
                GetHCID();

                // 光学デバイスIDを取得
                if (!String.IsNullOrEmpty(m_HCID))
                {
                    DeviceManager.GetDevByHCID(ref m_OptClassGuid, m_OptEnum, m_HCID, ref m_OptDeviceID);
                }
            }
        }

        /// <summary>
        /// ベンダーIDを取得
        /// HCIDのセットを行います。
        /// </summary>
        private void GetHCID()
        {
            if (string.IsNullOrEmpty(m_HCID))
            {
                uint venId = 0;
                uint devId = 0;
                uint param = 0;

                BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;

                // HCを実行し、Vendor ID、Device ID が格納されたDWORD(32bit)を取得
                if (instance != null &&
                    instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_IDE_OPTICAL,    // デバイスタイプ
                                               SuPSCallTypeEnum.E_SU_PS_GET_IDE_OPTICAL_VID_DID,//処理
                                               ref param))
                {
                    // The low 16 bits are the vendor ID and the high 16 bits the device ID. For
                    // example, 0x12345678 gives "VEN_5678&DEV_1234" through the four-digit
                    // uppercase hex format.
                    uint TmpMask = 0x0000FFFF;
                    venId = param & TmpMask;
                    devId = param >> 16 & TmpMask;

                    // HCID作成; left empty when the query fails, so the next call asks again.
                    m_HCID = String.Format("VEN_{0:X4}&DEV_{1:X4}", venId, devId);
                }
            }
        }
        #endregion
    }
}
