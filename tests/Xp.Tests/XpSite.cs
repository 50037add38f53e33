using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Brivivio.Foundation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xp.Tests
{
    /// <summary>
    /// One application folder in a temp folder for the whole run (xpApp is static): the framework's
    /// data files copied from the build output, a users file, role directives, a menu and a toolbar.
    /// </summary>
    public static class XpSite
    {
        /// <summary>
        /// A new folder per run. It ends with "/" because every path below is built by
        /// concatenation.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "xptests-" + Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// Three levels up from the test binaries.
        /// </summary>
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));

        static XpSite()
        {
            // BaseDirectory ends with exactly one "/" whether or not it had one.
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
            CopyDir(bin + "config", Root + "config");
            CopyDir(bin + "globalization", Root + "globalization");
            Directory.CreateDirectory(Root + "config/security");
            File.WriteAllText(Root + "config/security/Users.config", "<users>\n"
                + "\t<user id='1'\tuid='jdoe'\tfirstname='John'\tlastname='Doe'\temail='jdoe@example.com'\tidrol='1' enabled='1'/>\n"
                + "\t<user id='2'\tuid='mroe'\tfirstname='Mary'\tlastname='Roe'\temail='mroe@example.com'\tidrol='2' enabled='1'/>\n"
                + "\t<user id='3'\tuid='ana'\tfirstname='Ana'\tlastname='Gil'\temail='ana@example.com'\tidrol='1' enabled='1'/>\n"
                + "\t<user id='4'\tuid='off'\tfirstname='Old'\tlastname='User'\temail='off@example.com'\tidrol='2' enabled='0'/>\n</users>\n");
            // Role 1 grants menus 10, 20 and 30, edit, insert and delete on class 10, and
            // visibility of attributes 1001 and 1002. Role 2 grants menu 10 and no edit. Lines
            // starting with ";" and text after " ;" are comments.
            File.WriteAllText(Root + "config/security/1.config", ";Directives\n10=1\n20=1\n30=1\nCanEdit_10=1\nCanInsert_10=1\nCanDelete_10=1 ; all\nAttrVisible_1001=1\nAttrVisible_1002=1\n");
            File.WriteAllText(Root + "config/security/2.config", ";Directives\n10=1\nCanEdit_10=0\n");
            File.WriteAllText(Root + "config/Menu.config", "<Menu>\n<item Id='100' Text='Catalogs'>\n"
                + "<item Id='10' Text='Customers' Target='fCustomer.aspx'/>\n<item Id='20' Text='Products' Target='fProduct.aspx'/>\n</item>\n"
                + "<separator/>\n<item Id='30' Text='Sales' Target='rSales.aspx'/>\n<item Id='40' Text='NoTarget'/>\n<item Id='-3' Text='Exit'/>\n</Menu>\n");
            // Each line holds command|icon|directive|... and {0} takes the class id. cmdFirst and
            // cmdRun have no directive, so every role gets them unless they are excluded.
            File.WriteAllText(Root + "config/guiToolBarStd.config", "cmdFirst|icoFirst.gif||\ncmdInsert|icoInsert.gif|CanInsert_{0}|\n"
                + "cmdDelete|icoDelete.gif|CanDelete_{0}|\ncmdSave|icoSave.gif|CanEdit_{0}|\ncmdRun|icoRun.gif||switch|runIt\n");
            // SetPaths is non-public, so it is called through reflection. Root is the physical
            // folder and "/app" the virtual one.
            typeof(xpApp).GetMethod("SetPaths", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Root, "/app" });
            xpApp.LoginOption = TiLoginOptions.UserMustExistsInDirectives;
            xpEventLog.EnableEventLogger = false;   // its batches go to SQL Server
        }

        /// <summary>
        /// Empty on purpose: any call runs the static constructor first.
        /// </summary>
        public static void Init() { }

        /// <summary>A user signed in with its default password "a".</summary>
        public static TxpUser SignIn(string aUID)
        {
            TxpUser user = new TxpUser(aUID, "default");
            // On a failed check, the framework's last log message becomes the assertion text.
            Assert.True(user.CheckUser(user.GetPwdHashed("a"), ""), user.LastLogMessage);
            return user;
        }

        public static void CopyDir(string aFrom, string aTo)
        {
            Directory.CreateDirectory(aTo);
            foreach (string f in Directory.GetFiles(aFrom, "*", SearchOption.AllDirectories))
            {
                // Only the part below aFrom is kept. CopyDir("b/config", "r/config") copies
                // b/config/a/x.xml to r/config/a/x.xml.
                string to = aTo + f.Substring(aFrom.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                // Overwrite, so copying into an existing site folder again does not throw.
                File.Copy(f, to, true);
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port; the listener is stopped so the
            // server can bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts a loopback server and waits (up to 60 s) until its port answers.</summary>
        public static Process StartServer(string aFile, string aArgs, int aPort)
        {
            ProcessStartInfo psi = new ProcessStartInfo(aFile, aArgs) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process p = Process.Start(psi);
            // Output is read and discarded asynchronously so the server never blocks on a full
            // pipe.
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // 240 tries at 250 ms each comes to 60 s.
            for (int i = 0; i < 240; i++)
            {
                try { using (new TcpClient("127.0.0.1", aPort)) return p; }
                catch (SocketException) { Thread.Sleep(250); }
                // Stops waiting at once, with the exit code, if the server has died.
                Assert.False(p.HasExited, aFile + " ended with " + (p.HasExited ? p.ExitCode : 0));
            }
            p.Kill();
            throw new Exception("Server on port " + aPort + " did not start: " + aFile + " " + aArgs);
        }

        public static string OdbcConnString()
        {
            return "Driver={MariaDB Unicode};Server=127.0.0.1;Port=" + Env("ENTERPRISE_DB_PORT", "3306")
                + ";Database=" + Env("ENTERPRISE_DB_NAME", "enterprise_test") + ";Uid=" + Env("ENTERPRISE_DB_USER", "enterprise")
                + ";Pwd=" + Env("ENTERPRISE_DB_PWD", "enterprise") + ";";
        }

        private static string Env(string aName, string aDefault)
        {
            string v = Environment.GetEnvironmentVariable(aName);
            // An empty variable counts as unset.
            return string.IsNullOrEmpty(v) ? aDefault : v;
        }
    }
}
