/*
 * Starts the congress API server as a child process on a temporary copy of the sample data. It
 * lets tests stop and restart the server, or swap one data file while it runs. One instance is
 * shared by every test class in the "congress" collection. Parallel runs are off for the whole
 * assembly, because all tests use the one server on port 443 and the same data folder. The server
 * reads the data files on each request, so a file changed by Serving takes effect at once without
 * a restart.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using DeviceStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalvitra.Tests
{
    /// <summary>The API server stand-in on a copy of the sample data, shared by the tests of the screens.</summary>
    public sealed class Congress : IDisposable
    {
        /// <summary>
        /// Four levels up from the build output folder, where the stubs and .certs folders are
        /// looked for.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        Process server;

        public Congress()
        {
            var sample = Path.Combine(Root, "stubs/Server/data");
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // Data is already set here, because property initializers run before the
                // constructor body.
                var copy = Path.Combine(Data, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Start();
        }

        public string Data { get; } = Directory.CreateTempSubdirectory().FullName;

        /// <summary>What the server printed.</summary>
        public ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();

        /// <summary>Whether the server prints the line within a few seconds.</summary>
        public bool Logged(string line)
        {
            // Polls up to 50 times at 50 ms, about 2.5 seconds. Log keeps lines from earlier
            // server runs, so a line printed before a restart still counts.
            for (var i = 0; i < 50 && !Log.Contains(line); i++)
                Thread.Sleep(50);
            return Log.Contains(line);
        }

        /// <summary>The app started on a new device with empty storage.</summary>
        public static Device Device(bool online = true)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var device = new Device(Path.Combine(folder, "files"), Path.Combine(folder, "sdcard")) { Online = online };
            device.Start(typeof(MainActivity).Assembly);
            return device;
        }

        public void Start()
        {
            // The server takes the data folder and the certificate folder as its two arguments.
            server = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Server.dll"), Data, Path.Combine(Root, ".certs")])
            {
                RedirectStandardOutput = true,
            });
            server.OutputDataReceived += (sender, e) => Log.Enqueue(e.Data);
            server.BeginOutputReadLine();
            // Waits up to 150 × 100 ms, about 15 seconds, for the port to accept a connection, and
            // returns either way.
            for (var i = 0; i < 150 && !Listening(); i++)
                Thread.Sleep(100);
        }

        public void Stop()
        {
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose() => Stop();

        /// <summary>Runs the action with the server down, then starts it again.</summary>
        public void Down(Action action)
        {
            Stop();
            try
            {
                action();
            }
            finally
            {
                // Restarts in finally, so a failing assertion inside the action still leaves the
                // server up for the next test.
                Start();
            }
        }

        /// <summary>Runs the action while the server serves the given content for a data file.</summary>
        public void Serving(string file, string content, Action action)
        {
            var path = Path.Combine(Data, file);
            var kept = File.ReadAllText(path);
            File.WriteAllText(path, content);
            try
            {
                action();
            }
            finally
            {
                // Puts the original text back even when the action throws.
                File.WriteAllText(path, kept);
            }
        }

        static bool Listening()
        {
            try
            {
                // The constructor connects at once, so it succeeds only after Kestrel listens, and
                // a SocketException means not yet.
                using (new TcpClient("127.0.0.1", 443))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    [CollectionDefinition("congress")]
    public class CongressCollection : ICollectionFixture<Congress> { }
}
