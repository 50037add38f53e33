using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Brivivio.DAL;
using Brivivio.foundation;
using Xunit;

namespace BaxData.Tests
{
    // A console program in a temp folder: dbConnections\main.config and zreports.config (written
    // after it; plain lines) and, in
    // dbConnectionsCustom\, main_test.config and other.config (the line ciphered).
    public class BaxDataFixture : IDisposable
    {
        /// <summary>
        /// An unset variable falls back to the default, so the suite runs against a local database
        /// without setup.
        /// </summary>
        static string env(string aName, string aDefault) { return Environment.GetEnvironmentVariable(aName) ?? aDefault; }
        public readonly string DbName = env("ENTERPRISE_DB_NAME", "enterprise_test");
        public readonly string DbUser = env("ENTERPRISE_DB_USER", "enterprise");
        public readonly string CxLine;
        /// <summary>
        /// A new folder per run; the trailing "/" lets file names be appended directly.
        /// </summary>
        public readonly string ExeDir = Path.Combine(Path.GetTempPath(), "baxdata_" + Guid.NewGuid().ToString("N")) + "/";

        public BaxDataFixture()
        {
            CxLine = "dbms=MySQL;server=127.0.0.1;port=" + env("ENTERPRISE_DB_PORT", "3306") + ";database=" + DbName
                   + ";uid=" + DbUser + ";pwd=" + env("ENTERPRISE_DB_PWD", "enterprise");
            Directory.CreateDirectory(ExeDir + "dbConnections");
            Directory.CreateDirectory(ExeDir + "dbConnectionsCustom");
            File.WriteAllText(ExeDir + "dbConnections/main.config", CxLine);
            File.WriteAllText(ExeDir + "dbConnections/zreports.config", CxLine);
            File.WriteAllText(ExeDir + "dbConnectionsCustom/main_test.config", CxLine);
            sydanoAppCfg.startUpForConsoleApp(ExeDir + "BaxDataProg.exe");
            // other.config holds the connection line ciphered; the first data test checks it is
            // not plain.
            File.WriteAllText(ExeDir + "dbConnectionsCustom/other.config", sydanoCipher.cipherStr(CxLine));
            // The manager is created after every connection file exists, so it sees all four.
            sydanoDBCxPool.createCxManager(sydanoAppCfg.pathDBCx);
        }

        public void Dispose()
        {
            // A locked file must not fail disposal; the folder may then be left behind.
            try { Directory.Delete(ExeDir, true); } catch (IOException) { }
        }
    }

    public class BaxDataTests : IClassFixture<BaxDataFixture>
    {
        readonly BaxDataFixture fx;
        public BaxDataTests(BaxDataFixture aFx) { fx = aFx; }

        /// <summary>
        /// Convert.ToInt32 absorbs the provider's type for COUNT or SUM results (long or decimal).
        /// </summary>
        static int count(TbaxDBConnection aCx, string aSQL, params object[] aParams)
        {
            return Convert.ToInt32(aCx.get1Value(aSQL, aParams));
        }

        [Fact]
        public void S6_ConnectionFilesGiveMainNamedCipheredAndTestConnections()
        {
            Assert.False(File.ReadAllText(fx.ExeDir + "dbConnectionsCustom/other.config").StartsWith("dbms="));
            TbaxDBConnection main = sydanoDBCxPool.getDBCx();
            // getDBCx hands out a clone whose name ends in " (clone)".
            Assert.Equal("main (clone)", main.name);
            Assert.Equal(fx.DbName, main.get1Value("SELECT DATABASE()"));
            Assert.Equal(fx.DbName, sydanoDBCxPool.getDBCx("OTHER").get1Value("SELECT DATABASE()"));
            Assert.Null(sydanoDBCxPool.getDBCx("nosuch"));
            // Names come from both folders; the name passed in is left out of the list.
            Assert.Equal(new[] { "main", "other", "zreports" }, sydanoDBCxPool.getListOfDBCx("main_test").OrderBy(n => n));
            Assert.Equal(7, count(sydanoDBCxPool.getDBCxFromCxStr(fx.CxLine), "SELECT 3 + 4"));

            // Test-unit mode resolves "main" to "main_test". The mode is static, so it is reset in
            // finally for the other tests.
            sydanoAppCfg.setTestUnitMode(true);
            try { Assert.Equal("main_test (clone)", sydanoDBCxPool.getDBCx("main").name); }
            finally { sydanoAppCfg.setTestUnitMode(false); }
        }

