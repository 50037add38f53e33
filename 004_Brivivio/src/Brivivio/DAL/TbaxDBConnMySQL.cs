using System;
using System.Drawing;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using MySql.Data.Types;
using MySql.Data.MySqlClient;
using Brivivio.foundation;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brivivio.DAL
{
	/// <summary>
	/// MySQL dialect: IFNULL, NOW(), LIMIT, and parameters named with "@".
	/// </summary>
	public class TbaxDBConnMySQL : TbaxDBConnection {
		// --------------------------------------------------
		#region ::: CONSTRUCTOR

		// Init some variables
		public TbaxDBConnMySQL(string aConnStr) : base(aConnStr) {
			this.dbms = "MySQL";
			this.idServerParam = "server";
			this.idDBNameParam = "database";
			this.idUIDParam    = "uid";
			this.idPWDParam    = "pwd";

			this.dbmsSpecs.reservedWordAfterATableInSELECT = string.Empty;
			this.dbmsSpecs.paramPrefix = "a";
			// In linux mode no matter is the dbname sensitive to case or not, so, dbname should be always lowcase

			this.connString = Regex.Replace(this.connString, @"Database=(.*?);", m => "Database=" + m.Groups[1].Value.ToLower() + ";");
		}

        public override string GetSentenceIsNull(string aFieldName, string aDefaultVal = "0") {
			return "IFNULL(" + aFieldName + ", " + aDefaultVal + ")";
        }

        public override int getTotalRowsOfTable(string aTableName) {
			string querySelect = " SELECT COUNT(*) FROM " + aTableName;
			return this.execScalar(querySelect);
		}

        public override void copyDataFromTableToTable(string aSourceFields, string aSourceTable,
            string aSourcePKColFieldName, string aSourceWHERECondition, string aTargetFields,
            string aTargetTable, string aTargetPKColFieldName) {
            copyDataNumberingAfterTargetCount(aSourceFields, aSourceTable, aSourcePKColFieldName, aSourceWHERECondition, aTargetFields, aTargetTable, aTargetPKColFieldName);
        }

        public override string getFuncGETDATE() {
			return "NOW()";

		}

		#endregion

		// --------------------------------------------------
		#region ::: DB_SPECIFIC METHODS

		/// <summary>
		/// This function is the central point of creation of connections. We can change this method only
		/// without changing anything else, to implement the data base management against MySQL or other.
		/// 
		/// 2013-07-31
		/// 
		///	   We are going to use a Session's concept, then, the connection is created only one time and it 
		///    should not be disposed. When the conneciton is released, it should be back and used by next
		///    call.
		///    
		///    This method get the one of this.theSession and if it is null, it call the abstract one
		///    
		/// If overrid, check method TbaxDBConnection.GetDBConn
		/// </summary>
        protected override DbConnection getNativeDBConn() {
			return new MySqlConnection(this.connString);
        }

        public override DbConnection getDBConn()
        {
			// A session connection is preferred. Without a session, every call opens a new
			// MySqlConnection.
			return this.theSession?.getOneConnection() ?? this.getNativeDBConn();
        }

		
        protected override DbCommand createSpecificSQLCommand(CommandType aCmdType, string aSQL) {
            return new MySqlCommand {
										CommandType = aCmdType,
										CommandText = aSQL
									};
		}
        
        protected override DbDataAdapter createAdapter(DbCommand aCmd) {
            return new MySqlDataAdapter(aCmd as MySqlCommand);
		}

		// Returns any special configuration for connections, for example, configure 
		// special configurations at session level
		protected override string getSetDATEFORMATSentence() {
        	return string.Empty;
        }

		// ----------------------------------------------------------------------------
		// PARAMETERS

		protected override DbParameter specificAddParam(DbCommand aCmd, string aName, string aType, int aSize, object aValue, ParameterDirection aParamDir ) {
            MySqlParameterCollection mySQLCol = (aCmd as MySqlCommand).Parameters;            
            
            MySqlParameter parameter;
            
            // Si el parametro existe, puedo no crearlo de nuevo, para eso necesito validar size y actualizar si no coincide, type
            if (mySQLCol.Contains("@" + aName)) {
                parameter = mySQLCol["@" + aName];
                // Actualizar los valores
                MySqlDbType aType2 = getMySqlDbType(aType);
                if (parameter.MySqlDbType != aType2)
                    parameter.MySqlDbType = aType2;
                if (parameter.Size != aSize)
                    parameter.Size = aSize;
                if (parameter.Direction != aParamDir)
                    parameter.Direction = aParamDir;
            }
            else {
                parameter = mySQLCol.Add("@" + aName, getMySqlDbType(aType), aSize);
                parameter.Direction  =  aParamDir;
                parameter.IsNullable =  true;
            }

            // Both null and any value whose ToString() is exactly "null" become DBNull. "NULL" in
            // capitals is passed through.
            if ((aValue != null) && (aValue.ToString() != "null")) {
                if (aValue is DateTime) {
                    parameter.DbType = (DbType)MySqlDbType.VarChar;
                    // "yyyy-MM-dd HH:mm:ss" is always 19 characters. Fractional seconds are
                    // dropped.
                    parameter.Size = 19;
                    parameter.Value = ((DateTime)aValue).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else  {
                    parameter.Value = aValue;
                }
            }
            else
                parameter.Value = DBNull.Value;
            
            return parameter;
		}
		
		/// <summary>
		/// Type names are matched case-insensitively. date, time and datetime all map to DateTime,
		/// and money maps to Decimal. Unknown names throw TbaxException.
		/// </summary>
		private static MySqlDbType getMySqlDbType(string aType) {
			aType = aType.ToLower();

        	if (aType == "int")						return MySqlDbType.Int32;
        	if (aType == "char")					return MySqlDbType.String;
			if (aType == "varchar")					return MySqlDbType.VarChar;
			if (aType == "string")					return MySqlDbType.VarChar;
			if (aType == "datetime")				return MySqlDbType.DateTime;
			if (aType == "float")					return MySqlDbType.Float;
			if (aType == "double")					return MySqlDbType.Double;
			if (aType == "text")					return MySqlDbType.Text;
			if (aType == "bigint")					return MySqlDbType.Int64;
			if (aType == "money")					return MySqlDbType.Decimal;
			if (aType == "date")					return MySqlDbType.DateTime;
			if (aType == "time")					return MySqlDbType.DateTime;
			if (aType == "uniqueidentifier")		return MySqlDbType.Guid;

			throw new TbaxException(sydanoDefaults.errNoDBTypeForDescription, aType);
		}

		#endregion

		// --------------------------------------------------
		#region ::: LOG METHODS

        public override string log_GetSQLPrevCommands() {
			return string.Empty;
		}

        public override string log_GetetSQL2CreateTable() {
			return 
@"/***********************************************************************************/
/* Prepare DB objects for LOGs */
	CREATE TABLE IF NOT EXISTS z_Log
	(
	   Idz_Log int NOT NULL AUTO_INCREMENT
	  ,Id           varchar(50)
	  ,AppName      varchar(200)
	  ,EventDate    datetime
	  ,Ticks        bigint
	  ,Lapse        bigint
	  ,MsgType      char(5)
	  ,IdSession    char(50)
	  ,IdEventType  varchar(10)
	  ,SessAccCount varchar(10)
	  ,loginDate    varchar(30)
	  ,ThreadId     varchar(100)
	  ,ClientId     char(200)
	  ,ReqOp        varchar(100)
	  ,Origin       varchar(3000)
	  ,OpParams     varchar(3000)
	  ,UID          varchar(100)
	  ,IdUser       varchar(10)
	  ,Role         varchar(100)
	  ,IdRole       varchar(10)
	  ,IdOpW        varchar(100)
	  ,IdCls        varchar(100)
	  ,IdAttr       varchar(100)
	  ,OpW          varchar(1000)
	  ,Cls          varchar(1000)
	  ,Attr         varchar(1000)
	  ,Msg          varchar(4000)
	  ,MsgFull      TEXT  
	  ,DateTimeC    datetime
	  
	  ,PRIMARY KEY (Idz_Log)
	);
/***********************************************************************************/
";
        }

        protected override string log_GetSQLUpdateMsgsFull() {
			return 
@"   UPDATE z_Log SET 
 MsgFull  = '{0}'
 WHERE Id = '{1}';
";
		}

        protected override string log_GetSQLUpdateMsgs() {
			return 
@"   UPDATE z_Log SET 
 Msg      = '{0}'
 WHERE Id = '{1}';
";
		}

        protected override string log_GetSQLInsert() {
			return 
@"/****************************************************/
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
 ,NOW() 
);
";
		}

		#endregion
			
		// --------------------------------------------------
		#region ::: SECURITY METHODS

        public override string sec_GetsqlSELECT_zUserD() {
			return 
@" SELECT UD.d1, UD.d2, U.IdSecurityRole, U.IdUsuario " +
@" FROM " + sydanoDefaults.sql_zUserD_Table + " AS UD " +
@" LEFT JOIN Usuario AS U ON (U.IdUsuario = UD.IdUsuario) " +
@" WHERE (UD.IdUsuario = @IdU) OR (UD.d2 = @UID) ORDER BY UD.cd DESC LIMIT 1;";
		}

        public override string sec_GetsqlUPDATE_zUserD() {
			return @"CALL z_SaveUIDD (@IdUsuario, @d1, @d2, @d3);";
        }
		#endregion

	}

}
