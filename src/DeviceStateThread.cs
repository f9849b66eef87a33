/*
 * Runs device enable/disable changes in order on one background worker. DeviceStateChange packages
 * the device's SetDeviceState and the target state as a DeviceChangeWorkItem and queues it under
 * m_LockObj. If no worker is active, it starts one. ProcessDevice drains the queue, skips items
 * marked canceled, and hands any non-Normal result to DeviceCommander.Instance.LastCommandResult,
 * which fires CommandEnd. ILinkDevice and PCCardSlotDevice queue here. Final, called when
 * DeviceCommander is released, clears the queue and aborts a live worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Sony.Utilities.VPM.SPMCommon;

namespace Sony.Utilities.VPM.SPMDrv
{
    /// <summary>
    /// Thread Class to manage Device State change
    /// </summary>
    internal class DeviceStateThread
    {
        #region Member Variables
        //  While Work
        private static bool m_IsProcessing = false;

        /// <summary>
        /// FIFO queue of pending state changes. Superseded items remain queued with a Canceled flag
        /// until the worker reaches them.
        /// </summary>
        private static Queue<DeviceChangeWorkItem> m_WorkItemQueue = new Queue<DeviceChangeWorkItem>();

        /// <summary>
        /// Protects the queue and the started flag. The device handler is called outside it, so
        /// callers are not held up by a running change.
        /// </summary>
        private static object m_LockObj = new object();

        /// <summary>
        /// Held only so Final can abort the worker. It keeps pointing at a finished thread, which
        /// is why Final checks IsAlive.
        /// </summary>
        private static Thread m_Thread = null;
        #endregion

        #region Constructor

        private DeviceStateThread()
        {
        }

        /// <summary>
        /// Devices the state change.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="nextStatus">The next status.</param>
        /// <param name="removePrevious">if set to <c>true</c> [remove previous].</param>
        public static void DeviceStateChange(IDeviceStateChangeable device, int nextStatus, bool removePrevious)
        {
            // A null device does nothing: no item, no worker.
            if (device != null)
            {
                try
                {
                    // SetDeviceState is bound to this device here. The worker calls it later with
                    // nextStatus, where 0 disables and any other value enables.
                    DeviceChangeWorkItem workItem = new DeviceChangeWorkItem(device.DeviceType,
                                                                              device.SetDeviceState,
                                                                              nextStatus);
                    if (workItem != null)
                    {
                        lock (m_LockObj)
                        {
                            //  Remove previous;
                            Queue<DeviceChangeWorkItem>.Enumerator lstEnum = m_WorkItemQueue.GetEnumerator();
                            // Each queued item with the same DeviceType is flagged canceled, so
                            // repeated commands for one device collapse to the last one. Example:
                            // Disable(iLink), Enable(iLink), Disable(iLink) in a row runs only the
                            // final Disable, unless the first was already InProgress.
                            if (removePrevious)
                            {
                                bool hasNext = false;
                                try
                                {
                                    hasNext = lstEnum.MoveNext();
                                }
                                catch
                                {
                                    hasNext = false;
                                }

                                // The scan stops at the end, at a null entry, or when MoveNext
                                // throws. Either way the new item is still enqueued below.
                                while (hasNext && lstEnum.Current != null)
                                {
                                    if (lstEnum.Current.DeviceType == workItem.DeviceType)
                                    {
                                        lstEnum.Current.CancelWorkItem();
                                    }

                                    try
                                    {
                                        hasNext = lstEnum.MoveNext();
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                            }
                            // Done inside the cancel lock, so the worker never sees the old items
                            // uncanceled alongside the new one.
                            m_WorkItemQueue.Enqueue(workItem);
                        }
                    }
                }
                catch
                {
                    
                }


                // The flag is tested and set under the lock that the worker clears it under, so
                // the next call queues behind a running worker instead of starting a second one,
                // and an item queued as the worker finishes starts a new one.
                lock (m_LockObj)
                {
                    if (!m_IsProcessing && m_WorkItemQueue.Count > 0)
                    {
                        m_IsProcessing = true;
                        m_Thread = new Thread(new ThreadStart(ProcessDevice));
                        m_Thread.IsBackground = true;
                        // The worker is a background thread, so pending state changes do not block
                        // process exit.
                        m_Thread.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Devices the state change.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="nextStatus">The next status.</param>
        public static void DeviceStateChange(IDeviceStateChangeable device, int nextStatus)
        {
            // Callers of this overload always supersede earlier pending requests for the device
            // type.
            DeviceStateChange(device, nextStatus, true);
        }
        #endregion

        #region Private methods

        private static void ProcessDevice()
        {
            try
            {
                m_IsProcessing = true;
                
                while (true)
                {
                    //  Get Item;
                    DeviceChangeWorkItem workItem = null;
                    lock (m_LockObj)
                    {
                        try
                        {
                            if (m_WorkItemQueue.Count<=0)
                            {
                                m_IsProcessing = false;
                                // Leaving through return skips the final reset below. The flag is
                                // cleared here under the lock instead, so a concurrent
                                // DeviceStateChange starts a fresh worker.
                                return;
                            }

                            workItem = m_WorkItemQueue.Dequeue();
                        }
                        catch
                        {
                            workItem = null;
                            break;
                        }
                    }

                    //  Process Item;
                    if (workItem != null)
                    {
                        // Superseded items are dropped here without running their handler.
                        if (!workItem.Canceled)
                        {
                            CommandResult cmdResult = workItem.ExecWorkItem();
                            // A Normal result is silent. Any other result, including FAIL from a
                            // thrown handler, is reported. Instance may construct the commander on
                            // first use.
                            if (cmdResult != CommandResult.Normal)
                            {
                                //  触发消息
                                if (DeviceCommander.Instance != null)
                                    DeviceCommander.Instance.LastCommandResult = cmdResult;
                            }
                        }
                    }
                }
            }
            catch
            {
                
            }

            m_IsProcessing = false;
        }

        /// <summary>
        /// Finals this instance. Clean all cache.
        /// </summary>
        public static void Final()
        {
            lock (m_LockObj)
            {
                // Pending changes are discarded. The worker exits at its next empty check unless
                // it is aborted below.
                m_WorkItemQueue.Clear();
            }
            if (m_IsProcessing)
            {
                if (m_Thread != null && m_Thread.IsAlive)
                {
                    // The abort stops any state change midway, and no result for it is reported.
                    m_Thread.Abort();
                    m_Thread = null;
                }
                m_IsProcessing = false;
            }
        }
        #endregion
    }
}
