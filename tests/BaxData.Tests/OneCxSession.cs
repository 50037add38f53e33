using System;
using System.Collections.Generic;
using System.Data.Common;
using Brivivio.foundation;

namespace BaxData.Tests
{
    // The session a caller hands to a connection: it holds the one connection and its transaction.
    // Only the one-connection members are used by TbaxDBConnection; the rest are not called.
    public sealed class OneCxSession : IbaxSession
    {
        DbConnection cx;
        DbTransaction tran;

        /// <summary>
        /// The connection comes from the caller's factory and is opened at once.
        /// </summary>
        public void oneCxOpen(Func<DbConnection> aGetDBConn) { cx = aGetDBConn(); cx.Open(); }
        public void oneCxBeginTran() { tran = cx.BeginTransaction(); }
        /// <summary>
        /// tran is cleared so existTransaction reports false after commit or rollback.
        /// </summary>
        public void oneTransactionCommit() { tran.Commit(); tran = null; }
        public void oneTransactionRollback() { tran.Rollback(); tran = null; }
        public DbConnection getOneConnection() { return cx; }
        public DbTransaction getOneTransaction() { return tran; }
        /// <summary>
        /// After close, getOneConnection returns null until the next open.
        /// </summary>
        public void oneCxClose() { cx.Close(); cx = null; }
        public bool existTransaction() { return tran != null; }
        /// <summary>
        /// Does nothing rather than throw, so an error report from the connection cannot replace
        /// the original exception with NotSupportedException.
        /// </summary>
        public void logError(Exception aException, string aMsg, params ILogContextProvider[] aCtxProvs) { }

        /// <summary>
        /// Members outside the one-connection set throw, so any unexpected call fails the test
        /// loudly.
        /// </summary>
        static Exception notUsed() { return new NotSupportedException(); }
        public void setVar(string aVarName, object aVal) { throw notUsed(); }
        public object getVar(string aVarName) { throw notUsed(); }
        public bool varExists(string aVarName) { throw notUsed(); }
        public void varDelete(string aVarName) { throw notUsed(); }
        /// <summary>
        /// Unlike logError with an exception, the other logging members throw.
        /// </summary>
        public void logInfo(string aMsg, params ILogContextProvider[] aCtxProvs) { throw notUsed(); }
        public void logClassInfo(string aMsg, params ILogContextProvider[] aCtxProvs) { throw notUsed(); }
        public void logClassEvsInfo(string aMsg, params ILogContextProvider[] aCtxProvs) { throw notUsed(); }
        public void logDebug(string aMsg, params ILogContextProvider[] aCtxProvs) { throw notUsed(); }
        public void logSysInfo(string aMsg, params ILogContextProvider[] aCtxProvs) { throw notUsed(); }
        public void logDataRequest(string aMsg, params ILogContextProvider[] aCtxProvs) { throw notUsed(); }
        public void logWarning(string aMsg, params ILogContextProvider[] aCtxProvs) { throw notUsed(); }
        public void logError(string aMsg, params ILogContextProvider[] aCtxProvs) { throw notUsed(); }
        public void logIncIdentLevel() { throw notUsed(); }
        public void logDecIdentLevel() { throw notUsed(); }
        public string getIdRole() { throw notUsed(); }
        public string getIdUser() { throw notUsed(); }
        public string getEMail() { throw notUsed(); }
        public bool getSecDirectiveBool(string s) { throw notUsed(); }
        public string getStringForBMOProperty(string a, string b, string c, int d, string e, string f, int g, string h) { throw notUsed(); }
        public TbaxResourceSet getResSet() { throw notUsed(); }
        public void getSecDirectives(TiSecDirectivesKind aKind, string aId, Dictionary<string, string> aCfg) { throw notUsed(); }
        public void addTestInfo(string s, string s1) { throw notUsed(); }
        public string getStringConst(string a, string b) { throw notUsed(); }
        public string getResString(string aStr, string aId) { throw notUsed(); }
        public IClassThatCanReplaceMacros getEvents() { throw notUsed(); }
        public string getUid() { throw notUsed(); }
        public string getRole() { throw notUsed(); }
        public void saveServerSideString(string a, string b, string c, string d, string e, int f, string g) { throw notUsed(); }
        public string getResStringFast(string a, string b, string c, string d, int e, string f) { throw notUsed(); }
        public IbaxClass getTheUser() { throw notUsed(); }
        public object getTheUserInstance() { throw notUsed(); }
        public string test_GetFailedEvent() { throw notUsed(); }
        public string test_GetTestInfo() { throw notUsed(); }
        public string getIdSession() { throw notUsed(); }
        public string getPathTempForWebAccessVirtual() { throw notUsed(); }
        public string getPathTempForWebAccess() { throw notUsed(); }
        public string getUserName() { throw notUsed(); }
        public bool getIsLoggedIn() { throw notUsed(); }
        public object f(string aFieldName) { throw notUsed(); }
        public void setF(string aFieldName, string aVal) { throw notUsed(); }
    }
}
