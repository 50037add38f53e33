using System.IO;
using System.Linq;
using Brivivio.foundation;
using Xunit;

namespace Bax.Tests
{
    public class LogTests
    {
        [Fact]
        public void S3_LogToFile_ThroughAppCfg()
        {
            string d = BaxApp.ensureStarted();
            sydanoAppCfg.logInfo("S3 info message");
            sydanoAppCfg.logError("S3 error message");
            sydanoAppCfg.logWarning("S3 warning message");
            sydanoAppCfg.flusLog();
            string log = BaxApp.readLog(sydanoAppCfg.getPathToLogFile(), "S3 warning message");
            Assert.Equal(Path.Combine(d, "baxtest.log"), sydanoAppCfg.getPathToLogFile().Replace('\\', '/'));
            Assert.Contains("|Inf|  S3 info message", log);
            Assert.Contains("|Err|  S3 error message", log);
            Assert.Contains("S3 error message", log);
            Assert.Contains("|War|  S3 warning message", log);
        }

        [Fact]
        public void S4_LogTableSQL_AndInsertOfOneMessage()
        {
            Assert.Contains("CREATE TABLE z_Log", TbaxLoggerUtils.getSQL2CreateTable());
            // Pipe-separated fields. The ¬-delimited Name=Value pairs become columns of their own,
            // as ThreadId and UID show below.
            string msg = "MyApp|0001|2024-05-01 10:20:30.400|00000000000000000100|00000000000000000007|Inf|¬ThreadId=Main¬¬UID=ana¬|^:::\r\n  It's done\r\n";
            string sql = TbaxLoggerUtils.convertLogsStringIntoINSERT(msg);
            Assert.Contains("INSERT INTO z_Log", sql);
            Assert.Contains("[ThreadId]", sql);
            Assert.Contains("'ana'", sql);
            Assert.Contains("'MyApp'", sql);
            Assert.Contains("'2024-05-01 10:20:30.400'", sql);
            // The quote in the message is doubled for SQL, and the leading spaces and line breaks
            // are gone from MsgFull.
            Assert.Contains("MsgFull  = 'It''s done'", sql);
        }

        [Fact]
        public void S4_ServiceQueueFiles_ConvertIntoSQLScript()
        {
            BaxApp.ensureStarted();
            string queue = BaxApp.newTempDir("queue");
            string scripts = BaxApp.newTempDir("scripts");
            var logger = new TbaxLogger();
            logger.setLogMethod(LogMethod.ServiceQueue, false, queue);
            logger.logInfo("first queued");
            logger.logInfo("second queued");
            logger.waitUntilLogIsOver();
            logger.flushLogs();
            // Each queued message lands in its own .log file, hence two files for two messages.
            Assert.Equal(2, Directory.GetFiles(queue, "*.log").Length);

            Directory.CreateDirectory(Path.Combine(queue, "logs"));
            new TbaxLoggerUtils(scripts + "/").convertLogsFileInPathIntoSQLScript(queue);
            // A second run over the same queue folder converts nothing twice.
            new TbaxLoggerUtils(scripts + "/").convertLogsFileInPathIntoSQLScript(queue);

            // Single fails if the second run wrote another script.
            string script = File.ReadAllText(Directory.GetFiles(Path.Combine(scripts, "App"), "*.sql").Single());
            Assert.Contains("CREATE TABLE z_Log", script);
            // Splitting on the INSERT text gives one piece more than there are inserts, hence the
            // minus one.
            Assert.Equal(2, script.Split(new[] { "INSERT INTO z_Log" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("MsgFull  = 'first queued'", script);
            Assert.Contains(" ,'" + sydanoAppCfg.appName + "'", script);
        }
    }
}
