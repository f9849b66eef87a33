using System;
using System.Collections.Generic;
using System.Threading;
using Sony.Utilities.SSL;
using Sony.Utilities.VPM.SPMCommon;
using Sony.Utilities.VPM.SPMDrv;

namespace SPMDrvExample
{
    /// <summary>
    /// Example caller: does the calling application's part. It reads commands from standard
    /// input, one a line ("&lt;command id&gt; &lt;flag&gt; &lt;param1&gt; [&lt;spec info&gt;]"), runs each
    /// through DeviceCommander and prints the results, then gives the devices back and prints the
    /// stand-in machine's state.
    /// </summary>
    internal static class Program
    {
        #region Constant Definition

        /// <summary>
        /// The queued changes run on background threads and not all of them report a result: they
        /// count as run once no result has come for this long.
        /// </summary>
        private const int SETTLE_MS = 3000;
        #endregion

        #region Member Variables

        private static int m_LastActivityTick = Environment.TickCount;
        #endregion

        private static int Main()
        {
            DeviceCommander commander = DeviceCommander.Instance;
            commander.CommandEnd += OnCommandEnd;

            List<int> ranIds = new List<int>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Split((char[])null, 4, StringSplitOptions.RemoveEmptyEntries);
                int commandId = 0;
                int flag = 0;
                int param1 = 0;
                if (parts.Length == 0)
                {
                    continue;
                }
                if (parts.Length < 3 || !int.TryParse(parts[0], out commandId) ||
                    !int.TryParse(parts[1], out flag) || !int.TryParse(parts[2], out param1))
                {
                    Console.Error.WriteLine("skipped, not '<command id> <flag> <param1> [<spec info>]': {0}", line);
                    continue;
                }

                CommandInfo info = new CommandInfo();
                info.CommandID = commandId;
                info.Flag = flag;
                info.Param1 = param1;
                info.SpecInfo = (parts.Length > 3) ? parts[3] : String.Empty;

                Console.WriteLine("command: {0} {1} {2} {3}", commandId, flag, param1, info.SpecInfo);
                commander.ExecCommand(info);
                if (!ranIds.Contains(commandId))
                {
                    ranIds.Add(commandId);
                }
            }

            Interlocked.Exchange(ref m_LastActivityTick, Environment.TickCount);
            while (unchecked(Environment.TickCount - m_LastActivityTick) < SETTLE_MS)
            {
                Thread.Sleep(100);
            }

            foreach (int commandId in ranIds)
            {
                CommandInfo info = new CommandInfo();
                info.CommandID = commandId;
                DeviceCommander.Terminate(info, true);
            }
            commander.CommandEnd -= OnCommandEnd;
            DeviceCommander.ReleaseInstance();

            PrintState();
            return 0;
        }

        private static void OnCommandEnd(object sender, EventArgs e)
        {
            Interlocked.Exchange(ref m_LastActivityTick, Environment.TickCount);
            Console.WriteLine("result: {0}", ((CommandEndArgs)e).LastCmdResult);
        }

        /// <summary>
        /// Prints the stand-ins' state: the display's mode and each device's power and enabled state.
        /// </summary>
        private static void PrintState()
        {
            Console.WriteLine("display: {0}-bit colour, {1} Hz", GdiAPIStaticWrapper.ColorBits, GdiAPIStaticWrapper.RefreshRate);
            foreach (StandInDevice device in StandInMachine.Devices)
            {
                Console.WriteLine("{0}: power {1}, {2}", device.Description,
                                  device.Powered ? "on" : "off", device.Enabled ? "enabled" : "disabled");
            }
            Console.WriteLine("LAN switch: {0}", StandInMachine.LanSwitchOn ? "on" : "off");
        }
    }
}
