using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Sony.Utilities.SSL;
using Sony.Utilities.VPM.SPMCommon;
using Sony.Utilities.VPM.SPMDrv;
using Xunit;

// The stand-ins are one machine with static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPMDrv.Tests
{
    /// <summary>
    /// A fresh commander on a machine in its starting state, with the CommandEnd results it raised.
    /// </summary>
    internal sealed class CommanderSession : IDisposable
    {
        private readonly List<CommandResult> m_Results = new List<CommandResult>();
        private readonly DeviceCommander m_Commander;

        public CommanderSession()
        {
            DeviceCommander.ReleaseInstance();
            StandInMachine.Reset();
            GdiAPIStaticWrapper.Reset();
            m_Commander = DeviceCommander.Instance;
            m_Commander.CommandEnd += OnCommandEnd;
        }

        public DeviceCommander Commander
        {
            get { return m_Commander; }
        }

        public CommandResult[] Results
        {
            get
            {
                lock (m_Results)
                {
                    return m_Results.ToArray();
                }
            }
        }

        public void Exec(CommandId id, int flag, int param1)
        {
            m_Commander.ExecCommand(new CommandInfo { CommandID = (int)id, Flag = flag, Param1 = param1 });
        }

        /// <summary>
        /// Waits until the result has been raised, for at most the timeout.
        /// </summary>
        public bool WaitFor(CommandResult expected, int timeoutMs = 5000)
        {
            return Poll(() => Array.IndexOf(Results, expected) >= 0, timeoutMs);
        }

        public static bool Poll(Func<bool> condition, int timeoutMs)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            m_Commander.CommandEnd -= OnCommandEnd;
            DeviceCommander.ReleaseInstance();
        }

        private void OnCommandEnd(object sender, EventArgs e)
        {
            lock (m_Results)
            {
                m_Results.Add(((CommandEndArgs)e).LastCmdResult);
            }
        }
    }
}
