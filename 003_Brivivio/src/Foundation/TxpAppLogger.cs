using System;
using System.Text;
using System.IO;
using System.Collections.Specialized;

namespace Brivivio.Foundation
{
	public sealed class TxpAppLogger
	{

        const int cMaxLogFileSize = 2000000; // 2 MB
        TxpFullPermissionLogin FullPermissionLogin = null;

		private StringCollection FMsgHistory= new StringCollection();
		private StringCollection FClientHistory= new StringCollection();
		private string _LogFileName = "";

		private string Sang = "";
		
		private string _LastMessage = "";
		private string _LastError = "";

		private long _LastTickCount = 0;

		public bool ErrorState = false;
		private bool InTransaction = false;
		private bool InSaveError = false;
		public string DebugMarker = "";
        private readonly Object syncRoot = new Object();
		private string pathLog = "";
		public TxpAppLogger(string afileName, string apathLog)
		{
			pathLog = apathLog;
			LogFileName = afileName;
		}

		public TxpAppLogger()
        {
			pathLog = Brivivio.Foundation.xpApp.PathLogs;
		}

		public string LastMessage
		{
			get { return _LastMessage;}
		}

		public string LastError
		{
			get { return  _LastError;}
		}

		/// <summary>
		/// A single flag, not a counter: lines only buffer until the next CommitTran, which also
		/// ends any outer BeginTran.
		/// </summary>
		public void BeginTran()
		{
			InTransaction = true;
		}

		public void CommitTran()
		{
			InTransaction = false;
			SaveLog();
		}

        public void SetFullPermissionLogin(TxpFullPermissionLogin aFullPermissionLogin)
        {
            FullPermissionLogin = aFullPermissionLogin;
        }

		public string LogFileName
        {
			get
            {
				return _LogFileName;
			}
			set
            {
				_LogFileName = value;
				// The name is cleaned in place through ref, so the getter returns the cleaned
				// form.
				xpString.GetStrAsValidFileName(ref _LogFileName);
			}
		}

		public string LogFileNameFull
        {
			get
            {
				// Plain concatenation, so pathLog must already end with a directory separator.
				return pathLog + _LogFileName + ".log.config";
			}
		}

		/// <summary>
		/// Writes and then clears the buffered lines. It does nothing until a file name is set or
		/// while a transaction is open, so lines keep piling up in FMsgHistory until then.
		/// </summary>
		private void SaveLog()
        {
            // The Log has not been Init
			if ((_LogFileName == "") || InTransaction) return;

            lock(syncRoot)
            { 
			    StreamWriter myWriter = null;

                if (FullPermissionLogin == null)
                {
                    FullPermissionLogin = new TxpFullPermissionLogin(); // Inits the Impersonator class.
                }

                // - This impersonates the server permissions to full so that
                //	we can write to the log file.
                FullPermissionLogin.ImpersonateNow();

                bool error = false;
                try
                {
                    if (!Directory.Exists(pathLog))
                    {					
                        Directory.CreateDirectory(pathLog);
                    }
                    FileInfo fi = new FileInfo(LogFileNameFull);
                    // Past cMaxLogFileSize the file is deleted and restarted, not rotated.
                    if (fi.Exists && fi.Length > cMaxLogFileSize)
                    {					
                        fi.Delete();
                    }
				
                    myWriter = fi.AppendText();
                    if (myWriter != null)
                    {
                        foreach (string s in FMsgHistory)
                        {
                            myWriter.WriteLine(s);
                        }

                        myWriter.Flush();
                    }
                }			
                catch(Exception e)
                {
                    // LogError calls SaveLog again and re-enters the lock on the same thread. The
                    // flag lets that nested attempt run once without looping if it also fails.
                    if (!InSaveError)
                    {
                        InSaveError = true;
                        try
                        {
                            LogError("Error saving log: " + e.Message);
                        }
                        finally
                        {
                            InSaveError = false;
                        }
                    }
                    // FMsgHistory is left intact, so the same lines are written again by the next
                    // save that succeeds.
                    error = true;
                }

                if (myWriter != null)
                {
                    myWriter.Close();
                }

                FullPermissionLogin .Undo();

                // Limpiamos el mensaje solo si se grabó correctamente.
                if (!error)
                {
                    FMsgHistory.Clear();
                }
            }
        } //SaveLog

