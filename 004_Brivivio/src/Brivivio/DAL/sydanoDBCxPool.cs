using System.Collections.Generic;

using Brivivio.foundation;

namespace Brivivio.DAL {
 public static class sydanoDBCxPool {
    public static TbaxDBConnManager cxMgr;
    public static bool ready;

    public static void createCxManager (string aPathDBCx) {
        cxMgr = new TbaxDBConnManager (aPathDBCx);
        ready = true;
    } //createCxManager

    //get the requested connection
    public static TbaxDBConnection getDBCx (string aName = null) {
        // Blocks, polling every 300 ms, until createCxManager has run. It never returns if that
        // never happens.
        while (!ready)
            System.Threading.Thread.Sleep(300);
        
        if (string.IsNullOrEmpty(aName))
            aName = null;
        
        return cxMgr.getDBCx (aName);
    } //getDBCx

    /// <summary>
    /// Does not wait for ready. The manager it creates without a path is replaced if
    /// createCxManager runs later.
    /// </summary>
    public static TbaxDBConnection getDBCxFromCxStr (string aCxStr) {
        if (cxMgr == null)
            cxMgr = new TbaxDBConnManager();
        return cxMgr.getDBCxFromCxStr (aCxStr);
    } //getDBCxFromCxStr
    
    public static TbaxDBConnection getDBCx (TbaxAppWebSimple aAppWebSimple, string aName = null) {
        if (cxMgr == null)
            cxMgr = new TbaxDBConnManager();
        
        // Setting keys are looked up upper-cased in section DBMS_CX. A missing or empty entry
        // gives null, not an exception.
        if (string.IsNullOrEmpty (aName))  //if cx string is null, return the main DB cx
            aName = "MAIN";
        else
            aName = aName.ToUpper();

        string cxStr = aAppWebSimple.settings.s("DBMS_CX", aName, "");
        if (cxStr.Length == 0)
            return null;
        
        return cxMgr.getDBCxFromCxStr (cxStr);
    } //getDBCx
    
    /// <summary>
    /// cxMgr must already exist; this does not wait.
    /// </summary>
    public static List<string> getListOfDBCx (params string[] aHideDBList) {
        return cxMgr.getListOfDBCx (aHideDBList);
    } //getListOfDBCx    
 } //sydanoDBCxPool
} //ns Brivivio
