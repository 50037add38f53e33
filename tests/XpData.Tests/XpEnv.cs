using System;
using System.IO;
using Brivivio.DAL;
using Brivivio.Foundation;

namespace XpData.Tests
{
    // Starts 003 the way a console program does: its folders under a fresh temp folder, one
    // connection file (ODBC -> MariaDB on 127.0.0.1), the connection pool and a user.
    public static class XpEnv
    {
        static string Env(string aName, string aDefault)
        {
            string v = Environment.GetEnvironmentVariable(aName);
            return string.IsNullOrEmpty(v) ? aDefault : v;
        }

        public static string OdbcConnFileText
        {
            get
            {
                return "DBMS=ODBC;Driver={MariaDB Unicode};Server=127.0.0.1;Port=" + Env("ENTERPRISE_DB_PORT", "3306")
                    + ";Database=" + Env("ENTERPRISE_DB_NAME", "enterprise_test") + ";Uid=" + Env("ENTERPRISE_DB_USER", "enterprise")
                    + ";Pwd=" + Env("ENTERPRISE_DB_PWD", "enterprise") + ";";
            }
        }

        public static string NewRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "xpdata-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        // Physical folders end with '/': Mono does not map a trailing '\' of a started program's
        // working directory (PathTemporal, used by the PDF builder).
        public static string StartApp(string aRoot)
        {
            xpApp.IsConsoleApp = true;
            xpApp.PathDBConnections = Dir(aRoot, "DBConnections");
            xpApp.PathReportsFiles = Dir(aRoot, "reports");
            xpApp.PathExtras = Dir(aRoot, "extras");
            xpApp.PathTemporal = Dir(aRoot, "temp");
            xpApp.PathTemporalForWebAccess = Dir(aRoot, "tempWeb");
            xpApp.PathUsersConfig = Dir(aRoot, "usersConfig");
            xpApp.PathUsersConfigTemplates = Dir(aRoot, "usersConfig/templates");
            xpApp.PathLogs = Dir(aRoot, "logs");
            File.WriteAllText(xpApp.PathDBConnections + "main.config", OdbcConnFileText);
            xpApp.DBConnPool = new TxpDBConnPool();
            return aRoot;
        }

        public static TxpUser NewUser()
        {
            TxpUser user = new TxpUser();
            user.IdUser = "7";
            return user;
        }

        public static string Dir(string aRoot, string aName)
        {
            string dir = Path.Combine(aRoot, aName) + "/";
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A started application with a fresh MariaDB table of the given rows.
        public static TxpDBConnection StartWithTable(string aTable, string aColumns, string aValues)
        {
            StartApp(NewRoot());
            TxpDBConnection cx = MainCx();
            cx.ExecSQL("DROP TABLE IF EXISTS " + aTable);
            cx.ExecSQL("CREATE TABLE " + aTable + " (" + aColumns + ")");
            cx.ExecSQL("INSERT INTO " + aTable + " VALUES " + aValues);
            return cx;
        }

        public static TxpDBConnection MainCx()
        {
            return xpApp.DBConnPool.GetDBConnectionWithName("main");
        }
    }
}
