using System;

namespace Sony.Utilities.VPM.SPMCommon
{
    /// <summary>
    /// Windows' device setup class GUIDs of the device classes that the driver switches.
    /// </summary>
    public static class DeviceClassGuid
    {
        /// <summary>
        /// IEEE 1394 host controllers.
        /// </summary>
        public static readonly Guid GUID_DEVCLASS_1394 = new Guid("6bdd1fc1-810f-11d0-bec7-08002be2092f");

        /// <summary>
        /// System devices.
        /// </summary>
        public static readonly Guid GUID_DEVCLASS_SYSTEM = new Guid("4d36e97d-e325-11ce-bfc1-08002be10318");

        /// <summary>
        /// CD-ROM and DVD drives.
        /// </summary>
        public static readonly Guid GUID_DEVCLASS_CDROM = new Guid("4d36e965-e325-11ce-bfc1-08002be10318");
    }
}
