/*
 * Controls power for a USB optical drive through firmware power-saving calls and runs a 30-second
 * auto-off timer. Commands reach SetDevicePower through DevicePowerThread, including the timer's
 * own ManualOff. SetDevicePower chooses the power direction and timer arming, and SetOptPower
 * either power-cycles the port or removes the device and cuts power. The device's USB instance ID
 * comes from firmware vendor, device and port values and is cached. The mounted drive string is
 * found by matching registry MountedDevices data against that ID's instance subkeys. A power-off
 * refused because of media or use restarts the timer so the off is retried.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Microsoft.Win32;
using Sony.Utilities.SSL;
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// USBOpticalDevice class
    /// </summary>
    class USBOpticalDevice : IDevicePowerChangeable
    {
        #region private
        
        /// <summary>
        /// レジストリ関連
        /// </summary>
        private const string REG_PATH_ENUMUSB = @"SYSTEM\CurrentControlSet\Enum\USB\";
        /// <summary>
        /// Its \DosDevices\ values hold binary data that is searched for the device's instance
        /// subkey names.
        /// </summary>
        private const string REG_PATH_MOUNTEDDEVICES = @"SYSTEM\MountedDevices";

        /// <summary>
        /// 外付け光学ドライブ
        /// </summary>
        private string m_OptDeviceID = String.Empty;

        /// <summary>
        /// 光学フラグ
        /// </summary>
        private bool m_bManualPower = false;

        /// <summary>
        /// Retry count and interval in ms passed to DeviceManager.RemoveUSBOpt: 10 tries, 200 ms
        /// apart.
        /// </summary>
        private int MAX_RETRYCNT = 10;
        private int MAX_RETRYINTERVAL = 200;   //[ms]

        /// <summary>
        /// 監視タイマー
        /// </summary>
        System.Timers.Timer m_AutoTimer = new System.Timers.Timer();
        #endregion
        
        #region public 
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public USBOpticalDevice()
        {
            // 自動電源ＯＦＦ機能の初期化
            m_AutoTimer.Interval = 30000;                       // 制限時間（３０秒）
            // AutoReset keeps its default of true, so once armed the timer fires every 30 s until
            // it is disabled.
            m_AutoTimer.Enabled = false;
            m_AutoTimer.Elapsed += new ElapsedEventHandler(AutoTimer_Elapsed);
        }

        private void AutoTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Disarmed before the ManualOff is queued, so a refused power-off can re-arm it.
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
                return CommandId.idUSBOpticalDevice;
            }
        }

        #endregion

        #region IDevicePowerChangeable メンバ

        /// <summary>
        /// 光学ドライブ電源、有効/無効を切り替える
        /// </summary>
        /// <param name="devPower">切り替えモード指定</param>
        /// <returns>結果</returns>
        public CommandResult SetDevicePower(int devPower)
        {
            CommandResult result = CommandResult.FAIL;
            // Options that do not set bChange never reach SetOptPower, so their result stays FAIL.
            bool optEnable = true;

            bool bChange = false;
            switch ((DevicePowerOptions)devPower)
            {
                // Both options power off. AutoOn sets m_bManualPower, which later keeps
                // MediaEjected and EjectRequest from arming the timer.
                case DevicePowerOptions.AutoOn:     // 優先設定ＯＮ
                case DevicePowerOptions.ManualOff:  // 手動ＯＦＦ
                    if ((int)DevicePowerOptions.AutoOn == devPower)
                    {
                        m_bManualPower = true;
                    }
                    else
                    {
                        m_bManualPower = false;
                    }
                    m_AutoTimer.Enabled = false;                       // 自動電源ＯＦＦ検知停止
                    optEnable = false;
                    bChange = true;
                    break;

                case DevicePowerOptions.AutoStandBy:        // 優先設定ＳＴＢＹ
                case DevicePowerOptions.ManualOn:   // 手動ＯＮ
                    m_bManualPower = true;
                    m_AutoTimer.Enabled = false;                       // 自動電源ＯＦＦ検知停止
                    optEnable = true;
                    bChange = true;
                    break;

                // Powers on and starts the 30 s countdown right away, so the drive turns off
                // unless media is loaded first.
                case DevicePowerOptions.ManualStandBy:
                    m_bManualPower = false;
                    m_AutoTimer.Enabled = false;                       // 自動電源ＯＦＦ検知停止
                    optEnable = true;
                    bChange = true;
                    m_AutoTimer.Enabled = true;                        // 自動電源ＯＦＦ検知開始
                    break;

                // The timer is armed only when it is not running and manual power is off.
                case DevicePowerOptions.MediaEjected:
                    if (!m_AutoTimer.Enabled && !m_bManualPower)
                    {
                        m_AutoTimer.Enabled = false;
                        m_AutoTimer.Enabled = true;                        // 自動電源ＯＦＦ検知開始
                    }
                    break;

                case DevicePowerOptions.MediaLoaded:
                    if (m_AutoTimer.Enabled)
                    {
                        m_AutoTimer.Enabled = false;
                    }
                    break;

                // The countdown is restarted only when it is already running, so an eject request
                // never starts monitoring by itself.
                case DevicePowerOptions.EjectRequest:
                    if (m_AutoTimer.Enabled && !m_bManualPower)
                    {
                        m_AutoTimer.Enabled = false;
                        m_AutoTimer.Enabled = true;                        // 自動電源ＯＦＦ検知開始
                    }
                    break;

                case DevicePowerOptions.OptAutoTimeOut:
                    if (m_AutoTimer.Enabled)
                    {
                        m_AutoTimer.Enabled = false;
                    }
                    break;
            }
            if (bChange)
            {
                result = SetOptPower(optEnable);
                if (CommandResult.OPERATION_NOT_SUPPORTED == result)
                {
                    // Only a non-manual ManualOff refusal re-arms the timer, so the refused off is
                    // retried every 30 s until it succeeds.
                    if ((int)DevicePowerOptions.ManualOff == devPower && !m_bManualPower)
                    {
                        result = CommandResult.FAIL;
                        m_AutoTimer.Enabled = false;
                        m_AutoTimer.Enabled = true;     // 自動監視
                    }
                }
                else if (CommandResult.NOCHANGE == result)
                {
                    if (m_AutoTimer.Enabled)
                    {
                        m_AutoTimer.Enabled = false;
                    }
                }
            }

            return result;
        }

        #endregion

        #region IDevice メンバ

        public void ExecDeviceCmd(CommandInfo devParam)
        {
            GetUSBDeviceID();

            int param1 = devParam.Param1;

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

                // Unlike the IDE drive, an eject request is always queued, whatever Param1 is.
                case (int)CommandFlag.EjectRequest:
                    param1 = (int)DevicePowerOptions.EjectRequest;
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
            if (bEnd)
            {
                // コントロールクラスからnullを返却されたら、処理を抜ける
                BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
                if (instance == null) { return; }

                uint uiCmdRetVal = 1;
                // On shutdown, firmware power 1 is requested with no handover check, and the
                // result is ignored.
                instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT,                     // デバイスタイプ
                                           SuPSCallTypeEnum.E_SU_PS_POWER_USB_OPT,                      // 処理
                                           ref uiCmdRetVal);
            }
        }

        #endregion

        #region private

        /// <summary>
        /// USB光学ドライブのマウントデバイス名を取得
        /// </summary>
        /// <param name="deviceName"></param>
        /// 
        private void GetUSBDeviceName(ref string deviceName)
        {
            bool bFound = false;
            deviceName = String.Empty;

            // Returns an empty name when the device ID or either registry key cannot be found.
            GetUSBDeviceID();
            if (String.IsNullOrEmpty(m_OptDeviceID))
            {
                return;
            }

            List<string> optDriveStrList = new List<string>();
            DeviceManager.GetOptDriveStrings(optDriveStrList);

            // OpenSubKey returns null when the Enum\USB key is absent: then no name is found.
            using (RegistryKey regKeyDevice = Registry.LocalMachine.OpenSubKey(REG_PATH_ENUMUSB + m_OptDeviceID))
            {
                if (null == regKeyDevice)
                {
                    return;
                }
                // Instance subkey names under the device's Enum\USB key. The first one found
                // inside a drive's mount data identifies that drive.
                string[] sIDNameList = regKeyDevice.GetSubKeyNames();
                using (RegistryKey regKeyMount = Registry.LocalMachine.OpenSubKey(REG_PATH_MOUNTEDDEVICES))
                {
                    if (null == regKeyMount)
                    {
                        return;
                    }
                    foreach (string sOptDriveName in optDriveStrList)
                    {
                        string sMountDevName = String.Format(@"\DosDevices\{0}", sOptDriveName);
                        // A missing value returns the string.Empty default. The byte[] cast then
                        // yields null and the drive is skipped.
                        object objValue = regKeyMount.GetValue(sMountDevName, string.Empty); // ==>  objValue.GetType() : Byte[]
                        byte[] valueBytes = objValue as byte[];
                        // Mount data is decoded as UTF-16 little-endian text before searching.
                        string sRegValue = (null != valueBytes) ? System.Text.Encoding.Unicode.GetString(valueBytes) : String.Empty;

                        if (!String.IsNullOrEmpty(sRegValue))
                        {

                            foreach (string sIDName in sIDNameList)
                            {
                                // A match must start after position 0, so a name found at the very
                                // start of the data does not count. The search ignores case.
                                if (0 < sRegValue.IndexOf(sIDName, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    deviceName = sMountDevName;
                                    bFound = true;
                                    break;
                                }
                            }                            
                        }
                        if (bFound)
                        {
                            break;
                        }
                    }
                }
            }
            return;
        }
        
        /// <summary>
        /// HCパラメータの取得
        /// </summary>
        /// <param name="venId"></param>
        /// <param name="devId"></param>
        /// <param name="portIndex"></param>
        /// <returns></returns>
        private bool GetHCParam(ref int venId, ref int devId, ref int portIndex)
        {
            bool retVal = false;
            uint param = 0;
            uint port = 0;

            // コントロールクラスからnullを返却されたら、処理を抜ける
            BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
            if (instance == null) { return false; }

            if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT,                 // デバイスタイプ
                                           SuPSCallTypeEnum.E_SU_PS_GET_USB_OPT_VID_DID,            // 処理
                                           ref param)
                &&
                 instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT,                    // デバイスタイプ
                                           SuPSCallTypeEnum.E_SU_PS_GET_USB_OPT_PORT_INDEX,             // 処理
                                           ref port))
            {
                retVal = true;
                // Low 16 bits are the vendor ID. Because the mask drops any sign bits brought in
                // by the int cast, the shift still gives the high 16 bits as devId. For example,
                // 0x12345678 gives 0x5678 and 0x1234.
                int TmpMask = 0x0000FFFF;
                venId = (int)(param & TmpMask);
                devId = (int)param >> 16 & TmpMask;
                portIndex = (int)port;
            }
            return retVal;
        }

        /// <summary>
        /// USB光学ドライブの電源を制御
        /// </summary>
        /// <param name="devEnable">有効/無効</param>
        /// <returns>結果</returns>
        private CommandResult SetOptPower(bool devEnable)
        {
            CommandResult result = CommandResult.FAIL;

            string deviceName = String.Empty;

            uint uiCmdRetVal = 0;

            // コントロールクラスからnullを返却されたら、処理を抜ける
            BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
            if (instance == null) { return result; }

            if (devEnable)
            {
                uiCmdRetVal = 0;

                // When no mounted drive name is found, firmware power 0 is sent first, so the
                // following power 1 makes an off-then-on cycle. Only the result of the power 1
                // call decides SUCCESS.
                GetUSBDeviceName(ref deviceName);
                if (String.Empty == deviceName)
                {
                    uiCmdRetVal = 0;

                    instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT,    // デバイスタイプ
                        SuPSCallTypeEnum.E_SU_PS_POWER_USB_OPT,         // 処理
                        ref uiCmdRetVal);
                }

                uiCmdRetVal = 1;
                if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT,            // デバイスタイプ
                                               SuPSCallTypeEnum.E_SU_PS_POWER_USB_OPT,              // 処理
                                               ref uiCmdRetVal))
                {
                    result = CommandResult.SUCCESS;
                }
            }
            else
            {
                uiCmdRetVal = 1;
                if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT,                     // デバイスタイプ
                                               SuPSCallTypeEnum.E_SU_PS_GET_USB_OPT_BIOS_TO_OS,             // 処理
                                               ref uiCmdRetVal))
                {

                    // BIOS→OS引継ぎ受けなし
                    if (uiCmdRetVal == 1)
                    {
                        GetUSBDeviceName(ref deviceName);
                        if (!String.IsNullOrEmpty(deviceName) && deviceName.Length >= 2)
                        {
                            // The last two characters of the mount name are used as the drive
                            // string; for example, "\DosDevices\E:" gives "E:". Media, a disc or
                            // an open drive refuses the off with OPERATION_NOT_SUPPORTED.
                            string drive = deviceName.Substring(deviceName.Length - 2, 2);
                            if (CheckMediaLoaded() || DeviceManager.OptHasDisc(drive) || DeviceManager.IsOptOpen(drive))
                            {
                                result = CommandResult.OPERATION_NOT_SUPPORTED;
                                return result;
                            }
                        }

                        // The device is removed with up to 10 tries 200 ms apart before firmware
                        // power 0. NOCHANGE reports a successful firmware call, and the removal
                        // runs even when no drive name was found.
                        DeviceManager.RemoveUSBOpt(m_OptDeviceID, true, MAX_RETRYCNT, MAX_RETRYINTERVAL);
                        uiCmdRetVal = 0;

                        if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT,
                                                        SuPSCallTypeEnum.E_SU_PS_POWER_USB_OPT,
                                                        ref uiCmdRetVal))
                        {
                            result = CommandResult.NOCHANGE;                            
                        }
                    }
                    else
                    {
                        result = CommandResult.NOCHANGE;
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

            // コントロールクラスからnullを返却されたら、処理を抜ける
            BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
            if (instance == null) { return false; }

            bool result = false;

            uint uiCmdRetVal = 1;
            // Reports media only when firmware returns handover value 1 and a mounted drive name
            // is found.
            if (!instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_USB_OPT,                    // デバイスタイプ
                                            SuPSCallTypeEnum.E_SU_PS_GET_USB_OPT_BIOS_TO_OS,            // 処理
                                            ref uiCmdRetVal))
            {
                return false;
            }
            else
            {
                // BIOS→OS引継ぎ受けなし
                if (uiCmdRetVal != 1)
                {
                    return false;
                }
            }
            string deviceName = String.Empty;
            GetUSBDeviceName(ref deviceName);
            if (!String.IsNullOrEmpty(deviceName))
            {
                // The name always has the "\DosDevices\{0}" form, so its last two characters are
                // the drive string.
                string drive = deviceName.Substring(deviceName.Length - 2);
                result = DeviceManager.OptHasMediaLoaded(drive);
            }
            return result;
        }

        /// <summary>
        /// USB光学デバイスID取得
        /// </summary>
        private void GetUSBDeviceID()
        {
            if (string.IsNullOrEmpty(m_OptDeviceID))
            {
                int tmpVendorId = 0;
                int tmpDeviceID = 0;
                int tmpPortIndex = 0;
                if (GetHCParam(ref tmpVendorId, ref tmpDeviceID, ref tmpPortIndex))
                {
                    // A failed lookup resets the ID to empty, so the next call queries firmware
                    // and DeviceManager again.
                    if (!DeviceManager.GetUSBDeviceID(tmpVendorId, tmpDeviceID, tmpPortIndex, out m_OptDeviceID))
                    {
                        m_OptDeviceID = string.Empty;
                    }
                }
            }
        }

        #endregion
    }
}
