// Stand-in: Windows' device manager, as the firmware library's wrapper exposes it. It answers from
// the stand-in machine (StandInMachine): a device is in the device list while it is powered.
using System;
using System.Collections.Generic;

namespace Sony.Utilities.SSL
{
    /// <summary>
    /// The device manager of the stand-in machine.
    /// </summary>
    public static class DeviceManager
    {
        #region Methods

        /// <summary>
        /// Gets the instance path of the listed device of the class whose id starts with
        /// "enumerator\VEN_xxxx&amp;DEV_xxxx"; empty when there is none.
        /// </summary>
        public static string GetDeviceID(ref Guid classGuid, string enumerator, int vendorId, int deviceId)
        {
            string prefix = String.Format(@"{0}\VEN_{1:X4}&DEV_{2:X4}", enumerator, vendorId, deviceId);
            foreach (StandInDevice device in StandInMachine.Devices)
            {
                if (device.Powered && device.ClassGuid == classGuid &&
                    device.DeviceId.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return device.DeviceId;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Gets the instance path of the listed device of the class and enumerator whose host
        /// controller is "VEN_xxxx&amp;DEV_xxxx".
        /// </summary>
        public static bool GetDevByHCID(ref Guid classGuid, string enumerator, string hcid, ref string deviceId)
        {
            foreach (StandInDevice device in StandInMachine.Devices)
            {
                string deviceHCID = String.Format("VEN_{0:X4}&DEV_{1:X4}", device.VendorId, device.ProductId);
                if (device.Powered && device.ClassGuid == classGuid &&
                    device.DeviceId.StartsWith(enumerator + @"\", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(deviceHCID, hcid, StringComparison.OrdinalIgnoreCase))
                {
                    deviceId = device.DeviceId;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the "VID_xxxx&amp;PID_xxxx" id of the listed USB device on the port.
        /// </summary>
        public static bool GetUSBDeviceID(int vendorId, int productId, int portIndex, out string deviceId)
        {
            deviceId = String.Empty;
            string usbId = String.Format("VID_{0:X4}&PID_{1:X4}", vendorId, productId);
            foreach (StandInDevice device in StandInMachine.Devices)
            {
                if (device.Powered && device.PortIndex == portIndex && device.HasId(usbId))
                {
                    deviceId = usbId;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the device is listed and enabled.
        /// </summary>
        public static bool IsDeviceEnable(string deviceId)
        {
            StandInDevice device = Find(deviceId);
            return device != null && device.IsPresentAndEnabled;
        }

        /// <summary>
        /// Enables or disables a listed device. The stand-in has one hardware profile, so
        /// bGeneral (all profiles) changes nothing.
        /// </summary>
        public static bool EnableDevice(string deviceId, bool enable, bool bGeneral)
        {
            StandInDevice device = Find(deviceId);
            if (device == null || !device.Powered)
            {
                return false;
            }
            device.Enabled = enable;
            return true;
        }

        /// <summary>
        /// Rescans the devices. The stand-in's list follows the power at once, so there is
        /// nothing to find.
        /// </summary>
        public static bool ScanDevList()
        {
            return true;
        }

        /// <summary>
        /// Whether the optical drive of the drive string ("E:") has media mounted.
        /// </summary>
        public static bool OptHasMediaLoaded(string drive)
        {
            StandInDevice device = FindDrive(drive);
            return device != null && device.IsPresentAndEnabled && device.HasDisc;
        }

        /// <summary>
        /// Whether the optical drive of the name ("CDROM0") or drive ("E:") has a disc.
        /// </summary>
        public static bool OptHasDisc(string name)
        {
            StandInDevice device = FindDrive(name);
            return device != null && device.Powered && device.HasDisc;
        }

        /// <summary>
        /// Whether the tray of the optical drive of the name or drive is open.
        /// </summary>
        public static bool IsOptOpen(string name)
        {
            StandInDevice device = FindDrive(name);
            return device != null && device.Powered && device.TrayOpen;
        }

        /// <summary>
        /// Adds the drive strings ("D:") of the listed, enabled optical drives.
        /// </summary>
        public static void GetOptDriveStrings(List<string> driveStrings)
        {
            foreach (StandInDevice device in StandInMachine.Devices)
            {
                if (device.DriveLetter != null && device.IsPresentAndEnabled)
                {
                    driveStrings.Add(device.DriveLetter);
                }
            }
        }

        /// <summary>
        /// Removes the USB optical drive from the system before its power is cut. The stand-in's
        /// removal is never vetoed, so it needs neither the retries nor bNoUI.
        /// </summary>
        public static bool RemoveUSBOpt(string deviceId, bool bNoUI, int retryCount, int retryInterval)
        {
            StandInDevice device = Find(deviceId);
            if (device == null || !device.Powered)
            {
                return false;
            }
            device.Enabled = false;
            return true;
        }
        #endregion

        #region Private Methods

        private static StandInDevice Find(string deviceId)
        {
            foreach (StandInDevice device in StandInMachine.Devices)
            {
                if (device.HasId(deviceId))
                {
                    return device;
                }
            }
            return null;
        }

        private static StandInDevice FindDrive(string name)
        {
            foreach (StandInDevice device in StandInMachine.Devices)
            {
                if (device.HasDriveName(name))
                {
                    return device;
                }
            }
            return null;
        }
        #endregion
    }
}
