/*
 * Loads one worksheet of a spreadsheet file into a database table. It does this either by building
 * and running a DTS data-pump package, or by reading the sheet through Jet OLE DB and handing
 * batched INSERT scripts to a background thread. Load is the entry point: it picks the sheet,
 * reads column names and types into ColNames and ColDataTypes, prepares the target table from
 * GetCreateTableFields, waits for other loads of the same table through the shared
 * xpApp.ProcessLocked map unless AllowSimultaneousLoads is set, loads the data and runs an
 * optional post-load command. Failures from the insert thread and from the package's event sink
 * both land in OperWithError and Errors, which decide Load's result and feed
 * RegisterScriptToShowErrors and GetErrorsString. PackageEventsSink receives the package's events
 * and forwards completion to DTSFinishEvent.
 */
using System;
using System.Data.OleDb;
using Microsoft.SqlServer.DTSPkg80;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using Brivivio.BusinessMetaObjects;
using Brivivio.DAL;
using Brivivio.Foundation;
using System.Web.UI;
using System.Collections.Specialized;
using System.Data;
using System.Collections;
using System.Threading;

namespace Brivivio.DTS
{
	/// <summary>
	/// Holds the state of one load at a time: each Load call overwrites SheetName, DataTableTarget
	/// and XLFileName, and the insert path replaces the script queue.
	/// </summary>
	public sealed class TxpXLLoader 
	{
		private TxpUser TheUser;

		/// <summary>
		/// Load clears it after the target table is prepared; the insert thread or the package's
		/// OnError sets it, and Load returns its negation.
		/// </summary>
		public bool OperWithError = false;
		/// <summary>
		/// Created once in the constructor and never cleared by Load, so messages from earlier
		/// loads stay in it.
		/// </summary>
		public StringCollection Errors;
		public string XLFileName;
		private string SheetName;
		private string DataTableTarget;
		/// <summary>
		/// Filled by GetColumns in sheet order and read by index together with ColDataTypes in
		/// GetCreateTableFields.
		/// </summary>
		private StringCollection ColNames;
		private StringCollection ColDataTypes;

		/// <summary>
		/// Copy of Id used as the per-load session value when AllowSimultaneousLoads is set; it
		/// goes into the sheet query and is appended to PostLoadSQLCommand.
		/// </summary>
		private string SessId;

		public string Id = string.Empty;		

		// Parameters to Load
		public bool BackupFiles = false;
		public string DirToSaveBackups = "";
		public string TableToUploadData = "";
		public string FilesPrefix = "";
		public string DataSheetName = "";
		/// <summary>
		/// Rows per INSERT script; must not be zero, since LoadDataReadingXLFile uses it as a
		/// modulo divisor.
		/// </summary>
		public int NumOfRecordsInBatch = 100;		
		public bool SourceXLSQL = false;
		/// <summary>
		/// RowBeginData and the two column letters form the range used when the sheet is read by
		/// query; the range starts one row above RowBeginData, so RowBeginData 3 with columns B to
		/// F gives B2:F.
		/// </summary>
		public int RowBeginData = 1;
		public string ColBeginData = "A";
		public string ColEndData = "Z";
		
		public string PostLoadSQLCommand = "";
		/// <summary>
		/// When non-empty, GetCreateTableFields returns it as is, and Load skips reading columns
		/// for a named sheet.
		/// </summary>
		public string CreateTableFields = "";

		/// <summary>
		/// -1 takes column names from the provider's schema; any other value makes GetColumns read
		/// the names from that sheet row.
		/// </summary>
		public int RowWhereHeadersAre = -1;
		
		public bool ForceAllColsToVarChar = false;

		public bool TryToFindTheFieldNames = true;
        public bool UseDTS = false;
		public bool AllowSimultaneousLoads = false;
		
		public OnDTSStart DTSStartEvent;
		public OnDTSFinish DTSFinishEvent;


		#region constructor
		/// <summary>
		/// Stores the instance in the user's Vars under "XLLoader"; aUser must not be null.
		/// </summary>
		public TxpXLLoader(Brivivio.Foundation.TxpUser aUser) 
		{
			TheUser = aUser;
			Errors = new StringCollection();
			TheUser.Vars["XLLoader"] = this;
		}
		#endregion

		/// <summary>
		/// Kept under a fixed key in the user's Vars rather than in this instance.
		/// </summary>
		public string LastJSActions
		{
			get
			{
				return TheUser.VarValue("XLSLoader_LastJSActions");
			}
			set
			{
				TheUser.Vars["XLSLoader_LastJSActions"]=value;
			}
		}

		#region UI Methods

		/// <summary>
		/// Saves aLastJSActions, then returns an "opnpge~" command response naming
		/// UpLoadXLFile.aspx with the class id as the idcls value, followed by the fixed "~500~300"
		/// suffix.
		/// </summary>
		public string ShowUpLoadPage(string aClassID, string aLastJSActions)
		{
			LastJSActions = aLastJSActions;
			return TxpClass.FormatCommandResponse("opnpge~",
				Brivivio.Foundation.xpApp.PathAppVirtual+"UpLoadXLFile.aspx?idcls="
				+aClassID+"~500~300");
		}


