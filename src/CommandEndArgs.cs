using System;
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// This class is used for 'CommandEnd' event's Args
    /// </summary>
    public class CommandEndArgs : EventArgs
    {
        #region Member Variables

        /// <summary>
        /// Defaults to the enum's zero value when the parameterless constructor is used.
        /// </summary>
        private CommandResult m_CmdResult;
        #endregion

        /// <summary>
        /// Constructor. Initialize class's variables.
        /// </summary>
        public CommandEndArgs()
        {
        }

        /// <summary>
        /// Constructor. Initialize class's variables.
        /// </summary>
        /// <param name="cmdResult">command's execution result</param>
        public CommandEndArgs(CommandResult cmdResult)
        {
            m_CmdResult = cmdResult;
        }

        /// <summary>
        /// Gets the last command result.
        /// </summary>
        /// <value>The last command result.</value>
        public CommandResult LastCmdResult
        {
            get
            {
                return m_CmdResult;
            }
            set
            {
                m_CmdResult = value;
            }
        }
    }
}
