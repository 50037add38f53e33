using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;

namespace Brivivio.foundation {
  /// <summary>
  /// Turns .log files into SQL scripts that insert each logged message into z_Log. Scripts are
  /// appended to a per-app file that is rotated once it reaches maxSizeForScriptFiles bytes.
  /// </summary>
  public sealed class TbaxLoggerUtils {
    private readonly string pathToScripts;
    /// <summary>
    /// Each message must sit between its own opening and closing ruler. The lazy, Singleline match
    /// consumes the closing ruler, so two messages sharing one ruler would make every second
    /// message unmatched.
    /// </summary>
    private static readonly Regex regExMsg = new Regex("-----------------------------------------------------------------------(.*?)-----------------------------------------------------------------------",RegexOptions.Singleline);
    /// <summary>
    /// Written at the top of every new script file. IF NOT EXISTS lets the script run against a
    /// database that already has z_Log.
    /// </summary>
    private const string     cSQLPrepareDB = "/***********************************************************************************/\n"
                                          + "/* Prepare DB objects for LOGs */\n"
                                          + "IF NOT EXISTS(SELECT * FROM sysobjects WHERE name = 'z_Log' and xtype = 'U')\n"
                                          + "BEGIN\t\n"
                                          + "\tCREATE TABLE z_Log\n"
                                          + "\t(\n"
                                          + "\t   Idz_Log int IDENTITY(1,1) NOT NULL\n"
                                          + "\t  ,Id           varchar(50)\n"
                                          + "\t  ,AppName      varchar(200)\n"
                                          + "\t  ,EventDate    datetime\n"
                                          + "\t  ,Ticks        bigint\n"
                                          + "\t  ,Lapse        bigint\n"
                                          + "\t  ,MsgType      char(5)\n"
                                          + "\t  ,IdSession    char(50)\n"
                                          + "\t  ,IdEventType  int\n"
                                          + "\t  ,SessAccCount int\n"
                                          + "\t  ,loginDate    varchar(30)\n"
                                          + "\t  ,ThreadId     varchar(100)\n"
                                          + "\t  ,ClientId     char(200)\n"
                                          + "\t  ,ReqOp        varchar(100)\n"
                                          + "\t  ,Origin       varchar(3000)\n"
                                          + "\t  ,OpParams     varchar(3000)\n"
                                          + "\t  ,UID          varchar(100)\n"
                                          + "\t  ,IdUser       int\n"
                                          + "\t  ,Role         varchar(100)\n"
                                          + "\t  ,IdRole       int\n"
                                          + "\t  ,IdOpW        varchar(100)\n"
                                          + "\t  ,IdCls        varchar(100)\n"
                                          + "\t  ,IdAttr       varchar(100)\n"
                                          + "\t  ,OpW          varchar(1000)\n"
                                          + "\t  ,Cls          varchar(1000)\n"
                                          + "\t  ,Attr         varchar(1000)\n"
                                          + "\t  ,Msg          varchar(4000)\n"
                                          + "\t  ,MsgFull      varchar(MAX)\t  \n"
                                          + "\t  ,DateTimeC    datetime\n"
                                          + "\t  \n"
                                          + "\t  ,PRIMARY KEY CLUSTERED (Idz_Log)\n"
                                          + "\t)\n"
                                          + "END\n"
                                          + "/***********************************************************************************/\n"
                                          + ""
                                          + ""
                                          + "";
    /// <summary>
    /// Makes the quoted EventDate literals in the INSERTs be read as year-month-day, whatever the
    /// server's language setting.
    /// </summary>
    private const string     cSQLPrevCommands = "SET DATEFORMAT YMD\n";
    /// <summary>
    /// {0} holds the extra column list, each entry starting with "\n,", and {7} holds their values
    /// in the same order. {4} and {5} are left unquoted because they are numbers. DateTimeC takes
    /// the server time at insertion.
    /// </summary>
    private const string     cSQLInsert = "/****************************************************/\n"
                                        + "INSERT INTO z_Log\n"
                                        + "(\n"
                                        + "     Id             /* 1 */\n"
                                        + "    ,AppName        /* 2 */\n"
                                        + "    ,EventDate      /* 3 */\n"
                                        + "    ,Ticks          /* 4 */\n"
                                        + "    ,Lapse          /* 5 */\n"
                                        + "    ,MsgType        /* 6 */\n"
                                        + " /*****************************/\n"
                                        + "     {0}            /* 7 */\n"
                                        + " /*****************************/\n"
                                        + "    ,DateTimeC \n"
                                        + ")\n"
                                        + "VALUES (\n"
                                        + "  '{1}'\n"
                                        + " ,'{2}'\n"
                                        + " ,'{3}'\n"
                                        + " , {4} \n"
                                        + " , {5} \n"
                                        + " ,'{6}'\n"
                                        + " /*****************************/\n"
                                        + "   {7} \n"
                                        + " /*****************************/\n"
                                        + " ,GETDATE() \n"
                                        + ")\n";
    /// <summary>
    /// Only emitted for messages over 46,500 chars. It matches on Id, so every row carrying that Id
    /// is updated.
    /// </summary>
    private const string     cSQLUpdateMsgs = "   UPDATE z_Log SET \n"
                                            + " Msg      = '{0}'\n"
                                            + " WHERE Id = '{1}'\n";
    private const string     cSQLUpdateMsgsFull =  "   UPDATE z_Log SET \n"
                                                 + " MsgFull  = '{0}'\n"
                                                 + " WHERE Id = '{1}'\n";
    private const string     cSettingsActualScriptName = "ServiceLoggerActualScriptFileName";
    private const string     cFNScriptFileName = "{0}_log_script_{1}.sql";
    /// <summary>
    /// Compared against FileInfo.Length, so this is in bytes.
    /// </summary>
    private readonly int     maxSizeForScriptFiles = 1000000;
    