        /// <summary>
        /// Each line holds the time, 18-digit ticks, ticks since the previous line, marker,
        /// DebugMarker, indent and text. Ticks are 100 ns, so a 1 s gap shows as
        /// 000000000010000000. The first line shows zero.
        /// </summary>
        private void FormatStrInfo(string aMarker, string aStr)
		{
			// Hacemos un pseudo "Tick Count"  Que no se resetea en la noche como el reloj de .Net
			// pero sí en cada reinicio de la aplicación.

			DateTime now = DateTime.Now;
			long tickNow = now.Ticks;

			long lasttick;

			if (_LastTickCount > 0)
			{
				lasttick = tickNow - _LastTickCount;
			}
			else
			{
				lasttick = 0;
			}
			_LastTickCount = tickNow;

			FMsgHistory.Add(String.Format("{0}-{1}-{2}-{3}-{4}-{5}{6}", DateTime.Now, tickNow.ToString("000000000000000000"), lasttick.ToString("000000000000000000"), aMarker, DebugMarker, Sang, aStr));
		}

		public void MarkBlockStart()
		{
			FMsgHistory.Add("**********************************************************");
			LogInfo(String.Format("Start {0}", xpApp.AppTitle));
			// Sang is the indent prefix: two spaces per open block. Block ends never shrink it
			// below empty.
			Sang += "  ";
		}
		
		public void MarkBlockEnd()
        {
            if (Sang.Length >= 2) Sang = Sang.Remove(0, 2);
			LogInfo(String.Format("End {0}", xpApp.AppTitle));
			FMsgHistory.Add("**********************************************************");
		}

		public void LogInfo(string Msg)
		{
			_LastMessage = Msg;
			FormatStrInfo("Inf", Msg);
			SaveLog();
		}


		public void LogClientEvent(string aMsg)
		{
			FClientHistory.Add(aMsg);
		}

		public void BeginLogClientEvents()
		{
		}

		public void EndLogClientEvents(TxpUser aUser)
		{
			try
			{
				try
				{
					string sql = "EXEC xp_InsertClientEvent ";
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < FClientHistory.Count ; i++)
					{
						string entry = FClientHistory [i];
						// Each '-' separated piece of an event becomes one quoted argument,
						// followed by user, UID, session and host. Extra dashes in the text add
						// extra arguments. All EXECs go to the database in one batch.
						string[] array = entry.Split(new Char [] {'-'});

						sb.Append(sql);

						for (int j = 0 ; j < array.Length; j++)
						{
							sb.Append("'" + xpString.StringSafeForSQL(array[j]) + "'" + ", ");
						}

						// Customer, Machine y Session info
						sb.Append("'" + xpString.StringSafeForSQL(aUser.IdUser) + "'" + ", ");
						sb.Append("'" + xpString.StringSafeForSQL(aUser.UID) + "'" + ", ");
						sb.Append("'" + xpString.StringSafeForSQL(aUser.Session.SessionID) + "'" + ", ");
						sb.Append("'" + xpString.StringSafeForSQL(aUser.RemoteHost) + "'");

						sb.Append("\n");
					}
					
					Brivivio.DAL.TxpDBConnection conn = xpApp.GetMainDBConnection();
					conn.ExecSQL(sb.ToString());
				}
				catch(Exception e)
				{
					LogError(e.Message);
					throw e;
				}
			}
			finally
			{
				// Events are dropped even if the insert failed.
				FClientHistory.Clear();
			}
		}


		public void LogError(string Msg)
		{
			_LastMessage = Msg;
			_LastError = Msg;
			FormatStrInfo("Err", Msg);
			SaveLog();		
			// After an error the indent drops to nothing, so pending block ends leave it empty.
			Sang = "";
			ErrorState = true;			
		}
		
		public void ResetErrorState()
		{
			ErrorState = false;
			_LastError = "";
		}

		public void LogCodeBlockStart(string aMsg)
		{
			_LastMessage = aMsg;
			FormatStrInfo(" { ", aMsg);
			SaveLog();
			Sang += "  ";
		}

		public void LogCodeBlockEnd(string aMsg)
		{
			if (Sang.Length >= 2) Sang = Sang.Remove(0,2);
			_LastMessage = aMsg;
			FormatStrInfo(" } ", aMsg);
			SaveLog();
		}

		public bool InErrorState
		{
			get
			{
				return ErrorState;
			}
		}


        /// <summary>
        /// Only the file is removed. Lines still buffered are written by the next save.
        /// </summary>
        public void ResetLogFile()
        {
            FileInfo fi = new FileInfo(LogFileNameFull);
            if (fi.Exists)
            {					
                fi.Delete();
            }
        }
	}

}
