/*
 * Turns the onboard LAN device on or off by pairing firmware power-saving calls made through the
 * utility singleton with Device Manager enable and disable requests. ExecDeviceCmd caches the
 * device ID and hands Param1 to DevicePowerThread, which calls back into SetDevicePower. The
 * device ID is resolved lazily from the firmware's vendor and device IDs and then kept for the
 * object's lifetime. The static first-call flag and class GUID are shared by every instance.
 * Terminate powers the LAN back on at shutdown when firmware reports a handover value of 0.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Sony.Utilities.SSL;
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{

    /// <summary>
    /// EthernetControlerDevice Class
    /// </summary>
    class EthernetControlerDevice : IDevicePowerChangeable
    {
        #region private

        /// <summary>
        /// ヘルパー指示用 
        /// </summary>
        private const string m_LANEnum = "PCI";

        /// <summary>
        /// LANデバイスID
        /// </summary>
        private string m_LANDeviceID = String.Empty;

        /// <summary>
        /// デバイスマネージャ制御用変数
        /// </summary>
        private static Guid m_ClassGuid = DeviceClassGuid.GUID_DEVCLASS_SYSTEM;

        /// <summary>
        /// 変数初期化フラグ
        /// </summary>
        private static bool m_bFirstTime = true;
        #endregion

        /// <summary>
        /// プロパティ
        /// </summary>
        public CommandId DeviceType
        {
            get
            {
                return CommandId.idEthernetControler;
            }
        }

        #region IDevicePowerChangeable メンバ

        public CommandResult SetDevicePower(int devPower)
        {
            CommandResult result = CommandResult.FAIL;
            bool lanEnable = true;

            if (m_bFirstTime)
            {   // 初回起動時は、Offをこのクラスからかけていましたので、OS側の制御に戻しておきます
                // Only on the first call, the same devPower is handed to the power thread again.
                // The flag is cleared before this call returns, so later calls never queue it
                // again.
                DevicePowerThread.DevicePowerChange(this, devPower);
            }

            // ManualStandBy follows the physical LAN switch, AutoStandBy always enables, and every
            // other value, including unknown ones, disables.
            if ((int)DevicePowerOptions.ManualStandBy == devPower)
            {
                if (IsOnSwitchLAN())
                {
                    lanEnable = true;
                }
                else
                {
                    lanEnable = false;
                }
            }
            else if ((int)DevicePowerOptions.AutoStandBy == devPower)
            {
                lanEnable = true;
            }
            else
            {
                lanEnable = false;
            }
            
            // Holds the handover value that forces a power change: 1 when disabling and 0 when
            // enabling. It is compared with get_lan_bios2os below.
            uint uiCmdRetVal = 1;
            // コントロールクラスからnullを返却されたら、処理を抜ける
            BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
            // Starts at 1 and is only meaningful when the query below succeeds and overwrites it.
            uint get_lan_bios2os = 1;

            if (instance != null)
            {
                uint pwrOpt;
                if (!lanEnable)
                {
                    uiCmdRetVal = 1; 
                }
                else
                {
                    uiCmdRetVal = 0;
                }

                // 制御権がOSにあるかどうか
                if (!lanEnable)
                {
                    // When disabling, the device is first enabled in Device Manager, and it is
                    // disabled again only just before the firmware power-off.
                    WCFClientWrapper.EnableDeviceGeneral(m_LANDeviceID, true);
                }
                bool retVal = instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_LAN,                   // デバイスタイプ
                                                SuPSCallTypeEnum.E_SU_PS_GET_LAN_BIOS_TO_OS,                    // 処理
                                                ref get_lan_bios2os);
                bool get_power = DeviceManager.IsDeviceEnable(m_LANDeviceID);

                if (retVal)
                {
                    // The power is switched when firmware's handover value matches the value
                    // chosen for this direction, or when Device Manager's state differs from the
                    // target. For example, enabling (uiCmdRetVal 0) with a reported value of 1
                    // while the device is already enabled skips the change.
                    if ((get_lan_bios2os == uiCmdRetVal) || (lanEnable != get_power))
                    {
                        // 電源制御
                        if (lanEnable)
                        {
                            pwrOpt = 1;
                        }
                        else
                        {
                            pwrOpt = 0;
                        }
                        // The ID is resolved here so that the disable request and the later enable
                        // request target the device, even if it was still unknown at the earlier
                        // calls.
                        GetLANDeviceID();
                        if (!lanEnable)
                        {
                            // Disabling goes from Device Manager first and then firmware power 0.
                            // Enabling goes from firmware power 1 first and then Device Manager,
                            // which runs only if the firmware call succeeded.
                            WCFClientWrapper.EnableDeviceGeneral(m_LANDeviceID, false);
                        }
                        if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_LAN,                     // デバイスタイプ
                                                      SuPSCallTypeEnum.E_SU_PS_POWER_LAN,                        // 処理
                                                      ref pwrOpt))
                        {
                            if (lanEnable)
                            {
                                WCFClientWrapper.EnableDeviceGeneral(m_LANDeviceID, true);
                            }
                        }
                    }
                }
            }
            // フラグを降ろす
            m_bFirstTime = false;
            return result;
        }

        #endregion

        #region IDevice メンバ

        public void ExecDeviceCmd(CommandInfo devParam)
        {
            // The ID is cached before queuing, so later power changes can use it without another
            // lookup.
            GetLANDeviceID();

            int param1 = devParam.Param1;

            DevicePowerThread.DevicePowerChange(this, param1);
        }

        #endregion

        #region private

        /// <summary>
        /// VEN/DEV_IDの取得
        /// </summary>
        /// <param name="venId"></param>
        /// <param name="devId"></param>
        private void GetVIDDID(ref uint venId, ref uint devId)
        {
            uint param = 0;

            // コントロールクラスからnullを返却されたら、処理を抜ける
            BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
            // With no singleton, or if the firmware query fails, venId and devId keep their
            // incoming values (0 from GetLANDeviceID).
            if (instance == null) { return; }
           
            if (!instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_LAN,                            // デバイスタイプ
                                           SuPSCallTypeEnum.E_SU_PS_GET_LAN_VID_DID,                        // 処理
                                           ref param))
            {
                return;
            }
            // The low 16 bits are the vendor ID and the high 16 bits are the device ID. For
            // example, 0x12345678 gives venId 0x5678 and devId 0x1234.
            uint TmpMask = 0x0000FFFF;
            venId = param & TmpMask;
            devId = param >> 16 & TmpMask;
            return;

        }

        /// <summary>
        /// LANデバイスID取得
        /// </summary>
        private void GetLANDeviceID()
        {
            uint tmpDeviceID = 0;   
            uint tmpVendorId = 0;

            if (string.IsNullOrEmpty(m_LANDeviceID))
            {
                GetVIDDID(ref tmpVendorId, ref tmpDeviceID);
                if (string.IsNullOrEmpty(m_LANDeviceID))
                {
                    // Only reached when the cache was empty. An empty result leaves the cache
                    // empty, so the next call looks it up again.
                    m_LANDeviceID = DeviceManager.GetDeviceID(ref m_ClassGuid, m_LANEnum, (int)tmpVendorId, (int)tmpDeviceID);
                }
            }
        }


        /// <summary>
        /// Switch LAN がONかどうかチェック
        /// </summary>
        /// <returns>ON:true, OFF:false</returns>
        private bool IsOnSwitchLAN()
        {
            bool flg = false;

            // コントロールクラスからnullを返却されたら、処理を抜ける
            BravafenUtilsSingleton instance = BravafenUtilsSingleton.Instance;
            if (instance == null) { return false; }

            uint onSwitch = 0;
            // Switch LAN が ON かOFFか判断する。
            bool retVal = instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_LAN,                       // デバイスタイプ
                                                     SuPSCallTypeEnum.E_SU_PS_LAN_SWITCH_NUM,                   // 処理
                                                     ref onSwitch);
            if (retVal)
            {
                uint stateSwitch = 0;
                instance.SuCallDriver(ref SuCDTParam.SU_CDT_GET_DEV_SWITCH_STAT_DONGLE, ref stateSwitch);
                // onSwitch is a bit index into the switch-state word. For example, onSwitch 3
                // tests mask 0x8, so a state of 0x0A reports ON. A failed index query reports OFF.
                if (0 != (stateSwitch & (1 << (int)onSwitch)))
                {
                    flg = true;
                }
            }
            return flg;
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

                uint pwrOpt = 0;
                // OsからBiosへの制御を引き継いだかどうか
                if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_LAN,                          // デバイスタイプ
                                               SuPSCallTypeEnum.E_SU_PS_GET_LAN_BIOS_TO_OS,                  // 処理
                                               ref pwrOpt))
                {
                    // Power is restored only when firmware reports handover value 0. Any other
                    // value, or a failed query, leaves the device untouched.
                    if (pwrOpt == 0)
                    {
                        pwrOpt = 1;

                        // 電源制御
                        if (instance.SuCallPowerSaving(SuPSDevTypeEnum.E_SU_PS_DEVTYPE_LAN,                              // デバイスタイプ
                                                       SuPSCallTypeEnum.E_SU_PS_POWER_LAN,                              // 処理
                                                       ref pwrOpt))
                        {
                            // LANデバイスが見えるまでWaitする
                            for (int i = 0; i < 5; i++)
                            {
                                // Up to 5 tries, each waiting 2 s and rescanning when the ID is
                                // still unknown, so the wait is at most about 10 s.
                                GetLANDeviceID();
                                if (!String.IsNullOrEmpty(m_LANDeviceID))
                                {
                                    break;
                                }
                                // Not listed yet: wait 2 s and rescan before the next try.
                                System.Threading.Thread.Sleep(2000);
                                DeviceManager.ScanDevList();
                            }

                            GetLANDeviceID();
                            // デバイスマネージャから強制的にONにする
                            if (!String.IsNullOrEmpty(m_LANDeviceID))
                            {
                                // This enables the device through DeviceManager directly rather
                                // than through the WCF wrapper. Nothing is done if the ID never
                                // appeared.
                                DeviceManager.EnableDevice(m_LANDeviceID, true, false);
                            }
                        }
                    }
                }
            }
        }
        
        #endregion
    }
}
