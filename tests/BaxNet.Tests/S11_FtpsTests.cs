using System;
using System.Diagnostics;
using System.IO;
using System.Security.Authentication;
using Brivivio.internet;
using Xunit;

namespace BaxNet.Tests
{
    /// <summary>
    /// S11: TbaxFTP (FluentFTP, explicit FTPS) against pyftpdlib's TLS handler on 127.0.0.1. Each server makes
    /// its own test CA; Mono trusts one only when cert-sync --user has put it in this run's private store.
    /// </summary>
    public class S11_FtpsTests
    {
        /// <summary>
        /// Static, so all tests of the class share one certificate store.
        /// </summary>
        private static readonly string monoHome = Loopback.newDir("monohome");

        static S11_FtpsTests()
        {
            // Mono reads the user certificate store under XDG_CONFIG_HOME: point it at this run's own store.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", monoHome + ".config");
        }

        private static Process startServer(string aWork, int aPort)
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ftps_server.py");
            // The paths are quoted so that spaces survive. The script gets its work folder and
            // port.
            return Loopback.startPython("\"" + script + "\" \"" + aWork + "\" " + aPort, aPort);
        }

        private static void trust(string aCaFile)
        {
            // HOME and XDG_CONFIG_HOME match this process's settings, so cert-sync writes to the
            // same store that Mono reads.
            ProcessStartInfo psi = new ProcessStartInfo("cert-sync", "--user \"" + aCaFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["HOME"] = monoHome;
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = monoHome + ".config";
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Each server makes a fresh CA, so exactly one new root is expected. The output
                // becomes the failure message.
                Assert.True(p.ExitCode == 0 && output.Contains("1 new root"), output);
            }
        }

        [Fact]
        public void S11_Ftps_CreateDirAndPutFileOnTrustedServer()
        {
            string work = Loopback.newDir("ftps");
            int port = Loopback.freePort();
            Process server = startServer(work, port);
            try
            {
                // ca.pem is read only after the server accepts connections, since the server
                // creates it in the work folder.
                trust(work + "ca.pem");
                string local = Loopback.newDir("ftpup") + "upload.bin";
                byte[] bytes = new byte[70000];
                // A fixed seed gives the same 70000 bytes on every run.
                new Random(11).NextBytes(bytes);
                File.WriteAllBytes(local, bytes);

                TbaxFTP ftp = new TbaxFTP("localhost:" + port);
                ftp.open("bax", "baxpwd");
                Assert.False(ftp.directoryExists("drop"));
                ftp.createDir("drop");
                Assert.True(ftp.directoryExists("drop"));
                ftp.changeDir("drop");
                ftp.putFile(local);
                Assert.True(ftp.fileExists("upload.bin"));
                // Uploads again onto the existing file. It must still be there afterwards.
                ftp.putFile(local);
                Assert.True(ftp.fileExists("upload.bin"));
                ftp.close();

                // The server serves work + "root/", so the upload is checked byte for byte on
                // disk.
                Assert.Equal(bytes, File.ReadAllBytes(work + "root/drop/upload.bin"));
            }
            finally { Loopback.stop(server); }
        }

        [Fact]
        public void S11_Ftps_UntrustedCertificateIsRefused()
        {
            string work = Loopback.newDir("ftpsbad");
            int port = Loopback.freePort();
            Process server = startServer(work, port);
            try
            {
                TbaxFTP ftp = new TbaxFTP("localhost:" + port);
                // This server's CA was never passed to cert-sync, so the TLS handshake must fail.
                Assert.ThrowsAny<AuthenticationException>(() => ftp.open("bax", "baxpwd"));
            }
            finally { Loopback.stop(server); }
        }
    }
}
