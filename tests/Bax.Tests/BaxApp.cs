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

        /// <summary>The text of the log file (shared read) once it holds aExpected; the logger writes on its own thread.</summary>
        public static string readLog(string aFile, string aExpected)
        {
            string text = string.Empty;
            for (int i = 0; i < 100 && !text.Contains(aExpected); i++)
            {
                Thread.Sleep(50);
                sydanoAppCfg.waitUntilLogIsOver();
                if (!File.Exists(aFile)) continue;
                using (var r = new StreamReader(new FileStream(aFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    text = r.ReadToEnd();
            }
            return text;
        }
    }
}
