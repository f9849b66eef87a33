using System;
using System.Collections.Generic;
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// Class is a target device's control manager.
    /// </summary>
    public sealed class DeviceCommander
    {
        #region Member Variables

        /// <summary>
        /// Caches one device per command id. It is not locked, so ExecCommand is meant to run on
        /// one thread at a time.
        /// </summary>
        Dictionary<int, IDevice> m_dicDevices = new Dictionary<int, IDevice>();

        private CommandResult m_LastCommandResult = CommandResult.Normal;

        private static DeviceCommander m_Commander = null;
        private static object m_SingleObj = new Object();

        /// <summary>
        /// Command id and device class type map
        /// </summary>
        private static CommandDeviceMap[] m_CommandDeviceMapTable = new CommandDeviceMap[]
        {
            null,
            new CommandDeviceMap(CommandId.idIDEOpticalDevice, "Sony.Utilities.VPM.SPMDrv.IDEOpticalDevice"),           //  id = 1
            new CommandDeviceMap(CommandId.idUSBOpticalDevice, "Sony.Utilities.VPM.SPMDrv.USBOpticalDevice"),           //  id = 2
            new CommandDeviceMap(CommandId.idILinkDevice, "Sony.Utilities.VPM.SPMDrv.ILinkDevice"),                     //  id = 3
            new CommandDeviceMap(CommandId.idMSCardDevice, "Sony.Utilities.VPM.SPMDrv.MSCardDevice"),                   //  id = 4
            new CommandDeviceMap(CommandId.idSDCardDevice, "Sony.Utilities.VPM.SPMDrv.SDCardDevice"),                   //  id = 5
            new CommandDeviceMap(CommandId.idPCCardSlot, "Sony.Utilities.VPM.SPMDrv.PCCardSlotDevice"),                 //  id = 6
            new CommandDeviceMap(CommandId.idModemDevice, "Sony.Utilities.VPM.SPMDrv.ModemDevice"),                     //  id = 7
            new CommandDeviceMap(CommandId.idColorQuality, "Sony.Utilities.VPM.SPMDrv.ColorQualityDevice"),             //  id = 8
            new CommandDeviceMap(CommandId.idRefreshRate, "Sony.Utilities.VPM.SPMDrv.RefreshRateDevice"),               //  id = 9
            new CommandDeviceMap(CommandId.idEthernetControler, "Sony.Utilities.VPM.SPMDrv.EthernetControlerDevice"),   //  id = 10
        };

        /// <summary>
        ///  command id and device class type map
        /// </summary>
        private class CommandDeviceMap
        {
            private CommandId m_CommandID;

            private string m_DeviceClass;

            /// <summary>
            /// Constructor. To setting map property value.
            /// </summary>
            /// <param name="commandID">command id</param>
            /// <param name="className">device class name</param>
            public CommandDeviceMap(CommandId commandID, string className)
            {
                m_CommandID = commandID;
                m_DeviceClass = className;
            }

            #region Properties Defination

            /// <summary>
            /// Gets or sets the command ID.
            /// </summary>
            /// <value>The command ID.</value>
            public CommandId CommandID
            {
                get
                {
                    return m_CommandID;
                }
                set
                {
                    m_CommandID = value;
                }
            }

            /// <summary>
            /// Gets or sets the device class.
            /// </summary>
            /// <value>The device class.</value>
            public string DeviceClass
            {
                get
                {
                    return m_DeviceClass;
                }
                set
                {
                    m_DeviceClass = value;
                }
            }
            #endregion
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor. To initialize class member variable.
        /// </summary>
        private DeviceCommander()
        {
        }

        /// <summary>
        /// Gets the instance of Singleton
        /// </summary>
        /// <value>The instance.</value>
        public static DeviceCommander Instance
        {
            get
            {
                if (m_Commander == null)
                {
                    lock (m_SingleObj)
                    {
                        if (m_Commander == null)
                        {
                            // The candidate is published only if Initial succeeds; otherwise Final
                            // runs on it and the property returns null.
                            DeviceCommander tmpInstance = new DeviceCommander();
                            if (tmpInstance.Initial())
                            {
                                m_Commander = tmpInstance;
                            }
                            else
                            {
                                tmpInstance.Final();
                            }
                        }
                    }
                }

                return m_Commander;
            }
        }

        /// <summary>
        /// Releases the instance.
        /// </summary>
        public static void ReleaseInstance()
        {
            if(m_Commander != null)
            {
                lock (m_SingleObj)
                {
                    if (m_Commander != null)
                    {
                        DeviceCommander tmpInstance = m_Commander;

                        // The field is cleared before Final runs, so new callers build a fresh
                        // instance instead of using one that is being finalized.
                        m_Commander = null;
                        tmpInstance.Final();
                    }
                }
            }
        }

        /// <summary>
        /// Terminates for callback by singerton obj. This method is for other object for calling.
        /// </summary>
        /// <param name="commandInfo">Command info.</param>
        /// <param name="bRet">if set to <c>true</c> [b ret].</param>
        public static void Terminate(CommandInfo commandInfo, bool bRet)
        {
            try
            {
                if (commandInfo == null)
                {
                    return;
                }

                // Terminate builds a new device object from the map instead of using the cached
                // one in m_dicDevices, so any state held by the cached device is not seen.
                int iCmdID = commandInfo.CommandID;

                // Type.GetType with a bare type name only resolves types in the calling assembly
                // or mscorlib, so every mapped class must live in this assembly.
                IDevice device = System.Activator.CreateInstance(
                                            System.Type.GetType(m_CommandDeviceMapTable[iCmdID].DeviceClass))
                                            as IDevice;
                if (device != null)
                {
                    device.Terminate(bRet);
                }
            }
            catch
            {

            }
        }

        #endregion

        #region Events Define and Implement

        // 声明并引用一个事件
        private event EventHandler m_CommandEnd;

        #endregion

        #region Methods Implement

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="commandInfo">Command info (command id; device path)</param>
        public void ExecCommand(CommandInfo commandInfo)
        {
            int iCmdID = commandInfo.CommandID;
            // The device is created once per command id and then reused; if creation fails, the
            // command is dropped silently and creation is tried again on the next call.
            if (!m_dicDevices.ContainsKey(iCmdID))
            {
                try
                {
                    IDevice device = System.Activator.CreateInstance(
                                            System.Type.GetType(m_CommandDeviceMapTable[iCmdID].DeviceClass))
                                            as IDevice;
                    if (device != null)
                    {
                        m_dicDevices[iCmdID] = device;
                    }
                }
                catch
                {

                }
            }

            if (m_dicDevices.ContainsKey(iCmdID))
            {
                //  to do with device command;
                m_dicDevices[iCmdID].ExecDeviceCmd(commandInfo);
            }
        }

        /// <summary>
        /// This event is for callback to notify outside command ends.
        /// </summary>
        public event EventHandler CommandEnd
        {
            add
            { 
                m_CommandEnd += value; 
            }
            remove
            { 
                m_CommandEnd -= value; 
            }
        }

        #region Properties Implement

        /// <summary>
        /// Gets the last command result.
        /// </summary>
        /// <value>The last command result.</value>
        public CommandResult LastCommandResult
        {
            get
            {
                return m_LastCommandResult;
            }

            set
            {
                m_LastCommandResult = value;

                // Normal results are never reported. Listeners only hear about non-Normal results,
                // and the event sender is always null.
                if (value != CommandResult.Normal)
                {
                    //  Event process; To callback to outside;
                    EventHandler commandEnd = m_CommandEnd;
                    if (commandEnd != null)
                    {
                        CommandEndArgs args = new CommandEndArgs(value);
                        //Trigger event;
                        commandEnd(null, args);
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Private Methods

        private bool Initial()
        {
            // Do nothing here;
            return true;
        }

        private void Final()
        {
            // Releasing the commander stops the device threads, dropping queued changes, and
            // then releases the shared BravafenUtils wrapper.
            DeviceStateThread.Final();
            DevicePowerThread.Final();
            BravafenUtilsSingleton.ReleaseInstance();
        }

        #endregion
    }
}
