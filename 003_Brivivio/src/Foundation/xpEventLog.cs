/*
 * Buffers audit events in memory and writes them in batches to the main database, with one
 * stored-procedure call per event. Each public Log method builds a TxpEvent from the user and
 * turns category and event indexes into names loaded from two config files by the static
 * constructor. CreateNewEvent adds the event to the pending list and calls FlushEvents when forced
 * or when ten events are pending. IncCheckPoint also calls FlushEvents once ten checkpoint calls
 * have built up. FlushEvents moves the pending events to a second list under the lock and starts a
 * background thread running WriteEvents. The Flushing flag keeps at most one write running at a
 * time.
 */
namespace Brivivio.Foundation
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using Brivivio.DAL;

    /// <summary>
    /// Summary description for EventLog.
    /// </summary>
    public sealed class TxpEvent
    {
        public DateTime EventDateTime;
        public string Category;
        public string Event;
        public string EventSubject;
        /// <summary>
        /// Holds the user's UID; TheUserName holds the first and last name.
        /// </summary>
        public string TheUser;
        public string TheUserName;
        public string RemoteHost;
    }

    public sealed class xpEventLog
    {
        private xpEventLog()
        {

        }

        private static void CreateNewEvent(TxpUser aUser, int aCategory, int aEvent, string aEventSubject)
        {
            CreateNewEvent(aUser, aCategory, aEvent, aEventSubject, false);
        }

        private static void CreateNewEvent(TxpUser aUser, int aCategory, int aEvent, string aEventSubject, bool aFlushNow)
        {
            // With logging disabled, the event is dropped, not buffered.
            if (! xpEventLog.EnableEventLogger)
                return;
            TxpEvent theEvent = new TxpEvent();
            theEvent.EventDateTime = DateTime.Now;
            // The indexes are positions in the lists read from the config files; an index past the
            // end throws ArgumentOutOfRangeException.
            theEvent.Category = CategoriesNames[aCategory];
            theEvent.Event    = EventsNames[aEvent];
            theEvent.EventSubject = aEventSubject;
            theEvent.TheUser       = aUser.UID;
            theEvent.TheUserName   = aUser.FirstName + " " + aUser.LastName;
            theEvent.RemoteHost    = aUser.RemoteHost;
            // Events is shared with FlushEvents, which empties it under the same lock; the tenth
            // buffered event, or any call with aFlushNow, then triggers a flush.
            lock(syncRoot)
                 Events.Add(theEvent);
            // Flush it if requiered
            if (aFlushNow || Events.Count >= cMaxNumOfEventsForFlush)
                FlushEvents();
        }

        private static string EscapeSQL(string aValue)
        {
            // Doubles single quotes so that each value stays one SQL string literal; null becomes
            // an empty string.
            return aValue == null ? String.Empty : aValue.Replace("'", "''");
        }

        /// <summary>
        /// Runs on the background thread and sends every pending event as one batch of procedure
        /// calls. If ExecSQL throws, the events are kept and go out with the next batch.
        /// </summary>
        private static void WriteEvents()
        {
            StringBuilder theSQL = new StringBuilder();
            foreach (TxpEvent theEvent in EventsToFlush)
            {
                // One EXEC line per event, separated by newlines and sent as a single command;
                // each value is quoted and escaped.
                theSQL.Append("EXEC xp_InsertEvent '" + theEvent.EventDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "' , '" +
                                 EscapeSQL(theEvent.Category) + "' , '" + EscapeSQL(theEvent.Event) + "' , '" + EscapeSQL(theEvent.EventSubject) + "' , '" + 
                                 EscapeSQL(theEvent.TheUser) + "' , '" + EscapeSQL(theEvent.TheUserName) + "' , '" + EscapeSQL(theEvent.RemoteHost) + "'\n" );
            }
            try
            {
                TxpDBConnection theConnection = xpApp.GetMainDBConnection();
                theConnection.ExecSQL(theSQL.ToString());
                EventsToFlush.Clear();
            }
            catch (Exception)
            {
                // The events stay in EventsToFlush and are sent with the next batch.
            }
            // Flushing is reset whether or not the write succeeded, so a later FlushEvents can
            // start a new thread.
            lock (syncRoot)
                Flushing = false;
        }

        private static void FlushEvents()
        {
            // Checked again inside the lock because another thread may start a flush between the
            // two checks.
            if (!Flushing)
            {
                lock (syncRoot)
                {
                    if (Flushing)
                        return;
                    // Pending events are appended after any left from a failed write, and the
                    // checkpoint count restarts.
                    EventsToFlush.AddRange(Events);
                    Events.Clear();
                    Flushing = true;
                    CheckPointCounter = 0;
                }
                // Each flush gets a new background thread, so the caller does not wait for the
                // database and the thread does not keep the process alive.
                Thread aWriteThread = new Thread(new ThreadStart(WriteEvents));
                aWriteThread.IsBackground = true;
                aWriteThread.Start();
            }
        }

        #region public methods
        public static void LogLoginEvent(TxpUser aUser, int aEvent)
        {
            xpEventLog.CreateNewEvent(aUser, cIdxCatLogin, aEvent, aUser.UID);
        }

        public static void LogLogoutEvent(TxpUser aUser)
        {
            // A logout forces a flush, so its write starts at once.
            xpEventLog.CreateNewEvent(aUser, cIdxCatLogout, cIdxEvLogout, aUser.UID, true);
        }

        public static void LogRegisterUserEvent(TxpUser aUser, int aEvent)
        {
            xpEventLog.CreateNewEvent(aUser, cIdxCatRegisterUser, aEvent, aUser.UID);
        }

        public static void LogRegisterUserEvent(TxpUser aUser, int aEvent, string aSubject)
        {
            xpEventLog.CreateNewEvent(aUser, cIdxCatRegisterUser, aEvent, aSubject);
        }

        public static void LogAccessFunctionEvent(TxpUser aUser, string aSubject)
        {
            xpEventLog.CreateNewEvent(aUser, cIdxCatFunction, cIdxEvFunctionAccess, aSubject);
        }

        public static void LogExecuteCommandEvent(TxpUser aUser, string aSubject)
        {
            // Uses the function-access event index under the execute-command category.
            xpEventLog.CreateNewEvent(aUser, cIdxCatExecCommand, cIdxEvFunctionAccess, aSubject);
        }

        public static void LogResetPwd(TxpUser aUser, int aEvent, string aSubject)
        {
            xpEventLog.CreateNewEvent(aUser, cIdxCatResetPwd, aEvent, aSubject);
        }

        public static void LogChangePassword(TxpUser aUser, int aEvent, string aSubject)
        {
            xpEventLog.CreateNewEvent(aUser, cIdxCatChangePwd, aEvent, aSubject);
        }

        public static void LogChangeEMail(TxpUser aUser, int aEvent, string aSubject)
        {
            xpEventLog.CreateNewEvent(aUser, cIdxCatChangeEMail, aEvent, aSubject);
        }

        public static void LogChangeAvatar(TxpUser aUser, int aEvent, string aSubject)
        {
            xpEventLog.CreateNewEvent(aUser, cIdxCatChangeAvatar, aEvent, aSubject);
        }

        public static void IncCheckPoint()
        {
            lock (syncRoot)
                CheckPointCounter++;
            // Fewer than ten pending events still get written after ten checkpoint calls; the call
            // count is reset by FlushEvents.
            if (CheckPointCounter >= cMaxCheckPointToFlush)
                FlushEvents();
        }
        #endregion

        #region Enumerators and Constants
        /// <summary>
        /// Number of pending events that triggers a flush.
        /// </summary>
        private const int cMaxNumOfEventsForFlush = 10;
        private const int cMaxCheckPointToFlush = 10;

        /// <summary>
        /// Positions in CategoriesNames; the public event indexes below are positions in
        /// EventsNames.
        /// </summary>
        private const int cIdxCatLogin = 0;
        private const int cIdxCatLogout = 1;
        private const int cIdxCatFunction = 2;
        private const int cIdxCatRegisterUser = 3;
        private const int cIdxCatResetPwd = 4;
        private const int cIdxCatExecCommand = 5;
        private const int cIdxCatChangePwd = 6;
        private const int cIdxCatChangeEMail = 7;
        private const int cIdxCatChangeAvatar = 8;

        public const int cIdxEvLoginOK = 0;
        public const int cIdxEvLoginWrongPwd = 1,
                         cIdxEvLoginWrongUser = 2,
                         cIdxEvLoginSessionAlreadyOpen = 3,
                         cIdxEvLogout = 4,
                         cIdxEvFunctionAccess = 5,
                         cIdxEvRegisterUserOK = 6,
                         cIdxEvRegisterUserErr = 7,
                         cIdxEvResetPwdOK = 8,
                         cIdxEvResetPwdErr = 9,
                         cIdxEvChangePwdOK = 10,
                         cIdxEvChangePwdErr = 11,
                         cIdxEvChangeEMailOK = 12,
                         cIdxEvChangeEMailErr = 13,
                         cIdxEvChangeAvatarOK = 14,
                         cIdxEvChangeAvatarErr = 15;
        #endregion

        /// <summary>
        /// When false, new events are dropped; events already buffered are still written by the
        /// next flush.
        /// </summary>
        public static bool EnableEventLogger = true;

        #region Internal variables
        private static ArrayList Events = new ArrayList(),
                                 EventsToFlush = new ArrayList();
        private static System.Collections.Specialized.StringCollection CategoriesNames = new System.Collections.Specialized.StringCollection(),
                                                                       EventsNames = new System.Collections.Specialized.StringCollection();
        private static object syncRoot = new Object();
        private static bool Flushing = false; 
        private static int CheckPointCounter = 0;
        #endregion

        #region Class Constructor
        static xpEventLog()
        {
            // Loaded once, when the class is first used; every Log method relies on these lists to
            // turn indexes into names.
            xpCollectionManager.LoadFromFile(xpEventLog.CategoriesNames, xpApp.PathAppConfig + "EventLogCategories.config");
            xpCollectionManager.LoadFromFile(xpEventLog.EventsNames,     xpApp.PathAppConfig + "EventLogEvents.config");
        }
        #endregion
    }
}
