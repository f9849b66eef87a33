namespace Sony.Utilities.VPM.SPMCommon
{
    /// <summary>
    /// One command from the calling application, as DeviceCommander.ExecCommand takes it.
    /// </summary>
    public class CommandInfo
    {
        #region Member Variables

        private int m_CommandID = 0;
        private int m_Flag = 0;
        private int m_Param1 = 0;
        private string m_SpecInfo = string.Empty;
        #endregion

        #region Properties Defination

        /// <summary>
        /// Gets or sets the command id (a <see cref="CommandId"/> value).
        /// </summary>
        public int CommandID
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
        /// Gets or sets the command flag (a <see cref="CommandFlag"/> value, or 0 for none).
        /// </summary>
        public int Flag
        {
            get
            {
                return m_Flag;
            }
            set
            {
                m_Flag = value;
            }
        }

        /// <summary>
        /// Gets or sets the command's value: a power option, a state, a colour depth or a rate.
        /// </summary>
        public int Param1
        {
            get
            {
                return m_Param1;
            }
            set
            {
                m_Param1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the device's instance id, for the devices that are switched by id.
        /// </summary>
        public string SpecInfo
        {
            get
            {
                return m_SpecInfo;
            }
            set
            {
                m_SpecInfo = value;
            }
        }
        #endregion
    }
}