        [Fact]
        public void S7_SQLOnMySQLConnection()
        {
            TbaxDBConnection cx = sydanoDBCxPool.getDBCx();
            Assert.Equal("127.0.0.1", cx.getServerName());
            Assert.Equal(fx.DbUser, cx.getUID());
            cx.execSQL("DROP TABLE IF EXISTS bd_s7; DROP TABLE IF EXISTS bd_s7copy");
            // Column spec is name|type|size separated by ';', with 0 where no size applies.
            cx.execSQL(cx.getCreateTableSQL("bd_s7", "id|int|0;name|varchar|50;born|datetime|0"));
            cx.execSQL(cx.getCreateTableSQL("bd_s7copy", "k|int|0;name|varchar|50"));
            string ins = "INSERT INTO bd_s7 (id, name, born) VALUES (@id, @name, @born)";
            // Values bind to the @ parameters in the order they appear.
            cx.execSQL(ins, 1, "Ñandú Pérez", new DateTime(2021, 3, 4, 5, 6, 7));
            cx.execSQL(ins, 2, "Zoë", new DateTime(2022, 1, 1));

            Assert.Equal("Ñandú Pérez", cx.get1Value("SELECT name FROM bd_s7 WHERE id = @id", 1));
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), cx.get1Record("SELECT id, born FROM bd_s7 WHERE name = @n", "Ñandú Pérez")[1]);
            Dictionary<string, object> rec = cx.get1RecordInDict("SELECT name, " + cx.GetSentenceIsNull("NULL", "7") + " AS dflt, "
                                                                + cx.getFuncGETDATE() + " AS now FROM bd_s7 WHERE id = @id", 2);
            Assert.Equal("Zoë", rec["name"]);
            Assert.Equal(7, Convert.ToInt32(rec["dflt"]));
            Assert.IsType<DateTime>(rec["now"]);
            Assert.Null(cx.get1RecordInDict("SELECT name FROM bd_s7 WHERE id = @id", 99));
            Assert.Equal(1, cx.execScalar("SELECT COUNT(*) FROM bd_s7 WHERE born >= @d", new DateTime(2022, 1, 1)));
            Assert.Equal(2, cx.getTotalRowsOfTable("bd_s7"));
            // A double argument comes back as the exact decimal 1.2345678901234.
            Assert.Equal(2.5m, Convert.ToDecimal(cx.get1Value("SELECT @x", 2.5m)));
            Assert.Equal(1.2345678901234m, Convert.ToDecimal(cx.get1Value("SELECT @x", 1.2345678901234)));

            DataSet ds = cx.loadDataSet("SELECT id, name FROM bd_s7 WHERE id > @id ORDER BY id", 0);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            // Every value is quoted as a string, with a newline after each field. \r is stripped
            // so the line ending doesn't matter.
            Assert.Equal("[{\"id\" : \"1\"\n, \"name\" : \"Ñandú Pérez\"\n}\n,{\"id\" : \"2\"\n, \"name\" : \"Zoë\"\n}\n]",
                         cx.dataSetToJSON(ds).Replace("\r", ""));

