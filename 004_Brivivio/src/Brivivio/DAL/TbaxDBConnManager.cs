using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SqlClient;
using MySql.Data.Types;
using MySql.Data.MySqlClient;
using System.Text.RegularExpressions;
using System.Linq;
using Brivivio.foundation;


namespace Brivivio.DAL
{
	//------------------------------------------------------------------------------
	// PARAMETERS OF DBCONNECTIONS MANAGER
	//------------------------------------------------------------------------------
	public sealed class TbaxDBConnManager : IObjThatNeedToMonitorCfgFileChanges
	{
		

		/// <summary>
		/// Keys are connection names in lower case, taken from the file name without ".config".
		/// Lookups lower-case the asked name first. If two paths hold the same file name, the file
		/// read later replaces the earlier entry.
		/// </summary>
		private readonly Dictionary<string, TbaxDBConnection> connections;
		private readonly string[] pathsDBCx;
		
		/// <summary>
		/// Set only once, to the first connection created. Later files and onSourceChanged never
		/// replace it.
		/// </summary>
		private TbaxDBConnection	mainCx;
		private MethodToChangeDBCxInConnections methodToChangeDBCxInConnections;
		private MethodToLogInfo methodToLogInfo;

		// ----------------------------------------------------------------------------
		#region ::: Constructors

		public TbaxDBConnManager(string aPathDBCx = null) {
			sydanoIDDAL.activate = 1;
			if (aPathDBCx is null)
				aPathDBCx = sydanoAppCfg.pathDBCx;
			
			this.connections = new Dictionary<string, TbaxDBConnection>();
			// The path setting is comma-separated and loadDBConnData skips empty items. For
			// example, "a,,b" gives three entries, and the middle one is ignored.
			this.pathsDBCx = aPathDBCx.Split(',');
			
			loadDBConnData();

			sydanoAppCfg.registerObjThatMonitorCfgFiles(this);

			// This runs on another thread, after the connections are loaded, so getDBCx can
			// already find the main connection.
			sydanoThreads.runAsync(createSPs);
        }

        /// <summary>
        /// Outside production mode, this replays every non-Oracle .sql script against the main
        /// connection. ALTER is tried first and CREATE only if ALTER throws. CREATE failures are
        /// ignored.
        /// </summary>
        private void createSPs()
        {
			if (sydanoAppCfg.isProductionMode())
				return;

			TbaxDBConnection cx = this.getDBCx();
			if (cx is null)
				return;

			if (cx.isOracle())
				return;

			foreach (string fileName in Directory.GetFiles(sydanoAppCfg.pathSQLScripts, "*.sql"))
			{
				if (fileName.ToLower().Contains("oracle"))
					continue;

				string s = sydanoString.read(fileName);

				// Remove all comments from source code
				s = Regex.Replace(s, @"(/\*([^*]|[\r\n]|(\*+([^*/]|[\r\n])))*\*+/)|'(?:[^']|'')*'|(--.*)", m => m.Value.StartsWith("'") ? m.Value : string.Empty);
				// Comments were stripped above so the script can start with its keyword. Quoted
				// literals match the regex too, but they are returned unchanged.
				s = s.Trim();

				string sUpper = s.ToUpper().Trim();
				string sMain = null;
				// s and sUpper are both trimmed, so cutting the keyword's length off s lines up
				// with the match in sUpper. A script that starts with anything other than ALTER or
				// CREATE is skipped.
				if (sUpper.StartsWith("ALTER"))
					sMain = s.Substring("ALTER".Length);
				else
				if (sUpper.StartsWith("CREATE"))
					sMain = s.Substring("CREATE".Length);

				if (sMain != null)
				{
					bool ban = true;
					try
					{
						cx.execSQL("ALTER " + sMain);
					}
					catch (Exception)
					{
						ban = false;
					}

					if (!ban)
						try
						{
							cx.execSQL("CREATE " + sMain);
						}
						catch (Exception) { }
				}
			}
		}