		public string ShowUpLoadPage(string aClassID)
		{
			return ShowUpLoadPage(aClassID, "");
		}

		public string ShowUpLoadPage()
		{
			return ShowUpLoadPage("", "");
		}
	
		#endregion

		public void SetDTSFinish(OnDTSFinish aDTSFinishEvent)
		{
			this.DTSFinishEvent = aDTSFinishEvent;
		}

		public void SetDTSStart(OnDTSStart aDTSStartEvent)
		{
			this.DTSStartEvent = aDTSStartEvent;
		}

		/// <summary>
		/// The short overloads fill in the main pool connection string and SourceXLSQL; only the
		/// five-argument overload does the work.
		/// </summary>
		public bool Load(string aXLFileNameToLoad)
		{
			return Load(aXLFileNameToLoad, 
				this.TableToUploadData, 
				this.DataSheetName,
				Brivivio.Foundation.xpApp.DBConnPool.MainDBCx.ConnectionString,
				this.SourceXLSQL);
		}

		public bool Load(string aXLFileNameToLoad, string aDataTableTarget)
		 {
			return Load(aXLFileNameToLoad,
				aDataTableTarget, 
				this.DataSheetName,
				Brivivio.Foundation.xpApp.DBConnPool.MainDBCx.ConnectionString,
				this.SourceXLSQL);
		}

		public bool Load(string aXLFileNameToLoad, string aDataTableTarget, string aSheetName)
		{
			return Load(aXLFileNameToLoad,
				aDataTableTarget, 
				aSheetName,
				Brivivio.Foundation.xpApp.DBConnPool.MainDBCx.ConnectionString,
				this.SourceXLSQL);
		}

		/// <summary>
		/// Static, so it guards the application-wide ProcessLocked map for every instance, as well
		/// as each instance's LockThread.
		/// </summary>
		private static readonly object ProcessLockSync = new object();
		private Thread LockThread;

		/// <summary>
		/// Runs on its own thread and spins until no other load has DataTableTarget in
		/// ProcessLocked, then claims the key. It stops without claiming once Load clears
		/// LockThread after its five-minute wait, and claims anyway after 999999999 passes. The
		/// check and the claim sit under one lock so two loaders cannot both see the key free.
		/// </summary>
		private void LockProcess()
		{
			int i = 0;
			while (true){
				lock (ProcessLockSync)
				{
					if (LockThread != Thread.CurrentThread)
						return;
					if (i>999999999 || !Brivivio.Foundation.xpApp.ProcessLocked.ContainsKey(this.DataTableTarget))
					{
						Brivivio.Foundation.xpApp.ProcessLocked[this.DataTableTarget] = "1";
						return;
					}
				}
				i++;
			}
		}

		/// <summary>
		/// Doubles single quotes for use inside a quoted SQL literal, so O'Neil becomes O''Neil;
		/// null gives an empty string.
		/// </summary>
		private static string EscapeSqlLiteral(string aValue)
		{
			if (aValue == null)
				return "";
			return aValue.Replace("'", "''");
		}

