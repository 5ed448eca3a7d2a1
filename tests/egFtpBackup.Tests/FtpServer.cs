using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace egFtpBackup.Tests
{
    /// <summary>
    /// Starts Debian's pyftpdlib on 127.0.0.1:2121 with the user of the shipped App.config, serving a
    /// temporary Root, and stops that process by its handle at the end.
    /// </summary>
    public class FtpServer : IDisposable
    {
        private Process _process;

        public string Root { get; private set; }

        public FtpServer()
        {
            Root = Directory.CreateTempSubdirectory("egFtpRoot").FullName;
            _process = Process.Start("/usr/bin/python3", new string[] { "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", "2121", "-w", "-d", Root, "-u", "backup", "-P", "secret" });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 2121))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception("The FTP server did not start");
        }

        public void Dispose()
        {
            _process.Kill(true);
            _process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
