/*
 * Tests FTPManager against a real FTP server that xunit starts once for the test class through
 * IClassFixture. The fixture picks a free loopback port and launches pyftpdlib as a child process,
 * serving a fresh temporary folder with one writable account. It then blocks until the port
 * accepts connections, and disposing it kills the process. Each test builds its own FTPManager on
 * the fixture's Address, so all tests share one server folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Lorlarix.Tests
{
    /// <summary>
    /// Debian's pyftpdlib on a free loopback port over a temporary folder, for the tests of one class.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        public readonly string Address;
        readonly Process process;

        public FtpServer()
        {
            // A random name under the temp folder gives each fixture its own empty server root.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            int port = FreePort();
            Address = "ftp://127.0.0.1:" + port + "/";
            var start = new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -u tester -P secret -d " + folder)
            { UseShellExecute = false, RedirectStandardError = true };
            process = Process.Start(start);
            // Reading stderr asynchronously keeps draining the redirected pipe, so the server
            // never stalls on a full buffer.
            process.BeginErrorReadLine();
            WaitForPort(port);
        }

        /// <summary>
        /// Binding to port 0 lets the OS assign an unused port. The port is read back and the
        /// listener released, so another process can bind it.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void WaitForPort(int port)
        {
            // Polls every 100 ms. Failures at i = 0 to 99 are caught and slept on, so the 101st
            // failed attempt, after about ten seconds, lets the SocketException escape.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the server is gone before disposal counts as
            // finished.
            process.Kill();
            process.WaitForExit();
        }
    }

    public class FTPManagerTests : IClassFixture<FtpServer>
    {
        readonly FtpServer server;

        public FTPManagerTests(FtpServer server)
        {
            this.server = server;
        }

        [Fact]
        public void UploadThenListAndDownloadTheSameBytes()
        {
            var ftp = new FTPManager(server.Address, "tester", "secret");
            string local = Path.GetTempFileName(), back = Path.Combine(Path.GetTempPath(), Misc.GetNewGUIDString());
            Misc.CreateFile(local, 5, true);
            // One file is uploaded by path and one by FileInfo. Both name lists are sorted before
            // comparing, so listing order does not matter.
            ftp.Upload(local);
            var info = new FileInfo(Path.GetTempFileName());
            File.WriteAllText(info.FullName, "second file");
            ftp.Upload(info);
            Assert.Equal(new[] { Path.GetFileName(local), info.Name }.OrderBy(n => n), ftp.GetFileList("").OrderBy(n => n));
            ftp.Download(back, Path.GetFileName(local));
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(back));
            // Without the third argument, Download throws IOException when the target already
            // exists and leaves the target unchanged. Passing true overwrites it.
            Assert.Throws<IOException>(() => ftp.Download(back, info.Name));
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(back));
            ftp.Download(back, info.Name, true);
            Assert.Equal("second file", File.ReadAllText(back));
        }

        [Fact]
        public void GetFileListIsNullOnAWrongPassword()
        {
            // A failed login gives null from GetFileList, not an exception.
            Assert.Null(new FTPManager(server.Address, "tester", "wrong").GetFileList(""));
        }

        [Fact]
        public void DownloadOfAMissingFileThrows()
        {
            var ftp = new FTPManager(server.Address, "tester", "secret");
            // A remote file that does not exist surfaces as a WebException.
            Assert.Throws<WebException>(() => ftp.Download(Path.GetTempFileName(), "missing.txt"));
        }
    }
}