		/// <summary>
		/// Returns false on an empty name, a missing file, or any exception from the data load or
		/// post-load command; otherwise it returns the negation of OperWithError. Sheet handling
		/// comes first because GetCreateTableFields needs the column lists it fills.
		/// </summary>
		public bool Load(string aXLFileNameToLoad, 
			string aDataTableTarget, 
			string aSheetName, 
			string aConnectionString,
			bool axlSQL)
		{
			
			if (aXLFileNameToLoad == null || aXLFileNameToLoad.Length == 0)
				return false;			

			if (! System.IO.File.Exists(aXLFileNameToLoad))
			{
				Errors.Add("File not found ");
				TheUser.LogError("DTS XL File not found: "+aXLFileNameToLoad);
				return false;
			}

			DataTableTarget = aDataTableTarget;

			XLFileName = aXLFileNameToLoad;

			// aSheetName must not be null. An empty name takes the first sheet the provider lists,
			// which also reads the columns; a given name gets Jet's "$" worksheet suffix, so Data
			// becomes Data$.
			if (aSheetName.Length==0)
			{
				SheetName = GetSheetName(XLFileName);
			}
			else
			{
				SheetName=aSheetName+"$";
				// The columns are read only where GetCreateTableFields needs them.
				if (TryToFindTheFieldNames && CreateTableFields.Length == 0)
				{
					OleDbConnection cxCols = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source="+ XLFileName + ";Extended Properties=Excel 8.0");
					cxCols.Open();
					try
					{
						GetColumns(cxCols, SheetName);
					}
					finally
					{
						cxCols.Close();
					}
				}
			}

			// Turns the sheet into a range query with quotes stripped from the name: Data$ with
			// columns B to F and RowBeginData 3 gives Select * from [Data$B2:F].
			if (axlSQL && !AllowSimultaneousLoads)
				SheetName = "Select * from ["+SheetName.Replace("'","")
					+ColBeginData+(RowBeginData-1).ToString()+":"+ColEndData+"]";

			// Concurrent loads always read by query and add this Id as a literal SessionID column,
			// so every row carries the id of the load that wrote it.
			if (AllowSimultaneousLoads)
			{
				axlSQL = true;
				SessId = this.Id;
				SheetName = "Select *, '"+EscapeSqlLiteral(SessId)+"' AS SessionID from ["+SheetName.Replace("'","")
					+ColBeginData+(RowBeginData-1).ToString()+":"+ColEndData+"]";
			}

			TxpSQLBuilder cSql = Brivivio.Foundation.xpApp.DBConnPool.MainDBCx
				.GetSQLBuilder(new Random(DateTime.Now.Millisecond).Next().ToString());
			
			// The table definition comes from GetCreateTableFields, so ColNames and ColDataTypes
			// must already be filled, which the sheet name step above does.
			string cmdRecreateTable = cSql.GetSQLToPrepareTableToLoadData(DataTableTarget, 
				GetCreateTableFields(), !AllowSimultaneousLoads, AllowSimultaneousLoads, TheUser.IdUser);

			// The wait runs on a separate thread so it can be bounded. After five minutes
			// LockThread is cleared, the spinner returns at its next check, and the load goes on
			// without holding the key.
			if (!AllowSimultaneousLoads)
			{
				Thread thLock = new Thread(new ThreadStart(LockProcess));
				LockThread = thLock;
				thLock.Start();
				if (!thLock.Join(new TimeSpan(0,5,0)))
				{
					lock (ProcessLockSync)
					{
						LockThread = null;
					}
				}
			}
			try
			{
				TheUser.LogInfo(this.Id + "Check if table '"+this.TableToUploadData+"' exists...");
				// Not covered by the inner catch blocks, so a failure preparing the table leaves
				// Load as an exception once the finally block has run.
				Brivivio.Foundation.xpApp.DBConnPool.MainDBCx.ExecSQL(cmdRecreateTable);
				TheUser.LogInfo(this.Id + "Check if table '" + this.TableToUploadData + "' exists OK.");
				// Reset here so that only the data and post-load steps of this call decide the
				// result.
				this.OperWithError = false;

				try
				{
                    if (this.UseDTS)
                        ExecDTSPack(aConnectionString, axlSQL);
                    else
                        LoadDataReadingXLFile(XLFileName, axlSQL);

					if (PostLoadSQLCommand.Length>0)
					{
						TheUser.LogInfo(this.Id + "About to exec SQL: " + PostLoadSQLCommand);
						
						// With concurrent loads the session id is appended as a quoted argument,
						// so EXEC LoadProc becomes EXEC LoadProc 'abc'.
						if (AllowSimultaneousLoads)
							Brivivio.Foundation.xpApp.DBConnPool.MainDBCx.ExecSQL(PostLoadSQLCommand + " '" + EscapeSqlLiteral(SessId) + "'");
						else
							Brivivio.Foundation.xpApp.DBConnPool.MainDBCx.ExecSQL(PostLoadSQLCommand);
			
						TheUser.LogInfo(this.Id + "Exec SQL OK.");
					}
				}
				catch (System.Runtime.InteropServices.COMException ex)
				{
					TheUser.LogInfo(this.Id + "Error Code : " + ex.ErrorCode + "Error Message :"+ ex.Message + " Stack Trace : " + ex.StackTrace);
					return false;
				}
				catch (Exception ex)
				{
					TheUser.LogInfo(this.Id + "Error Message :" + ex.Message + " Stack Trace : " + ex.StackTrace);				
					return false;
				}
			}
			finally
			{
				// Runs on every exit, including the early returns from the catch blocks and
				// exceptions from the table preparation.
				lock (ProcessLockSync)
				{
					Brivivio.Foundation.xpApp.ProcessLocked.Remove(this.DataTableTarget);
				}
			}

			return ! this.OperWithError;
			
		}

