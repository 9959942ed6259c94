using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Qiniu.RS;
using QiniuServer;
using QLogFetch.Models;

namespace QLogFetch.Tests
{
    /// <summary>
    /// One stand-in server for all tests, on a free port, serving a temporary root folder; the
    /// SDK's RS host points at it.
    /// </summary>
    internal static class TestServer
    {
        public static readonly string AccessKey = new string('A', 40);
        public static readonly string SecretKey = new string('S', 40);
        private const string Domain = "cdn.example.com";
        private const string Day = "2026-12-01";

        private static readonly string root = Path.Combine(Path.GetTempPath(), "qlogfetch-" + Guid.NewGuid());
        private static readonly int port;

        static TestServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Directory.CreateDirectory(Path.Combine(root, Domain, Day));
            new StandInServer(port, root, AccessKey, SecretKey).Start();
            BucketManager.RSHOST = "127.0.0.1:" + port;
        }

        /// <summary>
        /// Writes a log file of the given size on the server and returns its queue item.
        /// </summary>
        public static LogItem CreateLog(string name, int size)
        {
            byte[] bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            string file = Path.Combine(root, Domain, Day, name);
            File.WriteAllBytes(file, bytes);
            return new LogItem
            {
                Domain = Domain,
                Day = Day,
                Name = name,
                Size = size,
                Mtime = new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeSeconds(),
                Url = string.Format("http://127.0.0.1:{0}/logs/{1}/{2}/{3}", port, Domain, Day, name)
            };
        }

        public static byte[] Content(LogItem item)
        {
            return File.ReadAllBytes(Path.Combine(root, Domain, Day, item.Name));
        }

        public static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
