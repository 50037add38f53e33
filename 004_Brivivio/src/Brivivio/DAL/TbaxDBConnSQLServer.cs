using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Brivivio.foundation;

namespace Brivivio.DAL {
    /// <summary>
    /// SQL Server flavour of TbaxDBConnection. The constructor sets the connection-string key
    /// names, the table hint and the "@" parameter prefix that the base class uses when it builds
    /// SQL.
    /// </summary>
    public class TbaxDBConnSQLServer : TbaxDBConnection {
        //-----------------------------------------------------------------------
        public TbaxDBConnSQLServer(string aConnStr) : base(aConnStr) {
            dbms = "SQLServer";
            idServerParam = "server";
            idDBNameParam = "database";
            idUIDParam = "uid";
            idPWDParam = "pwd";
            // The hint is appended after each table name in generated SELECTs. The spaces on both
            // sides keep it from running into the table name or the next token.
            dbmsSpecs.reservedWordAfterATableInSELECT = " (NOLOCK) ";
            dbmsSpecs.paramPrefix = "@";
        }

        //-----------------------------------------------------------------------
        public override int getTotalRowsOfTable(string aTableName) {
            // Reads the stored row count from sysindexes (indid 0 for a heap, 1 for a clustered
            // index) rather than counting rows. Quotes are doubled inside the literal, so O'Brien
            // is sent as 'O''Brien'. A null name is sent as an empty string.
            string sql = " SELECT rows FROM sysindexes WHERE id = OBJECT_ID('" + (aTableName ?? string.Empty).Replace("'", "''") +
                         "') AND indid < 2 ";

            return execScalar(sql);
        }