		/// <summary>
		/// Reads the whole sheet into a DataSet and turns its rows into INSERT scripts queued for
		/// execScripts. It then joins the insert thread, so that Load reads OperWithError only
		/// after that thread has stopped.
		/// </summary>
		private void LoadDataReadingXLFile(string aFileName, bool axlSQL)
		{
			// IMEX=1 makes Jet return mixed-type columns as text, which suits the per-cell string
			// conversion below.
			string cCnx = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source="+ aFileName + ";Extended Properties=\"Excel 8.0;MaxScanRows=0;IMEX=1;\"";
			OleDbConnection cx = new OleDbConnection(cCnx);
			cx.Open();
			DataSet ds;
			try
			{	
				OleDbCommand cmd = cx.CreateCommand();

				// Without query mode, and with ColEndData left at its default Z, the whole sheet
				// is read; otherwise the same range form as in Load is used.
				if (axlSQL) 
					cmd.CommandText = SheetName;  // en este caso, es un comando sql
				else if (ColEndData != "Z")
					cmd.CommandText = "SELECT * FROM ["+SheetName.Replace("'","")+ColBeginData+(RowBeginData-1).ToString()+":"+ColEndData+"]";
				else
					cmd.CommandText = "SELECT * FROM ["+SheetName+"]";
		
				OleDbDataAdapter adt = new OleDbDataAdapter(cmd);
				ds = new DataSet();
				TheUser.LogInfo(this.Id + "Executing : "+cmd.CommandText);				
				adt.Fill(ds);
				TheUser.LogInfo(this.Id + "Execute OK.");
			}
			finally
			{
				cx.Close();
			}
			TheUser.LogInfo(this.Id + "Preparing to create INSERTS ...");		

			scripts = new Queue(100);
		
			// Values are listed by position, so the sheet's columns must line up with the target
			// table's columns in order and count.
			string cmdInsert = "INSERT INTO "+DataTableTarget+" VALUES (";
			System.Text.StringBuilder sb = new System.Text.StringBuilder(4096);
			for (int i=0;i<ds.Tables[0].Rows.Count;i++)   // ROWS
			{
				DataRow row = ds.Tables[0].Rows[i];
				sb.Append(cmdInsert);
				int jj = row.Table.Columns.Count;
				for (int j=0;j<jj;j++)                 // COLS
				{					
					// Empty values become an unquoted NULL; any other value passes through
					// xpString.StringSafeForSQL and is quoted, so each column is sent as a string
					// literal.
					string antSt = xpString.ToString(row[j]);
                    if (antSt.Length == 0)
						antSt = "NULL";
					else 
					{
						xpString.StringSafeForSQL(ref antSt);
						antSt = "'"+antSt+"'";
					}
					
					sb.Append(antSt);
					if (j<jj-1)
						sb.Append(", ");
				}
				sb.Append(")\n");
				// Flushes when the row index is a multiple of the batch size, so the first script
				// holds only row 0. With 100 per batch and 250 rows the scripts hold rows 0,
				// 1-100, 101-200 and then 201-249 after the loop.
				if (i%this.NumOfRecordsInBatch==0)
				{
					encolaScript(sb.ToString());
					sb = new System.Text.StringBuilder(4096);
				}
			}
			TheUser.LogInfo(this.Id + "INSERTS Created.");		
			// Also starts the insert thread when the sheet has no rows, because encolaScript
			// starts a thread even for an empty script.
			encolaScript(sb.ToString());
			System.Threading.Thread worker;
			// Read under the lock because execScripts sets the field to null when it finishes.
			lock (this)
			{
				worker = this.DBExec;
			}
			if (worker != null)
			{
				TheUser.LogInfo(this.Id + "Waiting DBExec to complete...");		
				worker.Join();
				TheUser.LogInfo(this.Id + "DBExec completed.");		
			}
		}

		/// <summary>
		/// Filled by the loading thread and drained by execScripts; each Enqueue and Dequeue
		/// happens under lock(this).
		/// </summary>
		private Queue scripts;
		private System.Threading.Thread DBExec;
		private int ScriptCount = 0;
		/// <summary>
		/// Queues a non-empty script and makes sure a consumer is running: it creates a new thread
		/// when execScripts has cleared DBExec, and starts that thread if it is not already alive.
		/// </summary>
		private void encolaScript(string aScript)
		{
			if (aScript.Length>0)
			{
				lock (this) 
				{
					this.scripts.Enqueue(aScript);
					this.ScriptCount++;
				}
			}
			
			lock (this)
			{
				if (DBExec == null)
				{
					DBExec = new System.Threading.Thread(new ThreadStart(this.execScripts));
				}
				if (! this.DBExec.IsAlive)
				{
					DBExec.Start();
				}
			}
		}

		/// <summary>
		/// Drains the queue on one connection. When the queue is empty it clears DBExec and exits,
		/// so the next encolaScript starts a fresh thread. The first failing script stops it, sets
		/// OperWithError and puts the script text in Errors; scripts still queued are left unrun by
		/// this thread.
		/// </summary>
		private void execScripts()
		{
			TxpDBConnection TheCx = Brivivio.Foundation.xpApp.GetMainDBConnection();
			while (true)
			{
				string aScript;
				lock (this) 
				{
					if (scripts.Count == 0)
					{
						this.DBExec = null;
						return;
					}
					aScript = (string)scripts.Dequeue();
				}

				TheUser.LogInfo(this.Id + "About to exec script to insert.");
				
				try
				{
					TheCx.ExecSQL(aScript);
				}
				catch (Exception ex)
				{
					TheUser.LogError(this.Id + "Error executing INSERTS: "+ex.Message);
					this.OperWithError = true;
					this.Errors.Add("Error exec INSERTS: "+aScript);

					lock (this)
					{
						DBExec = null;
					}
					return;
				}
				TheUser.LogInfo(this.Id + "Script Executed.");
			}
		}

