using System;
using System.IO;
using System.Threading;
using Brivivio.foundation;

namespace Bax.Tests
{
    /// <summary>Starts the framework once per test process as a console app in a temp folder.</summary>
    static class BaxApp
    {
        static readonly object startLock = new object();
        public static string dir;

        public static string ensureStarted()
        {
            lock (startLock)
            {
                if (dir != null) return dir;
                string d = newTempDir("app");
                File.WriteAllText(Path.Combine(d, "baxtest.cfg"),
                    "[App]\r\nTitle=Bax test\r\nPwd_CF=s3cret=x\r\n[Log]\r\nLogSysInfo=true\r\n[Formats]\r\nDate=Y-m-d\r\nDateServer=yyyy-MM-dd\r\n[Formats_es-MX]\r\nCurrency=MX$ 0.00\r\n");
                sydanoAppCfg.startUpForConsoleApp(Path.Combine(d, "baxtest.exe"), "Bax tests");
                dir = d;
                return d;
            }
        }

        public static string newTempDir(string aPrefix)
        {
            string d = Path.Combine(Path.GetTempPath(), "bax_" + aPrefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Waits for the logger's worker and returns the text of the file (shared read).</summary>
        public static string readLog(string aFile)
        {
            for (int i = 0; i < 50 && !File.Exists(aFile); i++) Thread.Sleep(100);
            sydanoAppCfg.waitUntilLogIsOver();
            using (var r = new StreamReader(new FileStream(aFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return r.ReadToEnd();
        }
    }
}