        public override void copyDataFromTableToTable(string aSourceFields, string aSourceTable,
            string aSourcePKColFieldName, string aSourceWHERECondition, string aTargetFields,
            string aTargetTable, string aTargetPKColFieldName) {
            // New target keys continue from the target's current row count. With 10 target rows
            // and 3 source rows, the keys become 11, 12 and 13, in source-key order.
            // aSourceWHERECondition is appended verbatim after FROM, so it carries its own WHERE
            // keyword, or is empty.
            var sql = @"
 DECLARE @MAX_ID int
 SELECT @MAX_ID = COUNT(*) FROM " + aTargetTable
                      + @"
 INSERT INTO " + aTargetTable + " (" + aTargetPKColFieldName + ", " + aTargetFields + @")
 SELECT
      @MAX_ID + 0 + ROW_NUMBER() OVER (ORDER BY " +
                      aSourcePKColFieldName + @")
     ," + aSourceFields + @"
 FROM	" + aSourceTable + @"
" + aSourceWHERECondition;

            execSQL(sql);
        }


        //-----------------------------------------------------------------------
        protected override DbConnection getNativeDBConn() {
            return new SqlConnection(connString);
        }

        //-----------------------------------------------------------------------
        public override DbConnection getDBConn() {
            //LOG DB CONN haga la excepcion para la conn de LOG.
            if (!name.IsNullOrEmptyOrUndefined()
                && name.Contains(sydanoDefaults.cDbCxName4Log)) {
                // A connection whose name contains the log marker always gets its own
                // SqlConnection, never the session's shared one.
                return new SqlConnection(connString);
            }

            // With no session, or a session that returns null, a new unopened native connection is
            // built.
            return theSession?.getOneConnection() ?? getNativeDBConn();
        }


        //------------------------------------------------------------------------------
        protected override DbCommand createSpecificSQLCommand(
            CommandType aCmdType, string aSQL) {
            var cmd = new SqlCommand();
            cmd.CommandType = aCmdType;
            cmd.CommandText = aSQL;
            return cmd;
        }


        //-------------------------------------------------------------------------
        protected override DbDataAdapter createAdapter(DbCommand aCmd) {
            var adapter = new SqlDataAdapter(aCmd as SqlCommand);
            return adapter;
        }

        //--------------------------------------------------------------------------
        protected override string getSetDATEFORMATSentence() {
            return @"SET DATEFORMAT YMD
";
        }

        //-----------------------------------------------------------------------
        protected override DbParameter specificAddParam(DbCommand aCmd, string aName, string aType,
            int aSize, object aValue, ParameterDirection aParamDir) {
            // Throws InvalidCastException for any command that is not a SqlCommand.
            SqlParameterCollection specParams = ((SqlCommand) aCmd).Parameters;
            // The prefix is added here, so callers pass bare names.
            string theParamName = "@" + aName;
            // Sizes below -1 are clamped to -1, which SqlClient treats as MAX.
            if (aSize < -1) {
                aSize = -1;
            }

            SqlParameter p;
            // When a command is reused, an existing parameter of the same name is updated in place
            // rather than added twice.
            if (specParams.Contains(theParamName)) {
                p = specParams[theParamName];
                SqlDbType t = getSQLDbType(aType);
                if (p.SqlDbType != t) {
                    p.SqlDbType = t;
                }

                if (p.Size != aSize) {
                    p.Size = aSize;
                }

                if (p.Direction != aParamDir) {
                    p.Direction = aParamDir;
                }
            } else {
                p = specParams.Add("@" + aName, getSQLDbType(aType), aSize);
                p.Direction = aParamDir;
                p.IsNullable = true;
            }
            // Null, and any value whose ToString() is "null" (including the string "null"), is
            // stored as DBNull.
            if (aValue != null && aValue.ToString() != "null") {
                // A DateTime is sent as 19 fixed characters in the form yyyy-MM-dd HH:mm:ss, and
                // fractions of a second are dropped. The server reads it under the YMD date format
                // set by getSetDATEFORMATSentence.
                if (aValue is DateTime) { //AGOSTO 2011 Tratamiento de fechas
                    p.DbType = System.Data.DbType.AnsiStringFixedLength;
                    p.Size = 19;
                    p.Value = ((DateTime) aValue).ToString("yyyy-MM-dd HH:mm:ss");
                } else
                    p.Value = aValue;
            } else {
                p.Value = DBNull.Value;
            }

            return p;
        }

        //-----------------------------------------------------------------------
        private static SqlDbType getSQLDbType(string aType) {
            // Matching ignores case. A null aType throws, and an unmapped name throws
            // TbaxException. "float" and "double" share Float, and "date" and "time" both map to
            // DateTime.
            aType = aType.ToLower();

            if (aType == "int") {
                return SqlDbType.Int;
            }

            if (aType == "char") {
                return SqlDbType.Char;
            }

            if (aType == "varchar") {
                return SqlDbType.VarChar;
            }

            if (aType == "string") {
                return SqlDbType.VarChar;
            }

            if (aType == "datetime") {
                return SqlDbType.DateTime;
            }

            if (aType == "float") {
                return SqlDbType.Float;
            }

            if (aType == "double") {
                return SqlDbType.Float;
            }

            if (aType == "text") {
                return SqlDbType.Text;
            }

            if (aType == "bigint") {
                return SqlDbType.BigInt;
            }

            if (aType == "money") {
                return SqlDbType.Money;
            }

            if (aType == "date") {
                return SqlDbType.DateTime;
            }

            if (aType == "time") {
                return SqlDbType.DateTime;
            }

            if (aType == "uniqueidentifier") //AGOSTO 2011
            {
                return SqlDbType.UniqueIdentifier;
            }

            throw new TbaxException(sydanoDefaults.errNoDBTypeForDescription, aType);
        }


        //Implementation of ILogContextProvider
        //-----------------------------------------------------------------------
        public override string log_GetSQLPrevCommands() {
            // Same date order as getSetDATEFORMATSentence, so dates written to the log parse the
            // same way.
            return @"SET DATEFORMAT YMD";
        }

        //-----------------------------------------------------------------------
        public override string log_GetetSQL2CreateTable() {
            return
                @"/***********************************************************************************/
/* Prepare DB objects for LOGs */
IF NOT EXISTS(SELECT * FROM sysobjects WHERE name = 'z_Log' and xtype = 'U')
BEGIN	
	CREATE TABLE z_Log
	(
	   Idz_Log int IDENTITY(1,1) NOT NULL
	  ,Id           varchar(50)
	  ,AppName      varchar(200)
	  ,EventDate    datetime
	  ,Ticks        bigint
	  ,Lapse        bigint
	  ,MsgType      char(5)
	  ,IdSession    char(50)
	  ,IdEventType  int
	  ,SessAccCount int
	  ,loginDate    varchar(30)
	  ,ThreadId     varchar(100)
	  ,ClientId     char(200)
	  ,ReqOp        varchar(100)
	  ,Origin       varchar(3000)
	  ,OpParams     varchar(3000)
	  ,UID          varchar(100)
	  ,IdUser       int
	  ,Role         varchar(100)
	  ,IdRole       int
	  ,IdOpW        varchar(100)
	  ,IdCls        varchar(100)
	  ,IdAttr       varchar(100)
	  ,OpW          varchar(1000)
	  ,Cls          varchar(1000)
	  ,Attr         varchar(1000)
	  ,Msg          varchar(4000)
	  ,MsgFull      varchar(MAX)	  
	  ,DateTimeC    datetime
	  
	  ,PRIMARY KEY CLUSTERED (Idz_Log)
	)
END
/***********************************************************************************/
";
        }

        //-----------------------------------------------------------------------
        protected override string log_GetSQLUpdateMsgsFull() {
            // {0} and {1} are placed inside single-quoted literals.
            return @"   UPDATE z_Log SET 
 MsgFull  = '{0}'
 WHERE Id = '{1}'
";
        }

        //-----------------------------------------------------------------------
        protected override string log_GetSQLUpdateMsgs() {
            return @"   UPDATE z_Log SET 
 Msg      = '{0}'
 WHERE Id = '{1}'
";
        }


        //-----------------------------------------------------------------------
        protected override string log_GetSQLInsert() {
            // {0} and {7} add extra column names and values. Each must begin with a comma, because
            // the fixed lists have none after MsgType and '{6}'. {4} and {5} are unquoted, for the
            // bigint Ticks and Lapse. DateTimeC always takes server time.
            return @"/****************************************************/
INSERT INTO z_Log
(
     Id             /* 1 */
    ,AppName        /* 2 */
    ,EventDate      /* 3 */
    ,Ticks          /* 4 */
    ,Lapse          /* 5 */
    ,MsgType        /* 6 */
 /*****************************/
     {0}            /* 7 */
 /*****************************/
    ,DateTimeC 
)
VALUES (
  '{1}'
 ,'{2}'
 ,'{3}'
 , {4} 
 , {5} 
 ,'{6}'
 /*****************************/
   {7} 
 /*****************************/
 ,GETDATE() 
)
";
        }

        //-----------------------------------------------------------------------
        public override string sec_GetsqlSELECT_zUserD() {
            // TOP 1 with ORDER BY cd DESC picks the newest row that matches either the user id or
            // d2. The LEFT JOIN keeps that row even with no Usuario match, leaving IdSecurityRole
            // and IdUsuario null. Both @IdU and @UID must be bound.
            return
                " SELECT TOP 1 UD.d1, UD.d2, U.IdSecurityRole, U.IdUsuario " +
                " FROM " + sydanoDefaults.sql_zUserD_Table + " AS UD "
                + " LEFT JOIN Usuario AS U ON (U.IdUsuario = UD.IdUsuario) "
                + " WHERE (UD.IdUsuario = @IdU) OR (UD.d2 = @UID)"
                + " ORDER BY UD.cd DESC";
        }

        //-----------------------------------------------------------------------------
        public override string sec_GetsqlUPDATE_zUserD() {
            // Parameters must be added under exactly these four names.
            return @"EXEC z_SaveUIDD @IdUsuario, @d1, @d2, @d3";
        }
    }
}