    public TbaxLoggerUtils(string aPathToScripts, int aMaxSizeForScripts = 0) {
      pathToScripts = aPathToScripts;
      // Zero or negative keeps the default.
      if (aMaxSizeForScripts > 0) maxSizeForScriptFiles = aMaxSizeForScripts;
    }
    
    /// <summary>
    /// Copies each top-level *.log into aPath\logs and converts the copy. File.Copy throws if that
    /// folder does not exist.
    /// </summary>
    public void convertLogsFileInPathIntoSQLScript(string aPath) {
      string[] Entries =  Directory.GetFiles(aPath,"*.log");
      foreach (string Entry in Entries) {
        string copy = aPath + "\\logs\\" + Path.GetFileName(Entry);
        // A file copied on an earlier run is already in the script.
        if (File.Exists(copy)) continue;
        File.Copy(Entry, copy);
        convertLogFileIntoSQLScript(copy);
      }
    }
    
    private void convertLogFileIntoSQLScript(string aFileName) {
      string Strs = sydanoString.readStringFromFile(aFileName);
      // An empty log produces no script output and does not touch or rotate the script file.
      if (Strs.Length==0) return;
      
      string S = convertLogsStringsIntoSQLScript(Strs);
      // Every log goes to the "App" script, whatever AppName its messages carry.
      sydanoIO.appendToFile(getScriptFileNameForApp("App"), S);
    }

    private static string convertLogsStringsIntoSQLScript(string aStrs) {
      StringBuilder SB = new StringBuilder();
      for (Match M = regExMsg.Match(aStrs);M.Success;M=M.NextMatch()) {
        convertMessageIntoSQL(M.Value,SB);
      }
      return SB.ToString();
    }

    private static void convertMessageIntoSQL(string aMsgSpec, StringBuilder aSB) {
      // Strips the rulers so only "metadata, separator, message" remains.
      aMsgSpec = aMsgSpec.Replace("-----------------------------------------------------------------------",string.Empty);
      aSB.Append(convertLogsStringIntoINSERT(aMsgSpec));
    }
    
    public static string convertLogsStringIntoINSERT(string aMsg) {
      string[] S = sydanoString.split(aMsg,sydanoDefaults.logMetadataMsgSeparator);
      return getMsgAsSQLINSERT(S[0],S[1]);
    }

    /// <summary>
    /// aMetaData fields split by '|': 0 AppName, 1 Id, 2 EventDate, 3 Ticks, 4 Lapse, 5 MsgType, 6
    /// '¬'-separated name=value pairs naming extra z_Log columns. Fewer than 7 fields throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static string getMsgAsSQLINSERT(string aMetaData, string aMsg) {
      string[] aux = aMetaData.Split('|');
      string[] atrsary = aux[6].Split('¬');
      sydanoCM.getDictStrStrFromString(aux[6],'¬',false);
      
