// Stand-in: the laptop that the firmware library and Windows' device manager would talk to. It is
// one machine with static state: a LAN controller, the LAN switch, an IDE optical drive and a USB
// optical drive. Tests and the example set its state and read it back; each change that it makes
// prints one console line.
using System;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Sony.Utilities.SSL
{
    /// <summary>
    /// One device of the stand-in machine and its state.
    /// </summary>
    public class StandInDevice
    {
        #region Member Variables

        private readonly string m_Description;
        private readonly Guid m_ClassGuid;
        private readonly string m_DeviceId;
        private readonly int m_VendorId;
        private readonly int m_ProductId;
        private readonly int m_PortIndex;
        private readonly string m_DriveLetter;
        private readonly string m_DriveName;

        private volatile bool m_Powered = true;
        private volatile bool m_Enabled = true;
        private volatile bool m_HasDisc = false;
        private volatile bool m_TrayOpen = false;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="description">Name used in the console lines.</param>
        /// <param name="classGuid">Device setup class.</param>
        /// <param name="deviceId">Instance path, as the device manager names it.</param>
        /// <param name="vendorId">Vendor id that the firmware reports (the host controller's, for the IDE drive).</param>
        /// <param name="productId">Device id that the firmware reports (the host controller's, for the IDE drive).</param>
        /// <param name="portIndex">USB port, or -1.</param>
        /// <param name="driveLetter">Drive letter of an optical drive, or null.</param>
        /// <param name="driveName">Device name of an optical drive, or null.</param>
        public StandInDevice(string description, Guid classGuid, string deviceId, int vendorId, int productId,
                             int portIndex, string driveLetter, string driveName)
        {
            m_Description = description;
            m_ClassGuid = classGuid;
            m_DeviceId = deviceId;
            m_VendorId = vendorId;
            m_ProductId = productId;
            m_PortIndex = portIndex;
            m_DriveLetter = driveLetter;
            m_DriveName = driveName;
        }

        #region Properties Defination

        public string Description { get { return m_Description; } }

        public Guid ClassGuid { get { return m_ClassGuid; } }

        public string DeviceId { get { return m_DeviceId; } }

        public int VendorId { get { return m_VendorId; } }

        public int ProductId { get { return m_ProductId; } }

        public int PortIndex { get { return m_PortIndex; } }

        public string DriveLetter { get { return m_DriveLetter; } }

        public string DriveName { get { return m_DriveName; } }

        /// <summary>
        /// Gets or sets the power. A powered-off device leaves the device list; powered on, it is
        /// back and enabled.
        /// </summary>
        public bool Powered
        {
            get
            {
                return m_Powered;
            }
            set
            {
                if (m_Powered != value)
                {
                    m_Powered = value;
                    StandInMachine.Report(this, value ? "power on" : "power off");
                    if (value)
                    {
                        Enabled = true;
                        RegisterMount();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the device manager has the device enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    StandInMachine.Report(this, value ? "enabled" : "disabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether a disc is in the drive.
        /// </summary>
        public bool HasDisc
        {
            get
            {
                return m_HasDisc;
            }
            set
            {
                m_HasDisc = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the drive's tray is open.
        /// </summary>
        public bool TrayOpen
        {
            get
            {
                return m_TrayOpen;
            }
            set
            {
                m_TrayOpen = value;
            }
        }

        /// <summary>
        /// Gets whether the device is in the device list and enabled.
        /// </summary>
        public bool IsPresentAndEnabled
        {
            get
            {
                return m_Powered && m_Enabled;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Whether this device answers to the id: its instance path or, for a USB device, the
        /// "VID_xxxx&amp;PID_xxxx" part of it.
        /// </summary>
        public bool HasId(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return false;
            }
            return string.Equals(m_DeviceId, deviceId, StringComparison.OrdinalIgnoreCase) ||
                   m_DeviceId.StartsWith(@"USB\" + deviceId + @"\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether this optical drive answers to the name ("CDROM0") or the drive ("E:", "E:\").
        /// </summary>
        public bool HasDriveName(string name)
        {
            if (string.IsNullOrEmpty(name) || m_DriveLetter == null)
            {
                return false;
            }
            return string.Equals(m_DriveName, name, StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(m_DriveLetter, name.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes what Windows writes when a USB drive arrives: its instance under Enum\USB and its
        /// drive letter under MountedDevices, whose value holds the instance name.
        /// </summary>
        internal void RegisterMount()
        {
            if (!m_DeviceId.StartsWith(@"USB\", StringComparison.OrdinalIgnoreCase) || m_DriveLetter == null)
            {
                return;
            }
            string instance = m_DeviceId.Substring(m_DeviceId.LastIndexOf('\\') + 1);
            string usbId = m_DeviceId.Substring(4, m_DeviceId.Length - 5 - instance.Length);
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\USB\" + usbId + @"\" + instance).Close();
            using (RegistryKey mount = Registry.LocalMachine.CreateSubKey(@"SYSTEM\MountedDevices"))
            {
                string value = @"_??_USBSTOR#CdRom&Ven_StandIn&Prod_USB_Optical#" + instance +
                               "&0#{53f56308-b6bf-11d0-94f2-00a0c91efb8b}";
                mount.SetValue(@"\DosDevices\" + m_DriveLetter, Encoding.Unicode.GetBytes(value), RegistryValueKind.Binary);
            }
        }
        #endregion
    }

    /// <summary>
    /// The stand-in machine: its devices, the LAN switch and what the firmware library saw.
    /// </summary>
    public static class StandInMachine
    {
        #region Constant Definition

        /// <summary>
        /// Bit of the LAN switch in the switch-state word.
        /// </summary>
        public const int LAN_SWITCH_BIT = 2;

        private static readonly Guid GUID_DEVCLASS_SYSTEM = new Guid("4d36e97d-e325-11ce-bfc1-08002be10318");
        private static readonly Guid GUID_DEVCLASS_CDROM = new Guid("4d36e965-e325-11ce-bfc1-08002be10318");
        #endregion

        #region Member Variables

        private static StandInDevice m_Lan;
        private static StandInDevice m_IdeOptical;
        private static StandInDevice m_UsbOptical;
        private static volatile bool m_LanSwitchOn = true;
        private static int m_UninitializeCount = 0;
        #endregion

        static StandInMachine()
        {
            Reset();
        }

        #region Properties Defination

        public static StandInDevice Lan { get { return m_Lan; } }

        public static StandInDevice IdeOptical { get { return m_IdeOptical; } }

        public static StandInDevice UsbOptical { get { return m_UsbOptical; } }

        /// <summary>
        /// All devices of the machine.
        /// </summary>
        public static StandInDevice[] Devices
        {
            get
            {
                return new StandInDevice[] { m_Lan, m_IdeOptical, m_UsbOptical };
            }
        }

        /// <summary>
        /// Gets or sets the LAN switch.
        /// </summary>
        public static bool LanSwitchOn
        {
            get
            {
                return m_LanSwitchOn;
            }
            set
            {
                m_LanSwitchOn = value;
            }
        }

        /// <summary>
        /// How often the firmware library was uninitialized.
        /// </summary>
        public static int UninitializeCount { get { return m_UninitializeCount; } }
        #endregion

        #region Methods

        /// <summary>
        /// Puts the machine in its starting state: every device powered and enabled, no discs,
        /// trays closed, the LAN switch on.
        /// </summary>
        public static void Reset()
        {
            m_Lan = new StandInDevice("LAN controller", GUID_DEVCLASS_SYSTEM,
                                      @"PCI\VEN_10EC&DEV_8136&SUBSYS_00000000&REV_02\4&2A5B7C1D&0&00E1",
                                      0x10EC, 0x8136, -1, null, null);
            m_IdeOptical = new StandInDevice("IDE optical drive", GUID_DEVCLASS_CDROM,
                                             @"IDE\CDROMSTANDIN_DVD_RW\5&1B2C3D4E&0&0.0.0",
                                             0x8086, 0x27DF, -1, "D:", "CDROM0");
            m_UsbOptical = new StandInDevice("USB optical drive", GUID_DEVCLASS_CDROM,
                                             @"USB\VID_0411&PID_0123\6&2A3B4C5D&0&3",
                                             0x0411, 0x0123, 3, "E:", "CDROM1");
            m_UsbOptical.RegisterMount();
            m_LanSwitchOn = true;
        }

        /// <summary>
        /// Prints one line for a change that the machine made.
        /// </summary>
        internal static void Report(StandInDevice device, string change)
        {
            Console.WriteLine("stand-in: {0}: {1}", device.Description, change);
        }

        internal static void CountUninitialize()
        {
            Interlocked.Increment(ref m_UninitializeCount);
        }
        #endregion
    }
}