		/// <summary>
		/// Builds an in-memory package with the spreadsheet as connection 1 and the database as
		/// connection 2, plus one step and one data-pump task linked by name. It hooks up the event
		/// sink, raises DTSStartEvent and then runs Execute. Package errors reach the loader
		/// through the sink's OnError, which sets OperWithError and adds to Errors.
		/// </summary>
		private void ExecDTSPack(string aConnectionString, bool axlSQL)
		{
			Package2Class aPackage = new Package2Class();
			
			// Initialize the Package Object
			aPackage.Name = "Temp";
			aPackage.WriteCompletionStatusToNTEventLog = false;
			aPackage.FailOnError = false;
			aPackage.PackagePriorityClass = DTSPackagePriorityClass.DTSPriorityClass_Normal;
			aPackage.MaxConcurrentSteps = 4;
			aPackage.LineageOptions = DTSLineageOptions.DTSLineage_None;
			aPackage.UseTransaction = true;
			aPackage.TransactionIsolationLevel = DTSIsolationLevel.DTSIsoLevel_ReadCommitted;
			aPackage.AutoCommitTransaction = true;
			aPackage.RepositoryMetadataOptions = DTSRepositoryMetadataOptions.DTSReposMetadata_Default;
			aPackage.UseOLEDBServiceComponents = true;
			aPackage.LogToSQLServer = false;
			aPackage.LogServerFlags = DTSSQLServerStorageFlags.DTSSQLStgFlag_Default;
			aPackage.FailPackageOnLogFailure = false;
			aPackage.ExplicitGlobalVariables = false;
			aPackage.PackageType = DTSPackageType.DTSPkgType_Default;

			// Add the connection point
			System.Runtime.InteropServices.UCOMIConnectionPointContainer contPt = (System.Runtime.InteropServices.UCOMIConnectionPointContainer)aPackage;
			System.Runtime.InteropServices.UCOMIConnectionPoint cp;
			// The sink uses the loader to record errors and to raise DTSFinishEvent, so Loader is
			// set before the package runs.
			PackageEventsSink aSink = new PackageEventsSink(this.TheUser);
			aSink.Loader = this;
			System.Guid iidPackageEvents = new Guid("10020605-EB1C-11CF-AE6E-00AA004A34D5"); // Actual IID of PackageEvents
			int cookie;
			// Subscribes the sink to the package's events through the COM connection point for the
			// given interface id.
			contPt.FindConnectionPoint(ref iidPackageEvents,out cp);
			cp.Advise(aSink, out cookie);

			CreateConnectionXL(aPackage);

			CreateConnectionDB(aPackage, aConnectionString);

			CreateSteps(aPackage); // definition before Tasks
			
			
			CreateTask1(aPackage, axlSQL);  
			
			if (this.DTSStartEvent != null) 
				DTSStartEvent(this, XLFileName);

			aPackage.Execute();
			aPackage.UnInitialize();
		}

		/// <summary>
		/// Takes the first TABLE entry in the provider's schema and reads its columns on the same
		/// connection. With no entries it logs an error and returns an empty string.
		/// </summary>
		private string GetSheetName(string aFileName)
		{
			string cCnx = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source="+ aFileName + ";Extended Properties=Excel 8.0";
			OleDbConnection cx = new OleDbConnection(cCnx);
			DataTable SchemaTable;
			string tableName = "";
			cx.Open();
			try 
			{
				SchemaTable = cx.GetOleDbSchemaTable(
					OleDbSchemaGuid.Tables,new object[]{null,null,null,"TABLE"});			

				if (SchemaTable.Rows.Count>0)
				{
					tableName = Brivivio.Foundation.xpString.ToString(SchemaTable.Rows[0][2]);
					GetColumns(cx, tableName);
				}
			}
			finally 
			{
				cx.Close();
			}

			if (tableName == "")
				TheUser.LogError("No sheets in XL file "+aFileName);
			return tableName;	
		}

