using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using Brivivio.foundation;

namespace Brivivio.DAL {
    public static class sydanoSQLExecuterQueue {
        static Thread execQ;
        static DateTime lastFlush;
        static readonly Dictionary<string, List<string>> scriptsByCxName = new Dictionary<string, List<string>>();
        static int numOfScripts = 0;
        static bool endNow = false;

        static sydanoSQLExecuterQueue() {
            // The watcher is registered only if the app has already started when this class is
            // first used.
            if (sydanoAppCfg.isStarted)
                sydanoAppCfg.registerObjThatNeedsAppEndsNotification (new TbaxSQLExecuterSQLEndAppWatcher());
        }
        
        /// <summary>
        /// Adds on a pool task, so the call returns before the script is queued. Order between
        /// calls is not guaranteed.
        /// </summary>
        public static void enqueueScript2Exec (string aSQLScript, string aDBCxName) {
            System.Threading.Tasks.Task.Factory.StartNew (() => doAddScript (aSQLScript, aDBCxName));
        } //enqueueScript2Exec
        
        public static void stopService() {
            endNow = true;
        } //stopService
        
        private static void doMonitorEnqueueOp() {
            while (true) {
                try {
                    if        (endNow) {
                        doFlushQueue();
                        break;
                    } else if (numOfScripts > 0) {
                        // lastFlush starts at DateTime.MinValue, so the first poll that sees a script
                        // flushes at once.
                        var elapsed = DateTime.Now - lastFlush;
                        if (numOfScripts > sydanoAppCfg.logNumOfSQLLogInsertsBeforeApply || elapsed.TotalSeconds > sydanoAppCfg.logNumOfSecsBeforeApplySQLLogsInserts) {
                            doFlushQueue();
                            lastFlush = DateTime.Now;
                        }
                    }
                } catch (Exception) {
                }
                
                Thread.Sleep (500);
            }            
        } //doMonitorEnqueueOp
        
        private static void doAddScript (string aSQLScript, string aDBCxName) {
            lock (scriptsByCxName) {
                List<string> lst;
                if (!scriptsByCxName.TryGetValue (aDBCxName, out lst)) {
                    lst = new List<string> (1024);
                    scriptsByCxName[aDBCxName] = lst;
                }
                lst.Add (aSQLScript);
                ++numOfScripts;
            }
            
            // The monitor thread is started on the first script only.
            if (execQ == null)
                execQ = sydanoThreads.runAsync (()=>doMonitorEnqueueOp(),"SQLExecuterQ_Runner");
        } //doAddScript
        
        private static void doFlushQueue() {
            // The lock is held while SQL runs, so doAddScript and doFlushNow wait for the whole
            // flush. Lists are cleared after execLst returns or throws.
            lock (scriptsByCxName) {
                foreach (var kvPair in scriptsByCxName) {
                     try {
                         execLst (kvPair.Key, kvPair.Value);
                     } finally {
                         numOfScripts -= kvPair.Value.Count;
                         kvPair.Value.Clear();
                     }
                }   
                numOfScripts = 0;
            }
       } //doFlushQueue
    
       static void execLst (string aCxName, List<string> aLst) {
            // Also called for lists left empty by earlier flushes. The empty batch runs nothing,
            // but it still waits for the pool to be ready.
            var cx = sydanoDBCxPool.getDBCx (aCxName);
            var sqlSb = new StringBuilder (10096);  
            foreach (var item in aLst)
                sqlSb.AppendLine (item);
            
            int tries = 0;
            String str;
            // All scripts of one connection go as one batch, retried until success. Oracle instead
            // splits on the first character of OracleScriptSep.
            do {
                str = sqlSb.ToString();
                if (cx.isOracle()) {  //oracle cannot execute multiple commands at once
                    execOracleScript (str, cx);
                    return;
                }
            } while (!doExecScript (str, cx, ref tries));
        } //execLst

        static void execOracleScript (string aScript, TbaxDBConnection aCx) {
            var linesArr = aScript.Split (sydanoDefaults.OracleScriptSep[0]);
            //goes line by line executing
            int tries = 0;
            foreach (var line in linesArr) {
                do {
                   ;
                } while (!doExecScript (line.Trim(), aCx, ref tries));
            }
        } //execOracleScript

        static bool doExecScript (string aSQL, TbaxDBConnection aCx, ref int aTries) {
            if (aSQL.Length == 0)
                return true;
            try {
                // The SQL is written to the debug file and read back, and the text read back is
                // what runs.
                var path = sydanoAppCfg.pathDebug + "sqlTest.sql";
                sydanoString.write (aSQL, path);
                aSQL = sydanoString.read (path);
                aCx.execSQL (aSQL);
                return true;
            } catch (Exception ex) {
                ++aTries;
                // The fourth failure throws. In test-unit mode it reports success instead and the
                // statement is dropped.
                if (aTries > 3) {
                    if (sydanoAppCfg.isTestUnitMode)
                        return true;
                    throw ex;
                }
                Thread.Sleep (300);
            }
            return false;
        } //doExecScript

        public static void doFlushNow() {
            doFlushQueue();
        } //doFlushNow
    } //sydanoSQLExecuterQueue
} //ns Brivivio
