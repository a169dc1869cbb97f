/*
 * Starts an external device simulator under mono on a free UDP loopback port and gathers its
 * standard output lines in a locked list. The constructor blocks until a line starting with
 * LISTENING appears, then WaitFor polls the same log for any later line, and Kill or Dispose ends
 * the process. The static WaitForEvent and Connect hook a controller's event bus, run an action,
 * and pump Windows messages until a matching event arrives or the timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GARDENIA.Comm;
using GARDENIA.Core;
using GARDENIA.UI;

namespace GARDENIA.Tests
{
    /// <summary>
    /// Runs stubs/DeviceSimulator on a free loopback port and collects its log.
    /// </summary>
    internal sealed class Simulator : IDisposable
    {
        public readonly int port;
        private readonly Process process;
        /// <summary>
        /// Written by the output callback on another thread and read by WaitFor, so both take a
        /// lock on it.
        /// </summary>
        private readonly List<string> log = new List<string>();

        public Simulator(string extraArgs = "")
        {
            // Binding to port 0 lets the system pick a free port; the probe is closed so the
            // simulator can bind that port itself.
            UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            probe.Close();
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../../stubs/DeviceSimulator/bin/Release/net48/DeviceSimulator.exe"));
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --udp {1} {2}", exe, port, extraArgs))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // A null Data marks the end of the output stream and is not logged.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            process.BeginOutputReadLine();
            Assert(WaitFor(l => l.StartsWith("LISTENING"), 10000), "simulator did not start");
        }

        /// <summary>
        /// Returns true as soon as any line logged so far matches, including lines from before the
        /// call; it polls every 50 ms.
        /// </summary>
        public bool WaitFor(Func<string, bool> match, int timeout = 8000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeout)
            {
                lock (log)
                {
                    if (log.Any(match)) return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        public void Kill()
        {
            if (!process.HasExited) process.Kill();
            // Waits for exit so the process is gone by the time Dispose returns.
            process.WaitForExit();
        }

        public void Dispose()
        {
            Kill();
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition) throw new Exception(message);
        }

        /// <summary>
        /// Waits until the controller reports an event of the given type and returns it.
        /// </summary>
        public static T WaitForEvent<T>(MController controller, Action start, int timeout = 30000, Func<T, bool> match = null) where T : EventBusArgs
        {
            T found = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Each matching event overwrites found, so the last match before the handler is
            // removed wins; nothing matching leaves null.
            EventHandler<EventBusArgs> handler = (s, e) =>
            {
                T args = e as T;
                if (args != null && (match == null || match(args))) { found = args; done.Set(); }
            };
            controller.controllerEvent.RegisterHandler(handler);
            start();
            // Pumps messages: with a window on this thread, the worker reports through it.
            Stopwatch watch = Stopwatch.StartNew();
            // Waits in 20 ms slices and pumps messages between them until the event fires or the
            // timeout passes.
            while (!done.WaitOne(20) && watch.ElapsedMilliseconds < timeout)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            controller.controllerEvent.RemoveHandler(handler);
            return found;
        }

        public static CommProcessCompletedArgs Connect(MController controller, int port)
        {
            // Any CommProcessCompletedArgs counts, since no match filter is given; a 30 second
            // timeout returns null.
            return WaitForEvent<CommProcessCompletedArgs>(controller, () => controller.ConnectUdp("127.0.0.1", port));
        }
    }
}
