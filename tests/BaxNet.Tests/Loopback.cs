using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brivivio.foundation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BaxNet.Tests
{
    /// <summary>
    /// The console application the tests run as (sydanoAppCfg started once per process in a temp
    /// folder), and the loopback servers they start and stop.
    /// </summary>
    static class Loopback
    {
        public static readonly string appDir = Path.Combine(Path.GetTempPath(), "baxnet_" + Guid.NewGuid().ToString("N")) + "/";

        static Loopback()
        {
            Directory.CreateDirectory(appDir);
            File.WriteAllText(appDir + "baxnet.cfg", "[Log]\r\nLogErrors=1\r\n");
            sydanoAppCfg.startUpForConsoleApp(appDir + "baxnet.exe");
        }

        /// <summary>Writes the [Mail] section into the application's settings file and reloads it.</summary>
        public static void setMailSettings(string aMailSection)
        {
            File.WriteAllText(appDir + "baxnet.cfg", "[Log]\r\nLogErrors=1\r\n[Mail]\r\n" + aMailSection);
            sydanoAppCfg.loadSettings();
        }

        public static string newDir(string aName)
        {
            string d = appDir + aName + "_" + Guid.NewGuid().ToString("N").Substring(0, 6) + "/";
            Directory.CreateDirectory(d);
            return d;
        }

        public static int freePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts Debian's python3 with the arguments and waits until the port accepts.</summary>
        public static Process startPython(string aArgs, int aPort)
        {
            ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3", aArgs) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            Process p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            DateTime until = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < until && !p.HasExited)
            {
                try { using (TcpClient c = new TcpClient("127.0.0.1", aPort)) return p; }
                catch (SocketException) { Thread.Sleep(200); }
            }
            stop(p);
            throw new Exception("Loopback server did not start: python3 " + aArgs);
        }

        public static void stop(Process aProcess)
        {
            if (!aProcess.HasExited) aProcess.Kill();
            aProcess.WaitForExit(5000);
        }

        /// <summary>Waits until the condition holds; fails the test after aSeconds.</summary>
        public static void waitFor(Func<bool> aCondition, string aWhat, int aSeconds = 20)
        {
            DateTime until = DateTime.Now.AddSeconds(aSeconds);
            while (!aCondition())
            {
                if (DateTime.Now > until) throw new TimeoutException("Timed out waiting for " + aWhat);
                Thread.Sleep(200);
            }
        }
    }
}