		/// <summary>
		/// Fills ColDataTypes from the provider's column schema in ordinal order. It fills ColNames
		/// either from the schema names, trimmed and passed through xpString.GetStrAsValidVarName,
		/// or from the header row. With TryToFindTheFieldNames off it returns at once and leaves
		/// both lists as they were.
		/// </summary>
		private void GetColumns(OleDbConnection aCx, string aTableName)
		{			
			if (! this.TryToFindTheFieldNames)
				return;

			DataTable SchemaTable;
			SchemaTable = aCx.GetOleDbSchemaTable(
				OleDbSchemaGuid.Columns,
				new object[]{null,null,aTableName});
	
			DataView dvSchemCols = new DataView(SchemaTable);
			dvSchemCols.Sort = "ORDINAL_POSITION";
			this.ColNames = new StringCollection();
			this.ColDataTypes = new StringCollection();
			for (int i=0;i<dvSchemCols.Count;i++)
			{
				if (this.RowWhereHeadersAre == -1)
				{
					string colName = Brivivio.Foundation.xpString.ToString(dvSchemCols[i]["COLUMN_NAME"]).Trim();
					Brivivio.Foundation.xpString.GetStrAsValidVarName(ref colName);
					ColNames.Add(colName);
				}
				ColDataTypes.Add(Brivivio.Foundation.xpString.ToString(dvSchemCols[i]["DATA_TYPE"]));
			}

			if (this.RowWhereHeadersAre != -1)
			{
				// With RowWhereHeadersAre 4 on Data$ with six schema columns, this gives SELECT
				// TOP 5 * FROM [Data$A3:F4], and the last returned row is taken as the header row.
				// The end letter comes from GetColumnLetter, which gives no letter past 26
				// columns.
				string cmdColList = "SELECT TOP "+ (Convert.ToInt32(RowWhereHeadersAre)+1).ToString()
					+" * FROM ["+aTableName.Replace("'","")+"A"+(RowWhereHeadersAre-1).ToString()+":"
					+this.GetColumnLetter(ColDataTypes.Count-1)
					+this.RowWhereHeadersAre.ToString()
					+"]";
				OleDbDataAdapter aad = new OleDbDataAdapter(cmdColList, aCx);
				DataSet ds = new DataSet();
				try
				{
					aad.Fill(ds, "ED");
					DataRow row = ds.Tables[0].Rows[ds.Tables[0].Rows.Count-1];
					int j = 1, k=1, i2=1;
					for (int i=0;i<ds.Tables[0].Columns.Count;i++)
					{
						string colName;
						// Blank header cells get numbered names per type: codes "7" and "5"
						// (datetime and double in GetDataTypeStr) become Date1, Date2 and Num1,
						// Num2, and any other code becomes NoName1, NoName2.
						if (row[i]!=null && !(row[i] is DBNull)) 
						{
							colName = Brivivio.Foundation.xpString.ToString(row[i]).Trim();
							Brivivio.Foundation.xpString.GetStrAsValidVarName(ref colName);
						}
						else 
							switch (this.ColDataTypes[i])
						{
							case "7":
								colName = "Date"+j.ToString();
								j++;
								break;
							case "5":
								colName = "Num"+k.ToString();
								k++;
								break;
							default:
								colName = "NoName"+i2.ToString();
								i2++;
								break;
						}
						ColNames.Add(colName);
					}
				}
				catch(Exception ex)
				{
					// Logs and rethrows, so the failure leaves Load, which does not catch around
					// the sheet and column reads.
					TheUser.LogError("Error searching columns: "+ex.Message);
					throw;
				}	
			}
		}

		/// <summary>
		/// Maps a zero-based index to one letter: 0 gives A, 5 gives F, 25 gives Z, and anything
		/// above 25 gives an empty string.
		/// </summary>
		private string GetColumnLetter(int aColNo)
		{
			byte t = Convert.ToByte('A');
			byte s = Convert.ToByte('Z');
			if (aColNo <= s - t)
				return Convert.ToChar(t+aColNo).ToString();
			return "";
		}

		/// <summary>
		/// The task name must equal the TaskName set in CreateSteps. Connection IDs 1 and 2 refer
		/// to the connections made in CreateConnectionXL and CreateConnectionDB. In query mode
		/// SheetName holds a SELECT and goes to SourceSQLStatement; otherwise it is a sheet name.
		/// </summary>
		private void CreateTask1(Package2Class aPackage, bool axlSQL)
		{			
			Task task = aPackage.Tasks.New("DTSDataPumpTask");
			DataPumpTask oCustomTask1 = task.CustomTask as DataPumpTask;

			oCustomTask1.Name               = "DTSTask_DTSDataPumpTask_1";
			oCustomTask1.Description        = "Load_XLFile_To_Table_"+DataTableTarget;
			oCustomTask1.SourceConnectionID = 1;

			if (axlSQL)
				oCustomTask1.SourceSQLStatement = SheetName;
			else
				oCustomTask1.SourceObjectName   = SheetName;
			
			oCustomTask1.DestinationConnectionID = 2;
			oCustomTask1.DestinationObjectName   = DataTableTarget;
			oCustomTask1.ProgressRowCount   = 1000;
			oCustomTask1.MaximumErrorCount  = 2;
			oCustomTask1.FetchBufferSize    = 1;
			oCustomTask1.UseFastLoad        = true;
			oCustomTask1.InsertCommitSize   = 0;
			oCustomTask1.ExceptionFileColumnDelimiter = "|";
			oCustomTask1.ExceptionFileRowDelimiter    = "\n\t";
			oCustomTask1.AllowIdentityInserts = false;
			oCustomTask1.FirstRow           = "0";
			oCustomTask1.LastRow            = "0";
			oCustomTask1.FastLoadOptions    = DTSFastLoadOptions.DTSFastLoad_KeepNulls;

			// Transformation oCustomTask1Transformation1
			Transformation oCustomTask1Transformation1;
			oCustomTask1Transformation1 = oCustomTask1.Transformations.New("DTS.DataPumpTransformCopy");
			oCustomTask1Transformation1.Name = "DTSTransformation__1";
			oCustomTask1Transformation1.TransformFlags         = 63;
			oCustomTask1Transformation1.ForceSourceBlobsBuffered = DTSForceMode.DTSForceMode_Default;
			oCustomTask1Transformation1.ForceBlobsInMemory     = false;
			oCustomTask1Transformation1.InMemoryBlobSize       = 1048576;
			// Add Transformation oCustomTask1Transformation1
			oCustomTask1.Transformations.Add(oCustomTask1Transformation1);
			
			aPackage.Tasks.Add(task);
			
		}