		/// <summary>
		/// This constructor loads nothing and does not register for file changes. mainCx stays
		/// null, so getDBCx returns null.
		/// </summary>
		public TbaxDBConnManager()
		{
			sydanoIDDAL.activate = 1;
			this.connections = new Dictionary<string, TbaxDBConnection>();
			this.pathsDBCx = null;
		}

		#endregion
		// ----------------------------------------------------------------------------
		#region ::: Methods

		public void setMethodToChangeDBCxInConnections(MethodToChangeDBCxInConnections aMethodToChangeDBCxInConnections) {
			this.methodToChangeDBCxInConnections = aMethodToChangeDBCxInConnections;
		}

		public void setMethodToLogInfo(MethodToLogInfo aMethodToLogInfo) {
			this.methodToLogInfo = aMethodToLogInfo;
		}

		private void loadDBConnData() {
			foreach (string fullPath in this.pathsDBCx)
				if (!string.IsNullOrEmpty(fullPath))
					doLoadDBConnDataFromPath(fullPath);
		}

		private void doLoadDBConnDataFromPath(string aPathDBCx) {
			DirectoryInfo dirInfo = new DirectoryInfo(aPathDBCx);
			if (!dirInfo.Exists)
				return;

			FileInfo[] fI = dirInfo.GetFiles("*.config");
			if (fI.Length == 0)
				return;
			// In name order, as Windows lists them: the first one read is the main connection.
			Array.Sort(fI, (a, b) => StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name));
			
			foreach (FileInfo f in fI)
			{
				this.loadDBConnectionFromConfig(f.FullName, f.Name);
				this.methodToLogInfo?.Invoke("DBCx read: " + f.FullName);
			}
		}

        // We use this method when we have several cxs and we have to select one of they to be the main cx
		public bool hasDBCxWithName(string aName) {
			string key = aName.ToLower();

			return this.connections.ContainsKey(key);
		}

		// Return a clone of the dbcx
		public TbaxDBConnection getDBCx(string aName = null) {
			if (mainCx is null)
				return null;
			
			if (aName is null)
				aName = mainCx.name;

			// A): If we are in test unit mode and there is a test connection with that name, return that!
			if (sydanoAppCfg.isTestUnitMode && !string.IsNullOrEmpty(aName))
			{
				// In test unit mode, "Sales" first looks for "sales_test".
				string nameCxWithTestSuffix = aName.ToLower() + "_test";
				if (this.connections.ContainsKey(nameCxWithTestSuffix))
				{
					return this.connections[nameCxWithTestSuffix].clone();
				}
			}

			// B): Return the clone of the asked name's connection
			if (string.IsNullOrEmpty(aName))
			{
				if (mainCx is null)
				{
					sydanoAppCfg.logError(sydanoDefaults.errNoMainDbCxInCxManager);
					return null;
				}

				return getDBCx(mainCx.name);
			}

			string key = aName.ToLower();
			if (!this.connections.ContainsKey(key))
			{
				sydanoAppCfg.logWarning( String.Format(sydanoDefaults.errNoDbCxWithThatNameInCxManager, aName) );
				return null;
			}

			return this.connections[aName.ToLower()].clone();
		}

		
		private void loadDBConnectionFromConfig(string aFullFileName, string aCxDBName) {
			TbaxDBConnection cx = createNewConnection(aFullFileName, aCxDBName);
			
			if (cx != null)
				this.connections[cx.name.ToLower()] = cx;
		}

        private static string readCxString(string aFullFileName)
        {
			string connStr = sydanoString.readStringFromFile(aFullFileName);
			sydanoAppCfg.logSysInfo("CxFileName: " + aFullFileName);
			
			// Content starting with "dbms=" (any case) is used as plain text. Anything else goes
			// through decypherStr.
			if (!connStr.ToLower().StartsWith("dbms="))
				connStr = sydanoCipher.decypherStr(connStr);
			return connStr;
        }

