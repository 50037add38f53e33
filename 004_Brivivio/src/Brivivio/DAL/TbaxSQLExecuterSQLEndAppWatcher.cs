/*
 * Provides one static shutdown hook that calls stopService on sydanoSQLExecuterQueue.
 */
namespace Brivivio.DAL
{
    public class TbaxSQLExecuterSQLEndAppWatcher
    {
        public static void appIsEndingNow()
        {
            sydanoSQLExecuterQueue.stopService();
        }
    }
}
