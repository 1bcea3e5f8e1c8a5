/*
 * Starts the SqlServerStandIn executable under mono on a free loopback port, waits until it
 * accepts connections, and gathers the lines it prints. A test connects through ConnectionString
 * and then reads the printed lines with Lines. The output handler fills the list on another
 * thread, so every access to it takes the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UI.Setup.Tests
{
    /// <summary>
    /// Runs the SQL Server stand-in on a free loopback port and collects the lines it prints.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public StandIn()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so that
            // the child process can bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe");
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + port)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                    lock (lines) lines.Add(e.Data);
            };
            process.Start();
            process.BeginOutputReadLine();
            ConnectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=Monitoring;User ID=setup;Password=setup";
            // Attempts 0 to 99 are caught and each is followed by a 100 ms pause; when attempt 100
            // fails, the filter no longer matches and the SocketException reaches the caller.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // This probe connection is closed at once, and StandIn ends that session
                    // without printing anything.
                    using (new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string ConnectionString { get; }

        /// <summary>
        /// Waits until the stand-in has printed the given number of lines, or ten seconds.
        /// </summary>
        public List<string> Lines(int count)
        {
            // After 100 pauses of 100 ms, whatever has arrived is returned, so a short count fails
            // the assertion instead of blocking.
            for (int wait = 0; wait < 100; wait++)
            {
                lock (lines)
                {
                    if (lines.Count >= count)
                        return new List<string>(lines);
                }
                Thread.Sleep(100);
            }
            lock (lines) return new List<string>(lines);
        }

        public void Dispose()
        {
            // The child process never exits on its own, so it is killed here.
            process.Kill();
            process.Dispose();
        }
    }
}
