/*
 * Starts the application server as a Mono child process on a port found free, passing it a fixed
 * user and password, and gathers every line it prints so that tests can wait for one. Start
 * returns only once the server has printed its listening line, and throws after ten seconds
 * without it. Stop closes the server's standard input, which ends its read loop, and kills it
 * after ten more seconds. Calling Stop then Start restarts it on the same port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmPnotuBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server (stubs/AppServer) under Mono on a free port and keeps
    /// the lines it prints.
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        public const string User = "ana";
        public const string Password = "secreto";
        public readonly string Port = FreePort();
        private readonly List<string> lines = new List<string>();
        private Process process;

        public AppServerFixture()
        {
            Start();
        }

        /// <summary>
        /// Port 0 lets the system pick an unused port, which is read back from the bound endpoint
        /// before the listener is released.
        /// </summary>
        public static string FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Start()
        {
            string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe"));
            ProcessStartInfo start = new ProcessStartInfo("mono", exe + " " + Port + " " + User + " " + Password);
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            // Cleared first, because after a restart on the same port the previous process's
            // listening line would otherwise match at once.
            lock (lines)
            {
                lines.Clear();
            }
            process = Process.Start(start);
            process.OutputDataReceived += (sender, e) => { lock (lines) { lines.Add(e.Data); } };
            process.BeginOutputReadLine();
            if (!Printed("Listening on net.tcp://localhost:" + Port + "/KNmPnotuWCF"))
            {
                throw new InvalidOperationException("The stand-in server did not start");
            }
        }

        /// <summary>Waits up to ten seconds for the stand-in to print this line.</summary>
        public bool Printed(string line)
        {
            return SpinWait.SpinUntil(() => { lock (lines) { return lines.Contains(line); } }, 10000);
        }

        public void Stop()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(10000))
            {
                process.Kill();
            }
            process.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