      string aMsgAttrs = string.Empty; //\n,ClientId,AAAAA,...,...
      string aMsgVals = string.Empty; //\n'cID','AAAA','AAAA',...,...
      foreach (string s in atrsary) {
        if (s.Length == 0) continue;
        // Splits at the first '=' only, so values may themselves contain '='. A pair with no '='
        // gets an empty value.
        string[] kv = s.Split(new[] { '=' }, 2);
        string col = quoteSQLIdentifier(kv[0]);
        // The first occurrence of a column wins, compared case-insensitively. The closing bracket
        // keeps ",[Id]" from matching inside ",[IdUser]".
        if (aMsgAttrs.IndexOf("," + col,StringComparison.OrdinalIgnoreCase) == -1) {
          aMsgAttrs += "\n," + col;
          aMsgVals += "\n,'";
          string v = kv.Length > 1 ? kv[1] : string.Empty;
          // A 5000-char value is cut to 2998 chars before escaping, to stay within the
          // varchar(3000) columns.
          if (v.Length > 3000) v = v.Substring(0,2998);
          string rs = sydanoString.getStringSafeForSQL(v,true);
          aMsgVals += rs + "'";
        }
      }
      
      //We will truncate the messages as we can handle them in SQL
      aMsg = aMsg.Trim();
      string aLog3999 = string.Empty;
      // Long messages keep their first 3999 chars in Msg (varchar(4000)) and the compressed text
      // in MsgFull. Shorter ones go escaped into MsgFull only, leaving Msg NULL.
      if (aMsg.Length > 46500) {
        aLog3999 = sydanoString.getStringSafeForSQL(aMsg.Substring(0,3999),true);
        aMsg = sydanoString.compressString(aMsg); 
      } else {
        aLog3999 = string.Empty;
        aMsg = sydanoString.getStringSafeForSQL(aMsg,true); 
      }
      // Applied after escaping or compressing, and to MsgFull only.
      aMsg = aMsg.Replace("\n","<br/>");

      string Clas = sydanoString.getStringSafeForSQL(aux[0],true);
      string Id = sydanoString.getStringSafeForSQL(aux[1],true);
      string R = string.Format(cSQLInsert
                              ,aMsgAttrs
                              , Id
                              , Clas
                              , sydanoString.getStringSafeForSQL(aux[2],true)
                              , long.Parse(aux[3].Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
                              , long.Parse(aux[4].Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
                              , sydanoString.getStringSafeForSQL(aux[5],true)
                              , aMsgVals);
      // The UPDATEs follow the INSERT because they find the row by Id.
      if (aLog3999.Length > 0) R += string.Format(cSQLUpdateMsgs,aLog3999, Id); 
      R += string.Format(cSQLUpdateMsgsFull,aMsg, Id);
      return R;
    }

    private static string quoteSQLIdentifier(string aName) {
      // "a]b" becomes "[a]]b]".
      return "[" + aName.Trim().Replace("]","]]") + "]";
    }

    /// <summary>
    /// The setting stores only the file name, so pathToScripts must end with a separator. An empty
    /// setting makes R the folder itself, which FileInfo does not report as an existing file, so a
    /// new script is started.
    /// </summary>
    private string getScriptFileNameForApp(string aAppName) {
      string R = sydanoAppCfg.s.s(aAppName,cSettingsActualScriptName,string.Empty);
      DateTime d = DateTime.Now;
      string sd = d.ToString("yyyy_MM_dd_HH_mm_ss");
      R = pathToScripts + aAppName + "\\" + R;
      FileInfo FI = new FileInfo(R);
      if (FI.Exists) {
        if (FI.Length < maxSizeForScriptFiles) {
          return R;
        } else {
          // The full file is kept under its own name plus "-yyyy_MM_dd_HH_mm_ss". File.Move throws
          // if that name already exists.
          string FN2Save = Path.GetDirectoryName(R) + "\\" + Path.GetFileNameWithoutExtension(R);
          FN2Save = FN2Save + "-" + sd + ".sql";
          File.Move(R,FN2Save);
        }
      }
      
      R = string.Format(cFNScriptFileName,aAppName,sd);
      // Stored so later calls keep appending to this file until it is full.
      sydanoAppCfg.s.setString(aAppName,cSettingsActualScriptName,R,false);
      R = pathToScripts + aAppName + "\\" + R;

      // Each new script starts with the table-creation block.
      sydanoString.writeStringToFile(cSQLPrepareDB, R);
      return Path.GetFullPath(R);

    }
		
		public static string getSQL2CreateTable() {
		  return cSQLPrepareDB;
		}

		public static string getSQLPrevCommands() {
		  return cSQLPrevCommands;
		}
  }
}
