/*
 * Logging pipeline: TbaxLogger formats each message with a pipe-separated header line and hands it
 * to TbaxLoggerEngine, which queues it and writes it from background threads. setLogMethod picks
 * the engine's destination: a size-capped text file, the OS event log, one file per message in a
 * service queue folder, or a caller-supplied delegate, with an optional copy in the text file.
 * Messages pass through queueMsgs and a worker thread started on demand. Request messages are also
 * queued in queueReqs, and a second worker appends them to per-session history files. If no method
 * was set, the logger switches to the file method on its first message.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Text;

namespace Brivivio.foundation {
    internal sealed class TbaxLoggerEngine {
        /// <summary>
        /// Tamaño máximo por log
        /// </summary>
        private const int cMaxLogFileSize = 1000000;

        private const string cExtForLogFile = ".log";
        private const string cExtForLogMsgFile = ".log";

        /// <summary>
        /// Both queues are shared with worker threads. Every Enqueue and Dequeue takes a lock on
        /// the queue object itself.
        /// </summary>
        private readonly Queue<string> queueMsgs = new Queue<string>();
        private readonly Queue<string> queueReqs = new Queue<string>();
        private LogMethod logMethod;
        /// <summary>
        /// Worker handles are non-null while a flush thread for that queue exists. They are guarded
        /// by lock(this) and cleared by the worker once its queue is drained.
        /// </summary>
        private Thread wt;
        private Thread wtReq;
        private readonly object flushLock = new object();
        private string pathLog = string.Empty;
        internal string fullLogFileName = string.Empty;
        private string serviceQueuePath;
        private string osLogSourceName;
        private string osLogName;
        /// <summary>
        /// Counter appended to service-queue file names, so two messages in the same tick still get
        /// distinct files.
        /// </summary>
        private int idInc;
        private Action<string> onSaveLogMsgsCustom;
        private bool log2FileAlso;

        internal void setLogMethod(LogMethod aMethod, bool aLog2FileAlso, string aCustomPathForLogs, Action<string> aOnSaveLogMsgs) {
            logMethod = aMethod;
            log2FileAlso = aLog2FileAlso;
            switch (logMethod) {
                case LogMethod.LogFile:
                    // The file is already the primary target here, and saveMsg would otherwise
                    // write each message to it twice.
                    log2FileAlso = false;
                    specLogFileData(aCustomPathForLogs);
                    break;
                case LogMethod.OSEventLog:
                    specLog2OSEventLog();
                    break;
                case LogMethod.ServiceQueue:
                    specLog2ServiceQueue(aCustomPathForLogs);
                    break;
                case LogMethod.CustomMethod:
                    specLog2LogUsingCustomMethod(aOnSaveLogMsgs);
                    break;
            }
            // Tests the argument, not the field, so the file path is also prepared when a file
            // copy is requested alongside another method.
            if (aLog2FileAlso)
                specLogFileData(aCustomPathForLogs);
            // Web apps also get the session history folder that saveReq writes to.
            if (sydanoAppCfg.isWebApp)
                sydanoIO.assureDirExistence(sydanoAppCfg.pathSessionHistory);
        }

        private void specLog2LogUsingCustomMethod(Action<string> aOnSaveLogMsgs) {
            onSaveLogMsgsCustom = aOnSaveLogMsgs;
        }

        private void specLog2ServiceQueue(string aCustomPathForLogs) {
            serviceQueuePath = aCustomPathForLogs;
            if ( serviceQueuePath.Length == 0 ) {
                // Appending a dummy extension and taking the directory name gives the parent of
                // sydanoAppCfg.path. For C:\App\Bin\ the trim gives C:\App\Bin, and
                // GetDirectoryName of C:\App\Bin.duck is C:\App, so the default queue folder sits
                // beside the application folder.
                string fullPath = Path.GetDirectoryName(sydanoAppCfg.path.TrimEnd('\\') + ".duck") + @"\" + sydanoDefaults.dirServiceLogQueue;
                serviceQueuePath = sydanoAppCfg.s.s(string.Format(sydanoDefaults.settingsLogServiceQueuePath, fullPath));
            }
            serviceQueuePath = sydanoDQA.assurePath(serviceQueuePath);
            sydanoIO.assureDirExistence(serviceQueuePath);
        }

        private void specLog2OSEventLog() {
            osLogSourceName = sydanoAppCfg.appName;
            osLogName = sydanoAppCfg.appName + " Log";
            lock (this) {
                // CreateEventSource fails for a source that is already registered. So when this
                // application's log is missing, a source of the same name is removed first and
                // then bound to the new log.
                if (!System.Diagnostics.EventLog.Exists(osLogName)) {
                    if (System.Diagnostics.EventLog.SourceExists(osLogSourceName)) {
                        System.Diagnostics.EventLog.DeleteEventSource(osLogSourceName);
                    }
                    System.Diagnostics.EventLog.CreateEventSource(osLogSourceName, osLogName);
                }
            }
        }

        private void specLogFileData(string aCustomPathForLogs) {
            // With no custom path the application path is used. If that is null too, no file name
            // is set and fullLogFileName stays empty.
            if ( aCustomPathForLogs == null )
                aCustomPathForLogs = sydanoAppCfg.path;  // si o si debo tener uno
            if (aCustomPathForLogs == null) return;
            pathLog = sydanoDQA.assurePath(aCustomPathForLogs);
            // pathLog is joined directly with appName and .log, so pathLog C:\Logs\ and appName
            // App give C:\Logs\App.log.
            fullLogFileName = pathLog + sydanoAppCfg.appName + cExtForLogFile;
            sydanoOSFiles.assureDirExists(pathLog);
        }

        internal void enqueueMsg(string aActualMsg, bool aFlushNow) {
            lock (queueMsgs) {
                queueMsgs.Enqueue(aActualMsg);
            }
            lock (this) {
                // A new message worker starts only when none is registered. A running worker keeps
                // draining messages added meanwhile, because its loop rechecks the queue.
                if ( wt == null ) {
                    wt = new Thread(doFlushLogsMsgs);
                    wt.Name = "Flush Log Queue Thread";
                    wt.Priority = ThreadPriority.BelowNormal;
                    wt.Start();
                }
            }
        }
         /// <summary>
         /// Same on-demand worker pattern as enqueueMsg, but for request messages bound for session
         /// history files.
         /// </summary>
         public void enqueueReq(string aMsg) {
            lock ( queueReqs ) {
                queueReqs.Enqueue(aMsg);
            }
            lock (this) {
                if ( wtReq == null ) {
                    wtReq = new Thread ( doFlushQueueReq );
                    wtReq.Name = "Flush Log Req Queue Thread";
                    wtReq.Priority = ThreadPriority.BelowNormal;
                    wtReq.Start ();
                }
            }
        }

        /// <summary>
        /// Drains aQueue until it is empty, and how much each pass takes depends on the
        /// destination. The file method, or forced file logging, condenses the whole queue into one
        /// text block; the custom method sends each message itself; other methods take one message
        /// per pass. aSaveMsg receives the resulting string, and null means the messages were
        /// already sent.
        /// </summary>
        private void doFlushLogsMsgsGeneric(Queue<string> aQueue, Action<string> aSaveMsg, bool aForceLog2File, bool aLogFullInfo = false) {
            int buffSize = sydanoAppCfg.logBufferSize;
            while (aQueue.Count>0) {
                string strMsgs;

                if ( logMethod == LogMethod.LogFile || aForceLog2File )
                    strMsgs = flushMsgs4LogFileMethod(aQueue, buffSize, aLogFullInfo );
                else if (logMethod == LogMethod.CustomMethod) {
                    flushMsgs4LogUsingCustomMethod(aQueue, aSaveMsg, buffSize);
                    strMsgs = null; // ya se guardó todo el buffer con este método
                }
                else {
                    lock (aQueue) {
                        strMsgs = aQueue.Dequeue();
                    }
                }

                if ( strMsgs != null )
                    aSaveMsg(strMsgs);
            }
        }

        /// <summary>
        /// Takes everything queued under one lock, then sends outside the lock, so enqueueMsg only
        /// waits for the copy. The flush command follows every 100th message and the last one: with
        /// 250 messages it is sent after 100, after 200 and after 250.
        /// </summary>
        private void flushMsgs4LogUsingCustomMethod(Queue<string> aQueue, Action<string> aSaveMsg, int aBufferSize) {
            int idx = 0;
            List<string> msgsBuffer = new List<string>( Math.Min(aQueue.Count, aBufferSize));
            lock (aQueue) {
                while (aQueue.Count > 0) {
                    msgsBuffer.Add( aQueue.Dequeue() );
                    idx++;
                }
            }
            idx = 0;
            foreach (string actualMsg in msgsBuffer) {
                aSaveMsg(actualMsg);
                idx++;
                if ( idx % 100 == 0 )
                    aSaveMsg( sydanoDefaults.logFlushCommand4LogCustomMethod );
                // With the copy flag set, each message is also written to the text file as it is
                // sent.
                if (log2FileAlso)
                    doLogToFile( actualMsg );
            }
            aSaveMsg(sydanoDefaults.logFlushCommand4LogCustomMethod);
        }

        /// <summary>
        /// Turns each queued message into one short line. A logMsg message splits on newline into
        /// the header, the indented text and any further lines. Split on pipes, the header gives
        /// the time at index 2 and the kind at index 5, so a time t and kind Inf yield t|Inf|
        /// text. Further lines are joined without separators; with aLogFullInfo each message is
        /// copied unchanged.
        /// </summary>
        private static string flushMsgs4LogFileMethod(Queue<string> aQueue, int aBufferSize, bool aLogFullInfo) {
            StringBuilder sb = new StringBuilder(100 * aBufferSize);
            int idx = 0;
            lock (aQueue) {
                while (aQueue.Count > 0) {
                    string actualMsg = aQueue.Dequeue();
                    if (aLogFullInfo)
                        sb.AppendLine(actualMsg);
                    else {
                        string[] vStr = actualMsg.Split('\n');
                        string strMsg = vStr[1];
                        int i = 2;
                        while (i < vStr.Length) {
                            strMsg += vStr[i];
                            i++;
                        }
                        vStr = vStr[0].Split('|');
                        sb.AppendLine(string.Format("{0}|{1}|  {2}", vStr[2], vStr[5], strMsg.Trim()));
                    }
                    idx++;
                }
            }
            // The block's first line normally has three pipe fields, so doLogToFile appends it
            // unchanged to the main file rather than routing it to a session file.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Runs the flush on the caller's thread, one at a time with any running worker.
        /// </summary>
        internal void flushLogs() {
            doFlushLogsMsgs();
        }

        /// <summary>
        /// Only asks the custom delegate to flush what it has buffered. Queued messages are not
        /// drained, and for other methods nothing happens.
        /// </summary>
        internal void flushLogsNow() {
            if (onSaveLogMsgsCustom != null)
                onSaveLogMsgsCustom(sydanoDefaults.logFlushCommand4LogCustomMethod);
        }

        private void doFlushLogsMsgs() {
            // flushLock keeps the worker and a direct flushLogs call from draining the same queue
            // at once.
            lock (flushLock) {
                if (onSaveLogMsgsCustom!=null)
                    doFlushLogsMsgsGeneric(queueMsgs, onSaveLogMsgsCustom, false, false);
                else
                    this.doFlushLogsMsgsGeneric(queueMsgs, this.saveMsg, false, false);
            }
            // When run by the worker, clears the handle so the next enqueue starts a new worker.
            lock (this)
                if (wt == Thread.CurrentThread)
                    wt = null;
        }

        /// <summary>
        /// Dequeues one request at a time under the lock and saves it outside the lock, so
        /// enqueueReq is not held up by file I/O. The handle is cleared when the queue empties, so
        /// the next request starts a new worker.
        /// </summary>
        private void doFlushQueueReq() {
            while (true) {
                string reqMsg;
                lock (queueReqs) {
                    if (queueReqs.Count == 0)
                        break;
                    reqMsg = queueReqs.Dequeue();
                }
                saveReq(reqMsg);
            }
            lock (this)
                wtReq = null;
        }

        /// <summary>
        /// Writes one string to the configured destination. For the file method this is a condensed
        /// block from flushMsgs4LogFileMethod; for the other methods it is one raw message.
        /// </summary>
        private void saveMsg(string aMsg) {
            switch (logMethod) {
                case LogMethod.LogFile:
                    doLogToFile(aMsg);
                    break;
                case LogMethod.OSEventLog:
                    string[] vStr = aMsg.Split('|');
                    System.Diagnostics.EventLogEntryType logEntryType;
                    // The entry type comes from a substring search over the whole message, text
                    // included. Inf is checked before War, and anything matching neither, such as
                    // Err or Dbg, becomes Error.
                    if (aMsg.IndexOf("Inf") > -1)
                        logEntryType = System.Diagnostics.EventLogEntryType.Information;
                    else if (aMsg.IndexOf("War") > -1)
                        logEntryType = System.Diagnostics.EventLogEntryType.Warning;
                    else logEntryType = System.Diagnostics.EventLogEntryType.Error;
                    System.Diagnostics.EventLog log = new System.Diagnostics.EventLog(osLogName, ".", osLogSourceName);
                    // Only the text after the last pipe is written; for a logMsg message that is
                    // the separator, the line break and the indented text. The event id is always
                    // 6.
                    log.WriteEntry(vStr[vStr.Length - 1], logEntryType, 6);
                    break;
                case LogMethod.ServiceQueue:
                    DateTime time = DateTime.Now;
                    long ticks = time.Ticks;
                    // Each message becomes its own file, named by the current ticks in 18 digits,
                    // an underscore and the counter. Ticks 638000000000000000 and idInc 3 give
                    // 638000000000000000_3.log, and the content is wrapped in the configured start
                    // and end separators.
                    sydanoIO.saveToFile(serviceQueuePath + ticks.ToString("000000000000000000_") + idInc + ".log", sydanoDefaults.logMsgSeparatorIni + aMsg + sydanoDefaults.logMsgSeparatorEnd);
                    idInc++;
                    break;
            }
            if (this.log2FileAlso)
                doLogToFile(aMsg);
        }

        private void doLogToFile(string aMsg) {
            // One switch in sydanoAppCfg stops all file writes, session files included.
            if ( sydanoAppCfg.logSuspendLog2File )
                return;
            FileInfo actualLogFile = new FileInfo( this.fullLogFileName );
            // The size limit is checked on the main file only; when it is reached, that file is
            // deleted before the append.
            if ( actualLogFile.Exists && ( actualLogFile.Length >= cMaxLogFileSize ) )
                actualLogFile.Delete();

            string[] msgs = aMsg.Split('\n');
            string tmpMsg;
            tmpMsg = msgs[0];
            string[] tokens = tmpMsg.Split('|');
            // More than five pipe fields on the first line marks a raw logMsg message with its
            // header. Condensed blocks and other text go to the else branch and are appended to
            // the main file unchanged.
            if (tokens.Length > 5) {
                string UID = sydanoString.getStrBetween(aMsg, "¬UID=", "¬");
                string LoginDate = sydanoString.getStrBetween(aMsg, "¬LoginDate=", "¬");
                string pathActualLogFile;
                // A message carrying both ¬UID= and ¬LoginDate= values goes to a per-session file:
                // App.log with UID 7 and LoginDate D1 becomes App.7.D1.log. Request messages of
                // such sessions are not written here, since saveReq stores requests separately.
                if ( string.IsNullOrEmpty(UID) || string.IsNullOrEmpty(LoginDate) )
                    pathActualLogFile = fullLogFileName;
                else {
                    if (aMsg.IndexOf("|Req|") > -1)
                        return;
                    pathActualLogFile = Path.ChangeExtension(fullLogFileName, UID + "." + LoginDate + cExtForLogFile);
                }
                tmpMsg = string.Empty;
                // Starts at 1 to skip the header and stops before the last element, which is the
                // empty piece after the message's final line break.
                for (int i = 1; i < msgs.Length - 1; i++)
                    tmpMsg += msgs[i] + "\n";
                // Keeps the time (token 2) and the kind (token 5), wrapped in backslashes,
                // followed by the text.
                sydanoIO.appendToFileANSI(pathActualLogFile, string.Format("{0}|\\{1}\\|  {2}", tokens[2], tokens[5], tmpMsg.Trim()));
            }
            else {
                sydanoIO.appendToFileANSI(fullLogFileName, aMsg.Trim());
            } 
        }

        /// <summary>
        /// Keeps one history file per session. While no UID is present, requests go to
        /// IdSession.sess. Once a UID appears, that file is renamed to LoginDate_UID.sess,
        /// replacing any file of that name, and later requests append there. So IdSession=abc first
        /// writes abc.sess, and after login with UID 7 and LoginDate D1 the history continues in
        /// D1_7.sess.
        /// </summary>
        private static void saveReq(string aMsg) {
            if (!sydanoAppCfg.logSaveReqsInFile)
                return;
            string idSession = sydanoString.getStrBetween(aMsg, "IdSession=", "¬");
            string UID = sydanoString.getStrBetween(aMsg, "¬UID=", "¬");
            string LoginDate = sydanoString.getStrBetween(aMsg, "¬LoginDate=", "¬");
            string pathSess = sydanoAppCfg.pathSessionHistory + @"\";
            string pathSessTmp = pathSess + idSession + ".sess";
            string pathFileNameActual = pathSess + LoginDate + "_" + UID + ".sess";
            sydanoIO.assureDirExistence(pathSess);
            /* si está logueado ya, renombro a nombre con login y uid*/
            if (UID.Length > 0) {
                if ( File.Exists(pathSessTmp) ) {
                    if (File.Exists(pathFileNameActual))
                        File.Delete(pathFileNameActual);
                    File.Move(pathSessTmp, pathFileNameActual);
                }
                pathSessTmp = pathFileNameActual;
            }
            sydanoIO.appendToFile(pathSessTmp, aMsg.Trim());
        }

        /// <summary>
        /// Covers only the message worker; a running request worker is not counted.
        /// </summary>
        internal bool isLogWorking() {
            return wt != null && wt.IsAlive;
        }
    }

    /// <summary>
    /// Public logging front end: builds a header line for each message and hands it to the engine.
    /// Each log kind can be switched off in sydanoAppCfg.
    /// </summary>
    public sealed class TbaxLogger {
        private LogMethod logMethod;
        /// <summary>
        /// Supplies the id written in each header; the ++ operator is applied to it after every
        /// message.
        /// </summary>
        private TbaxSequentialGUID secGUID = new TbaxSequentialGUID();
        /// <summary>
        /// Ticks of the previous message, used for the elapsed-time field; 0 before the first
        /// message.
        /// </summary>
        private long lastTickCount;
        internal TbaxLoggerEngine logEngine;
        private bool showMessagesInConsole;
        private bool log2FileAlso;
        private int identLevel = 0;
        /// <summary>
        /// Indent prefix put before each message text: four spaces per identLevel.
        /// </summary>
        private string actualSang = string.Empty;
        private bool logDebugMessages = true;

        public TbaxLogger() {
            logEngine = new TbaxLoggerEngine();
        }

        /// <summary>
        /// Finalization blocks until the message worker is gone, polling every 300 ms.
        /// </summary>
        ~TbaxLogger() {
            waitUntilLogIsOver();
        }

        public void setLogMethod(LogMethod aMethod, bool aLog2FileAlso = false, string aCustomPathForLogs = null, Action<string> aOnSaveLogMsgs = null) {
            // A null path falls back to sydanoAppCfg.pathLogs. With LogMethod.None the engine is
            // left unconfigured and logMsg drops every message.
            if ( aCustomPathForLogs == null )
                aCustomPathForLogs = sydanoAppCfg.pathLogs;
            // Console echo starts from whether this is a console app; setShowMessagesInConsole can
            // change it later.
            showMessagesInConsole = sydanoAppCfg.isConsoleApp;
            logMethod = aMethod;
            log2FileAlso = aLog2FileAlso;
            if (logMethod != LogMethod.None)
                logEngine.setLogMethod(logMethod, log2FileAlso, aCustomPathForLogs, aOnSaveLogMsgs);
        }

        public void setShowMessagesInConsole(bool aShow) {
            showMessagesInConsole = aShow;
        }

        public string getFullLogFileName() {
            return logEngine.fullLogFileName;
        }

        private const char cMsgSep = '¬'; //(char) 172;

        public void enableDebugLogging(bool aValue) {
            logDebugMessages = aValue;
        }

        public void logClassInfo(string aMsg, params ILogContextProvider[] aCtxProvider) {
            if (sydanoAppCfg.logLogClassInfo)
                logMsg("Cls", aMsg, false, aCtxProvider);
        }

        public void logClassEvsInfo(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if (sydanoAppCfg.logLogClassEvsInfo)
                logMsg("ClsEv", aMsg, false, aCtxProvider);
        }

        public void logInfo(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            logMsg("Inf", aMsg, false, aCtxProvider);
        }
        public void logSysInfo(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if (sydanoAppCfg.logLogSysInfo)
                logMsg("SInf", aMsg, false, aCtxProvider);
        }

        public void logDataRequest(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if ( sydanoAppCfg.logLogDataRequest )
                logMsg("DataR", aMsg, false, aCtxProvider);
        }

        public void logProfileInfo(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if (sydanoAppCfg.logLogPerformance)
                logMsg("Prf", aMsg, false, aCtxProvider);
        }

        public void logEvent(int aIdEvent, string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if (sydanoAppCfg.logLogEvents)
                logMsg("Eve" + aIdEvent, aMsg, false, aCtxProvider);
        }

        public void logOper(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if (sydanoAppCfg.logLogOpsRequest)
                logMsg("Opr", aMsg, false, aCtxProvider);
        }

        public void logRequest(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if ( sydanoAppCfg.logLogReqs )
                logMsg("Req", aMsg, false, aCtxProvider);
        }

        public void logConsoleMsg(string aMsg, params ILogContextProvider[] aCtxProvider) {
            logMsg("Con", aMsg, false, aCtxProvider);
        }
         
        public void logWarning(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if ( sydanoAppCfg.logLogWarnings ) {
                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                aMsg += "\n" + stackTrace;
                logMsg("War", aMsg, true, aCtxProvider);
            }
        }
        
        /// <summary>
        /// Joins the outer exception's message, source and stack trace, then the string form of
        /// each inner exception, outermost first. aMsg goes on top when given. logLogErrors is
        /// checked before any of this text is built.
        /// </summary>
        public void logError(Exception aExc, string aMsg = null, params ILogContextProvider[] aCtxProvider ) {
            if (!sydanoAppCfg.logLogErrors)
                return;
            string excMsg = aExc.Message;
            string excSource = aExc.Source;
            string excStackTrace = aExc.StackTrace;
            string excInnerExc = string.Empty;
            while ( aExc.InnerException != null ) {
                excInnerExc += aExc.InnerException + Environment.NewLine;
                aExc = aExc.InnerException;
            }
            string excMsgTotal = string.Format("{0}\r\n{1}\r\n{2}\r\n", excMsg, excSource, excStackTrace);
            if (excInnerExc.Length>0)
                excMsgTotal += "\r\nINNER EXCEPTION:\r\n" + excInnerExc + "\r\n";
            if ( ! string.IsNullOrEmpty(aMsg) )
                excMsgTotal = aMsg + "\r\n" + excMsgTotal;
            logError(excMsgTotal, aCtxProvider);

        }

        public void logError(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if ( sydanoAppCfg.logLogErrors )
                logMsg("Err", aMsg, true, aCtxProvider);
        }

        // este solo Muestra mensajes de error técnicos
        public void logDebugInfo(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            // Gated by this logger's own flag from enableDebugLogging, which is true by default,
            // not by sydanoAppCfg.
            if ( logDebugMessages )
                logMsg("Dbg", aMsg, true, aCtxProvider);            
        }

        public void logEmailInfo(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            if ( sydanoAppCfg.logLogEmailMsgs )
                logMsg("Eml", aMsg, false, aCtxProvider);            
        }

        /// <summary>
        /// The opening line uses the current indent and only later lines are indented further.
        /// logCodeBlockEnd lowers the level before logging, so the closing line lines up with the
        /// opening one.
        /// </summary>
        public void logCodeBlockStart(string aMsg, params ILogContextProvider[] aCtxProvider) {
            logMsg("{", aMsg, false, aCtxProvider);
            incIdentLevel();
        }

        public void logCodeBlockEnd(string aMsg, params ILogContextProvider[] aCtxProvider) {
            decIdentLevel();
            logMsg("}", aMsg, false, aCtxProvider);
        }

        public void logInfoAndFlush(string aMsg, params ILogContextProvider[] aCtxProvider ) {
            logMsg("Inf", aMsg, true, aCtxProvider);
        }

        private void logMsg(string aTypeOfInfo, string aMsg, bool aFlushNow, params ILogContextProvider[] aCtxProvider ) {
            if ( logMethod == LogMethod.None )
                return;
            // A logger that was never configured switches itself to the file method, with default
            // settings, on its first message.
            if ( logMethod == LogMethod.NotSet )
                setLogMethod(LogMethod.LogFile);
            
            // Messages of kind Con are not echoed here.
            if (showMessagesInConsole && aTypeOfInfo != "Con")
                System.Console.WriteLine(aMsg);
            DateTime time = DateTime.Now;
            long tickCount = time.Ticks;
            long timee;
            // Elapsed ticks since this logger's previous message, 0 for the first; 10,000,000
            // ticks make one second.
            if ( lastTickCount > 0 )
                timee = tickCount - lastTickCount;
            else timee = 0;
            lastTickCount = tickCount;
            string contextInfo = string.Empty;
            int ix = aMsg.IndexOf("°");
            // Text after the first ° is taken as extra context: Saved°Order=5 logs Saved with
            // context Order=5¬. Anything after a second ° is dropped.
            if (ix > -1) {
                string[] actualMessages = aMsg.Split('°');
                aMsg = actualMessages[0];
                contextInfo = actualMessages[1] + cMsgSep;
            }

            // Each non-null provider adds its context info followed by ¬, after any context taken
            // from the message itself.
            if ( aCtxProvider !=null && aCtxProvider.Length > 0 )
                foreach ( ILogContextProvider ctxProv in aCtxProvider )
                    if ( ctxProv != null )
                        contextInfo += ctxProv.getLogContextInfo() + cMsgSep;
            time = DateTime.Now;
            string timeStr = time.ToString("yyyy-MM-dd HH:mm:ss.fff");
            if ( timeStr.EndsWith(":") )
                timeStr += "000";
            // Unnamed threads are reported as Main.
            string curThreadName = string.IsNullOrEmpty(Thread.CurrentThread.Name) ? "Main" : Thread.CurrentThread.Name;
            contextInfo += cMsgSep + "ThreadId=" + curThreadName + cMsgSep;

            // Header fields in order: app name, sequential id, time, ticks and elapsed ticks
            // padded to 20 digits, kind, context, then the metadata separator. The indented text
            // follows on the next line. The engine reads these positions, index 2 for the time and
            // index 5 for the kind.
            string actualMsg = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}\r\n  {8}{9}\r\n", sydanoAppCfg.appName , secGUID.CurrentGuid, timeStr, tickCount.ToString("00000000000000000000"), timee.ToString("00000000000000000000"), aTypeOfInfo, contextInfo, sydanoDefaults.logMetadataMsgSeparator, actualSang, aMsg);
            secGUID++;
            logEngine.enqueueMsg(actualMsg, aFlushNow);
            // Request messages go to both queues: the message queue for the normal log and the
            // request queue for session history.
            if ( aTypeOfInfo == "Req"  )
                logEngine.enqueueReq(actualMsg);
        }

        internal bool isLogWorking() {
            return logEngine.isLogWorking();
        }

        /// <summary>
        /// Polls every 300 ms until the message worker ends; the request worker is not waited for.
        /// </summary>
        public void waitUntilLogIsOver() {
            while (logEngine.isLogWorking())
                Thread.Sleep(300);
        }

        public void flushLogs() {
            logEngine.flushLogs();
        }

        public void flushLogsNow() {
            logEngine.flushLogsNow();
        }

        public void incIdentLevel() {
            identLevel++;
            actualSang = string.Empty.PadLeft(identLevel * 4);
        }
         
        /// <summary>
        /// The level never goes below zero, so extra block ends leave the indent empty instead of
        /// negative.
        /// </summary>
        public void decIdentLevel() {
            identLevel--;
            if (identLevel <= 0) {
                identLevel = 0;
                actualSang = string.Empty;
            }
            else
                actualSang = string.Empty.PadLeft(identLevel * 4);
        }

        public void showLogFile() {
            sydanoOSExternalProcess.openDoc(getFullLogFileName());
        }

        public string getFullLogFileNameForSession(string aUID, string aLoginDateAsStr) {
            // Builds the same name doLogToFile uses for a session file: App.log with UID 7 and
            // date D1 gives App.7.D1.log.
            return Path.ChangeExtension(getFullLogFileName(), aUID + "." + aLoginDateAsStr + ".log");
        }
    }
}
