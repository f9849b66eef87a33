using System.Collections.Generic;
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// Class to Work as a WorkItem for DeviceChangeWorkItemQueue's QueueItem
    /// </summary>
    /// 
    /// <remarks>
    /// This class is for Device's State change using WorkItemQueue.<p></p>
    /// (a).All the process is in a queue in order.<p></p>
    /// (b).It will skip previous work item with same DeviceType.<p></p>
    /// (c).If '(a)' is in disabled, it will invoke enable directly.
    /// </remarks>
    internal class DeviceChangeWorkItem
    {
        /// <summary>
        /// Work item status
        /// </summary>
        private enum WorkItemState 
        { 
            InQueue = 0, 
            InProgress, 
            Completed, 
            Canceled
        }
        #region Member Variable Definition

        /// <summary>
        /// Work items with the same device type replace one another: queuing a new one cancels the
        /// earlier ones still waiting.
        /// </summary>
        private CommandId m_DevType;
        private DeviceChangeHandler m_DevHandler;
        private WorkItemState m_WorkItemStatus;
        /// <summary>
        /// Passed unchanged to the handler; for the state and power devices, 0 means disable and
        /// any other value means enable.
        /// </summary>
        private int m_NextStatus;
        #endregion

        /// <summary>
        /// Constructor. To initialize member variables.
        /// </summary>
        /// <param name="devType">Device type value</param>
        /// <param name="devHandler">Device change handler(method)</param>
        /// <param name="nextStatus">Next Status</param>
        public DeviceChangeWorkItem(CommandId devType, DeviceChangeHandler devHandler, int nextStatus)
        {
            m_DevType = devType;
            m_DevHandler = devHandler;
            m_NextStatus = nextStatus;
            m_WorkItemStatus = WorkItemState.InQueue;

        }

        #region WorkItem Properties Defination
        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public CommandId DeviceType
        {
            get
            {
                return m_DevType;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DeviceChangeWorkItem"/> is canceled.
        /// </summary>
        /// <value><c>true</c> if canceled; otherwise, <c>false</c>.</value>
        public bool Canceled
        {
            get
            {
                return (m_WorkItemStatus == WorkItemState.Canceled);
            }
        }
        #endregion

        #region WorkItem Methods implement

        /// <summary>
        /// Execute the workitem
        /// </summary>
        /// <returns>Execute result</returns>
        public CommandResult ExecWorkItem()
        {
            m_WorkItemStatus = WorkItemState.InProgress;
            CommandResult cmdResult = CommandResult.Normal;

            if (m_DevHandler != null)
            {
                try
                {
                    // An exception from the handler is a failed device change, reported as FAIL.
                    cmdResult = m_DevHandler(m_NextStatus);
                }
                catch
                {
                    cmdResult = CommandResult.FAIL;
                }
            }

            m_WorkItemStatus = WorkItemState.Completed;

            return cmdResult;
        }

        /// <summary>
        /// Cancel the workitem (For Queue Clean)
        /// </summary>
        public void CancelWorkItem()
        {
            // An item that is already running cannot be cancelled; it finishes. A Completed item
            // can still be marked Canceled, which has no effect because it is never run again.
            if (m_WorkItemStatus != WorkItemState.InProgress)
            {
                m_WorkItemStatus = WorkItemState.Canceled;
            }
        }
        #endregion

    }
}
