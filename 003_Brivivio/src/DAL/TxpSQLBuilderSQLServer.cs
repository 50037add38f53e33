namespace Brivivio.DAL
{
    public class TxpSQLBuilderSQLServer : TxpSQLBuilder
    {
        public TxpSQLBuilderSQLServer(Brivivio.Foundation.TxpUser aUser, string aSessionID)
            : base(aUser, aSessionID)
        {
            // Space-padded hint after each table name, so reads don't wait on locks.
            this.ReservedWordAfterATable = " (NOLOCK) ";
        }
        
        public override string GetTIMESTAMPFunction4SQL()
        {
            // Uses the database server's clock.
            return "getdate()";
        }
    }
}