		/// <summary>
		/// Its TaskName ties the step to the task that CreateTask1 names DTSTask_DTSDataPumpTask_1,
		/// so renaming one requires renaming the other.
		/// </summary>
		private void CreateSteps(Package2Class aPackage)
		{
			// Step oStep1
			Step oStep1;
			oStep1 = aPackage.Steps.New();
			oStep1.Name = "DTSStep_DTSDataPumpTask_1";
			oStep1.Description = "CargaArchivoABD";
			oStep1.ExecutionStatus = DTSStepExecStatus.DTSStepExecStat_Waiting;
			oStep1.TaskName = "DTSTask_DTSDataPumpTask_1";
			oStep1.CommitSuccess = false;
			oStep1.RollbackFailure = false;
			oStep1.ScriptLanguage = "VBScript";
			oStep1.AddGlobalVariables = true;
			oStep1.RelativePriority = DTSStepRelativePriority.DTSStepRelativePriority_Normal;
			oStep1.CloseConnection = true;
			oStep1.ExecuteInMainThread = false;
			oStep1.IsPackageDSORowset = false;
			oStep1.JoinTransactionIfPresent = false;
			oStep1.DisableStep = false;
			// Add oStep1
			aPackage.Steps.Add(oStep1);
		}

		/// <summary>
		/// Splits the connection string on ';' and '=' and keeps only keys spelled exactly server,
		/// uid, pwd and database, so server=db1;uid=u;pwd=p;database=sales gives those four values.
		/// Other spellings such as Server are ignored, and a value containing '=' keeps only its
		/// text up to that '='.
		/// </summary>
		private void CreateConnectionDB(Package2Class aPackage, string aConnectionString)
		{
			// Connection oConnection3
			Connection oConnection3;

			string ACon = aConnectionString.Replace("\r\n","");
			string[] prms = ACon.Split(';');
			string server = "", 
				uid = "",
				pwd = "",
				database = "",
				aVal;
			string[] conVal;
			foreach (string vCon in prms)
			{
				aVal=vCon;
				conVal = aVal.Split('=');
				if (conVal[0]== "server")
					server = conVal[1].Trim();
				else if (conVal[0]== "uid")
					uid = conVal[1].Trim();
				else if (conVal[0]== "pwd")
					pwd = conVal[1].Trim();
				else if (conVal[0]== "database")
					database = conVal[1].Trim();
			}

			oConnection3 = aPackage.Connections.New("SQLOLEDB");
			oConnection3.Name = "Microsoft OLE DB Provider for SQL Server";
			oConnection3.ID = 2;
			oConnection3.Reusable = true;
			oConnection3.ConnectImmediate = false;
			oConnection3.ConnectionTimeout = 60;
			oConnection3.UseTrustedConnection = false;
			oConnection3.UseDSL = false;
			oConnection3.DataSource = server;
			oConnection3.UserID = uid;
			oConnection3.Password = pwd;
			oConnection3.Catalog = database;
			// Add oConnection3
			aPackage.Connections.Add(oConnection3);			
		}

		/// <summary>
		/// HDR=YES makes Jet read the first row of the sheet as column headers.
		/// </summary>
		private void CreateConnectionXL(Package2Class aPackage)
		{
			// Connection oConnection2
			Connection oConnection2;
			oConnection2 = aPackage.Connections.New("Microsoft.Jet.OLEDB.4.0");
			oConnection2.Name = "Microsoft Excel 97-2000";
			oConnection2.ID = 1;
			oConnection2.Reusable = true;
			oConnection2.ConnectImmediate = false;
			oConnection2.DataSource = XLFileName;
			oConnection2.UserID = "Admin";
			oConnection2.ConnectionTimeout = 60;
			oConnection2.UseTrustedConnection = false;
			oConnection2.UseDSL = false;
			oConnection2.ConnectionProperties.Item("Extended Properties").Value =  "Excel 8.0;HDR=YES;";
			// Add oConnection2
			aPackage.Connections.Add(oConnection2);
		}

		/// <summary>
		/// Joins every entry of Errors, each escaped by EncodeJsString, into one alert registered
		/// under the key ___SSERR; ASP.NET ignores a second registration under that key on the same
		/// page.
		/// </summary>
		public void RegisterScriptToShowErrors(Page aPage)
		{
			string cErrors = "";
			foreach (string s in Errors)
			{
				cErrors += EncodeJsString(s) + "  ";
			}
			string cScript = "<script>\n";
			cScript += "alert('Error on load:  ' + \n\n'"+cErrors+"');\n";
			cScript += "</script>\n";
			aPage.RegisterStartupScript("___SSERR", cScript);
		}