        // Create a new Db Connection
        private TbaxDBConnection createNewConnection(string aFullFileName, string aCxName) {
            string cxString = readCxString( aFullFileName);
			TbaxDBConnection cx = createCxFromString(cxString);
			// "Main.config" becomes the name "Main".
			cx.name = sydanoString.getUntil(aCxName, ".config");
			if (this.mainCx is null)
				mainCx = cx;
			
			return cx;
		}

		private static TbaxDBConnection createCxFromString(string aCxString, string aDBMS = null) {
			// If the dbms is not provided, we need to read it from connstr
			if (String.IsNullOrEmpty(aDBMS))
            {
				aDBMS = sydanoString.getUntil(aCxString, ";");
				aCxString = sydanoString.removeUntil(aCxString, ";", true);
				aCxString = aCxString.Replace("%%AppPath%%", sydanoAppCfg.path);
				aDBMS = sydanoString.removeUntil(aDBMS, "=", true);
			}

			// The DBMS segment picks the class by name, so "dbms=MySQL;" selects TbaxDBConnMySQL.
			// The "as" cast gives null if the created type is not a TbaxDBConnection.
			return sydanoAppCfg.getInstanceByString("Brivivio.DAL.TbaxDBConn" + aDBMS, aCxString) as TbaxDBConnection;
		}
		
		// Returns a clone of the connection list
		public Dictionary<string, TbaxDBConnection> cloneCxList() {
			Dictionary<string, TbaxDBConnection> newList = new Dictionary<string, TbaxDBConnection>(this.connections.Count);
			foreach (KeyValuePair<string, TbaxDBConnection> node in this.connections)
			{
				TbaxDBConnection cx	   = node.Value;
				// Only connString is passed to each new instance. The keys keep the source names.
				TbaxDBConnection newCx = Activator.CreateInstance(cx.GetType(), new object[] { cx.connString }) as TbaxDBConnection;
				newList[cx.name.ToLower()] = newCx;
			}

			return newList;
		}

		#endregion

		public void onSettingsChange(FileSystemEventArgs aE) {
			// This match is case-sensitive and expects a backslash before "dbConnections".
			if (aE.FullPath.IndexOf("\\dbConnections") > -1)
				onSourceChanged(aE.FullPath);
        }


		/// <summary>
		/// Update changes in DBCx
		/// </summary>
		/// <param name="aFileName">Fullname of file to change</param>
		private void onSourceChanged(string aFileName) {
			// 2014-10-20: The IDConnection is the name of the file
			string IdDb = Path.GetFileNameWithoutExtension(aFileName).ToLower();
			string cxString = readCxString(aFileName);
			// The DBMS segment is dropped as in createCxFromString, but the type is not re-chosen.
			// The cached object is updated in place, so later clones get the new string. The
			// callback runs even for names not loaded.
			cxString = sydanoString.removeUntil(cxString, ";", true);
			cxString = cxString.Replace("%%AppPath%%", sydanoAppCfg.path);
			TbaxDBConnection cx;
			this.connections.TryGetValue(IdDb, out cx);

			if (cx != null)
				if ( cx.connString.CompareTo(cxString) != 0)
					cx.connString = cxString;

			this.methodToChangeDBCxInConnections?.Invoke(IdDb, cxString);
		}


		public	TbaxDBConnection getDBCxFromCxStr(string aCxStr) {
			return createCxFromString(aCxStr);
		}

		// ----------------------------------------------------------------------------
		#region ::: To Browse

		internal List<string> getListOfDBCx(params string[] aHideDBList) {
			List<string> ld = new List<string>(this.connections.Count);
			foreach (KeyValuePair<string, TbaxDBConnection> node in this.connections)
				if (!aHideDBList.Contains(node.Key))
					ld.Add(node.Key);
			
			return ld;
		}

		#endregion
	}
}