            cx.execSQL("INSERT INTO bd_s7copy (k, name) VALUES (1, 'before')");
            // Only rows matching the WHERE clause are copied, and the source id becomes the target
            // key. Row 2 lands as k=2 while k=1 stays "before".
            cx.copyDataFromTableToTable("name", "bd_s7", "id", "WHERE id > 1", "name", "bd_s7copy", "k");
            Assert.Equal("2=Zoë", cx.get1Value("SELECT GROUP_CONCAT(k, '=', name) FROM bd_s7copy WHERE k > 1"));
        }

        [Fact]
        public void S7_OneConnectionTransactionThroughASession()
        {
            // A second connection checks that uncommitted rows are not visible outside the
            // transaction.
            TbaxDBConnection cx = sydanoDBCxPool.getDBCx(), other = sydanoDBCxPool.getDBCx();
            // InnoDB is required; a non-transactional engine would keep the rolled-back row.
            cx.execSQL("DROP TABLE IF EXISTS bd_s7tr; CREATE TABLE bd_s7tr (id int) ENGINE=InnoDB");
            // The session must be set before oneCxOpen, which opens the connection through it.
            cx.setSession(new OneCxSession());
            cx.oneCxOpen();
            try
            {
                cx.oneCxBeginTran();
                cx.execSQL("INSERT INTO bd_s7tr VALUES (@id)", 1);
                Assert.Equal(1, count(cx, "SELECT COUNT(*) FROM bd_s7tr"));
                Assert.Equal(0, count(other, "SELECT COUNT(*) FROM bd_s7tr"));
                cx.oneCxRollback();
                cx.oneCxBeginTran();
                cx.execSQL("INSERT INTO bd_s7tr VALUES (@id)", 2);
                cx.oneCxCommit();
            }
            finally { cx.oneCxClose(); }
            // A sum of 2 shows the rolled-back 1 is gone and the committed 2 remains.
            Assert.Equal(2, count(other, "SELECT SUM(id) FROM bd_s7tr"));
        }

        [Fact]
        public void S7_SQLServerAndOracleConnectionsFollowedWithTheirSQLText()
        {
            // Only SQL text and connection-string parts are asserted for these two engines.
            TbaxDBConnection sql = sydanoDBCxPool.getDBCxFromCxStr("dbms=SQLServer;server=.;database=Shop;uid=sa;pwd=x");
            TbaxDBConnection ora = sydanoDBCxPool.getDBCxFromCxStr("dbms=Oracle;server=orcl;uid=shop;pwd=x");
            Assert.Equal("Shop", sql.getDBName());
            Assert.Equal("ISNULL(qty, 0)", sql.GetSentenceIsNull("qty"));
            Assert.Equal("GETDATE()", sql.getFuncGETDATE());
            Assert.True(ora.isOracle());
            Assert.Equal("shop", ora.getUID());
        }

        [Fact]
        public void S8_QueuedScriptsAreRunOnTheirConnection()
        {
            TbaxDBConnection cx = sydanoDBCxPool.getDBCx();
            cx.execSQL("DROP TABLE IF EXISTS bd_s8; CREATE TABLE bd_s8 (id int, txt varchar(20))");
            try
            {
                sydanoSQLExecuterQueue.enqueueScript2Exec("INSERT INTO bd_s8 VALUES (1, 'uno');", "main");
                sydanoSQLExecuterQueue.enqueueScript2Exec("INSERT INTO bd_s8 VALUES (2, 'dos');", "other");
                // Polls for up to 50 × 200 ms = 10 s, pushing the queue each time until both rows
                // exist.
                for (int i = 0; i < 50 && count(cx, "SELECT COUNT(*) FROM bd_s8") < 2; i++)
                {
                    sydanoSQLExecuterQueue.doFlushNow();
                    Thread.Sleep(200);
                }
            }
            finally { TbaxSQLExecuterSQLEndAppWatcher.appIsEndingNow(); }
            Assert.Equal("1uno,2dos", cx.get1Value("SELECT GROUP_CONCAT(id, txt ORDER BY id) FROM bd_s8"));
        }

        // getDBSchema is wired to one SQL Server; its steps run here on MariaDB tables' metadata.
        [Fact]
        public void S9_SchemaStepsFindPKsAndRelations()
        {
            TbaxDBConnection cx = sydanoDBCxPool.getDBCx();
            cx.execSQL("DROP TABLE IF EXISTS bd_s9ord, bd_s9line; CREATE TABLE bd_s9ord (IdOrd int PRIMARY KEY, txt varchar(9));"
                     + "CREATE TABLE bd_s9line (IdLine int PRIMARY KEY, IdOrd int, qty int)");
            var tables = new List<TbaxDefTable>();
            DbConnection c = cx.getDBConn();
            c.Open();
            try
            {
                foreach (string t in new[] { "bd_s9ord", "bd_s9line" })
                {
                    DbCommand cmd = c.CreateCommand();
                    cmd.CommandText = "SELECT * FROM " + t;
                    // KeyInfo makes the schema table report key columns; without it no primary key
                    // is found.
                    using (DbDataReader rs = cmd.ExecuteReader(CommandBehavior.KeyInfo))
                    {
                        var def = new TbaxDefTable(t);
                        def.getMetaData(rs.GetSchemaTable());
                        tables.Add(def);
                    }
                }
            }
            finally { c.Close(); }
            // Origin relations must exist for every table before the target pass, which attaches
            // those same objects (checked with Assert.Same).
            tables.ForEach(t => t.getRelationsWithOtherTablesAsOrigin(tables));
            tables.ForEach(t => t.getRelationsWithOtherTablesAsTarget(tables));
            var sb = new StringBuilder();
            tables.ForEach(t => t.writeDefToStr(sb));

            Assert.Equal("IdOrd", tables[0].pkDef.cols.Single().name);
            Assert.Same(tables[0].relsAsOri.Single(), tables[1].relsAsTarget.Single());
            // The relation is matched on IdOrd, the primary key of bd_s9ord and a plain column of
            // bd_s9line.
            Assert.Contains("Relation from bd_s9ord to bd_s9line\n         on ( bd_s9ord.IdOrd = bd_s9line.IdOrd )", sb.ToString().Replace("\r", ""));
            Assert.Contains("    qty : int32", sb.ToString());
        }

        [Fact]
        public void Mend_MySQLCommandRunsWithoutASession()
        {
            Assert.Equal(42, count(sydanoDBCxPool.getDBCxFromCxStr(fx.CxLine), "SELECT 40 + 2"));
        }

        [Fact]
        public void Mend_RepeatedParameterIsBoundOnceAndFoundByName()
        {
            TbaxDBConnection cx = sydanoDBCxPool.getDBCx();
            // @x appears twice but takes one value: 20 + 20 + 1 = 41.
            Assert.Equal(41, count(cx, "SELECT @x + @x + 1", 20));
            DbCommand cmd = cx.prepareSQLToExecute("SELECT @x");
            cx.addParam(cmd, "x", 5);
            // The parameter added without '@' is found under the same name.
            Assert.Equal(5, cx.getParamValue(cmd, "x"));
        }

        [Fact]
        public void Mend_ConnectionStringIsParsedWhenCreated()
        {
            TbaxDBConnection cx = sydanoDBCxPool.getDBCxFromCxStr(fx.CxLine);
            Assert.Equal(fx.DbName, cx.getDBName());
            // The database name is trimmed before use.
            cx.setWorkDatabaseName(" information_schema ");
            Assert.Equal("information_schema", cx.get1Value("SELECT DATABASE()"));
        }

        [Fact]
        public void Mend_TestUnitModeRunsSQLScriptsOfTheExeFolder()
        {
            TbaxDBConnection cx = sydanoDBCxPool.getDBCx();
            cx.execSQL("DROP PROCEDURE IF EXISTS bd_p4");
            // pathSQLScripts is the exe folder. Creating a manager in test-unit mode runs its .sql
            // files without waiting, hence the polling.
            File.WriteAllText(fx.ExeDir + "bd_p4.sql", "/* test */ CREATE PROCEDURE bd_p4() SELECT 4");
            Assert.Equal(sydanoAppCfg.path, sydanoAppCfg.pathSQLScripts);
            sydanoAppCfg.setTestUnitMode(true);
            try
            {
                new TbaxDBConnManager(sydanoAppCfg.pathDBCx);
                string q = "SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = 'bd_p4'";
                for (int i = 0; i < 50 && count(cx, q) == 0; i++)
                    Thread.Sleep(200);
                Assert.Equal(1, count(cx, q));
            }
            finally { sydanoAppCfg.setTestUnitMode(false); }
        }
    }
}