		private static string EncodeJsString(string aValue)
		{
			if (aValue == null)
				return "";
			System.Text.StringBuilder sb = new System.Text.StringBuilder(aValue.Length + 16);
			foreach (char c in aValue)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '\'': sb.Append("\\'"); break;
					case '"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '<':
					case '>':
					case '&':
					case '\u2028':
					case '\u2029':
						sb.Append("\\u").Append(((int)c).ToString("x4"));
						break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Escapes only single quotes, as \', and separates entries with two spaces.
		/// </summary>
		public string GetErrorsString()
		{
			string AString = "";
			foreach (string s in Errors)
			{
				AString += s.Replace("'","\\'") + "  ";
			}
			return AString;
		}
		
		/// <summary>
		/// Builds the field list for GetSQLToPrepareTableToLoadData as #name#type pairs, such as
		/// #SessionID#char(30)#Name#varchar(150)#Total#double when AllowSimultaneousLoads is on.
		/// ColDataTypes needs at least as many entries as ColNames, since both are read by the same
		/// index.
		/// </summary>
		public string GetCreateTableFields()
		{
			if (! this.TryToFindTheFieldNames)
				return "";

			if (this.CreateTableFields.Length!=0)
				return this.CreateTableFields;

			string AString = "";
			if (this.AllowSimultaneousLoads)
				AString += "#SessionID#char(30)";
			for (int i=0;i<ColNames.Count;i++)
			{
				AString += 
					"#"+ColNames[i]+"#"+GetDataTypeStr(ColDataTypes[i]);
			}
			return AString;
		}

		/// <summary>
		/// Code "7" maps to datetime and "5" to double, or both to varchar(30) when
		/// ForceAllColsToVarChar is set; any other code becomes varchar(150).
		/// </summary>
		private string GetDataTypeStr(string aDataType)
		{
			if (this.ForceAllColsToVarChar)
			{
				switch (aDataType)
				{
					case "7": return "varchar(30)";
					case "5": return "varchar(30)";
					default: return "varchar(150)";
				}
			}
			else
			{
				switch (aDataType)
				{
					case "7": return "datetime";
					case "5": return "double";
					default: return "varchar(150)";
				}
			}
		}
	}

	/// <summary>
	/// Receives the package's COM events during Execute, logs them for the user, and passes errors
	/// and completion on to Loader.
	/// </summary>
	internal sealed class PackageEventsSink : PackageEvents, IDTSStdObject
	{
		private TxpUser TheUser;
		private TxpXLLoader _Loader;

		public PackageEventsSink(TxpUser aTheUser)
		{
			this.TheUser = aTheUser;
		}
		/**********************************************/
		/* PackageEvents::OnStart                     */
		public void OnStart(string EventSource)
		{
			TheUser.LogInfo("OnStart. Event Source: " + EventSource);
		}
 
 
 
		/**********************************************/
		/* PackageEvents::OnQueryCancel               */
		public void OnQueryCancel(string EventSource, ref bool pbCancel)
		{
			if (EventSource != "")
                TheUser.LogInfo("  OnQueryCancel. Event Source: " + EventSource);

			// Always answers false, so this sink never asks the package to cancel.
			pbCancel = false;
		}
 
 
		/**********************************************/
		/* PackageEvents::OnProgress                  */
		public void OnProgress(string EventSource, string ProgressDescription, 
			int PercentComplete, int ProgressCountLow, int ProgressCountHigh)
		{
			TheUser.LogInfo("  In OnProgress. Event Source  : " + EventSource +
				   " Progress Description : " +  ProgressDescription +
				   " PercentComplete : "+ PercentComplete +
				   " ProgressCountLow : " + ProgressCountLow +
				   " ProgressCountHigh : " + ProgressCountHigh);
		}
 
 
		/**********************************************/
		/* PackageEvents::OnError                     */
		public void OnError(string EventSource, int ErrorCode, string Source,
			string Description, string HelpFile, int HelpContext, 
			string IDofInterfaceWithError, ref bool pbCancel)
		{
			// Marks the load as failed and keeps the description for the user, while pbCancel
			// false leaves the package running.
			pbCancel = false;
			Loader.OperWithError = true;
			Loader.Errors.Add(Description);

			TheUser.LogInfo("  In OnError. Event Source  : " + EventSource +
				" Error Code : " + ErrorCode.ToString() +
				" Source : " + Source.ToString() +
				" Description : " + Description +
				" HelpFile : " + HelpFile +
				" HelpContext : " + HelpContext +
				" InterfaceError " + IDofInterfaceWithError);
		}
 
 
		/**********************************************/
		/* PackageEvents::OnFinish                    */
		public void OnFinish(string EventSource)
		{
			TheUser.LogInfo("OnFinish");
			
			// Loader must be set, as ExecDTSPack does before Execute; the handler receives the
			// loader and the file name.
			if (_Loader.DTSFinishEvent != null) 
				this._Loader.DTSFinishEvent(_Loader, this._Loader.XLFileName);
		}

		public TxpXLLoader Loader
		{
			get {return _Loader;}
			set {_Loader = value;}
		}
	}

}
