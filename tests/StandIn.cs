using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using ComBridge;
using Xunit;

namespace ComBridge.Tests
{
    /// <summary>
    /// The application server's stand-in, run under Mono on a free port of this machine, with the
    /// lines it prints for each call it serves.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        const string Name = "AppServer";
        public readonly int Port;
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        Process process;

        public StandIn()
        {
            Port = FreePort();
            Start();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Start()
        {
            // The test runs from tests/bin/CONFIGURATION/net10.0/.
            string bin = AppContext.BaseDirectory, configuration = new DirectoryInfo(bin).Parent.Name;
            string exe = Path.GetFullPath(Path.Combine(bin, "../../../../stubs/AppServer/bin", configuration, "net48/AppServer.exe"));
            var info = new ProcessStartInfo("mono", $"\"{exe}\" {Port} {Name}")
                { RedirectStandardInput = true, RedirectStandardOutput = true };
            var ready = new ManualResetEventSlim();
            process = Process.Start(info);
            process.OutputDataReceived += (sender, line) =>
            {
                if (line.Data == null) return;
                Lines.Enqueue(line.Data);
                if (line.Data.StartsWith("Listening")) ready.Set();
            };
            process.BeginOutputReadLine();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "the stand-in did not start");
        }

        /// <summary>Ends the stand-in at once, as a dropped server would.</summary>
        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        public AppServerComClient Connect()
        {
            var client = new AppServerComClient();
            client.Set_Appserver("localhost:" + Port, Name);
            return client;
        }

        public AppServerComClient LogIn(string user)
        {
            var client = Connect();
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "secret" }, out _, out _));
            return client;
        }

        /// <summary>Gives the client's channel so short a timeout that its next call times out
        /// after it was sent, as on a slow server. Mono's listener may then leave the next connection
        /// unserved, so such a client gets a stand-in of its own.</summary>
        public static void TimeOutNextCall(AppServerComClient client) =>
            ((IContextChannel)typeof(AppServerComClient).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(client)).OperationTimeout = TimeSpan.FromTicks(1);

        /// <summary>Waits for a line the stand-in printed; it is read from its output a little
        /// after the reply.</summary>
        public void AssertPrinted(string line)
        {
            for (int tries = 0; tries < 50 && !Lines.Contains(line); tries++)
                Thread.Sleep(100);
            Assert.Contains(line, Lines);
        }

        public void Dispose() => Stop();
    }
}
