using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using Brivivio.foundation;


namespace Brivivio.DAL
{
    /// <summary>
    /// Oracle dialect: NVL, SYSDATE, and parameters named with ":".
    /// </summary>
    public class TbaxDBConnOracle : TbaxDBConnection
    {
        // --------------------------------------------------
        #region ::: CONSTRUCTOR

        // Init some variables
        public TbaxDBConnOracle(string aConnStr) : base(aConnStr) {
			this.dbms = "Oracle";

			this.idServerParam = "server";
			this.idDBNameParam = "database";
			this.idUIDParam    = "uid";
			this.idPWDParam    = "pwd";

			this.dbmsSpecs.reservedWordAfterATableInSELECT = string.Empty;
			// Commands turn every "@" in the SQL text into ":", including any inside literals.
			// That lets SQL written with "@name" bind to these parameters.
			this.dbmsSpecs.paramPrefix = ":";
			this.dbmsSpecs.aliasSpecFlds = " AS ";
			this.dbmsSpecs.aliasSpecTbls = " ";
		}

		public override string GetSentenceIsNull(string aFieldName, string aDefaultVal = "0") {
			return "NVL(" + aFieldName + ", " + aDefaultVal + ")";
		}

		public override void copyDataFromTableToTable(string aSourceFields, string aSourceTable,
			string aSourcePKColFieldName, string aSourceWHERECondition, string aTargetFields,
			string aTargetTable, string aTargetPKColFieldName) {
			copyDataNumberingAfterTargetCount(aSourceFields, aSourceTable, aSourcePKColFieldName, aSourceWHERECondition, aTargetFields, aTargetTable, aTargetPKColFieldName);
		}

		public override string getFuncGETDATE() {
			return "SYSDATE";
		}

		public override int getTotalRowsOfTable(string aTableName) {
			string querySelect = " SELECT COUNT(*) FROM " + aTableName;
			return this.execScalar(querySelect);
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
			return new OracleConnection(this.connString);
		}

		public override DbConnection getDBConn() {
			// Connections whose name contains the log name always get their own OracleConnection
			// and bypass the session.
			if (!name.IsNullOrEmptyOrUndefined() && name.Contains(sydanoDefaults.cDbCxName4Log))
				return new OracleConnection(connString);

			return theSession?.getOneConnection() ?? getNativeDBConn();
		}

        protected override DbCommand createSpecificSQLCommand(CommandType aCmdType, string aSQL) {
            return new OracleCommand {
										CommandType = aCmdType,
										CommandText = aSQL.Replace("@", ":")
									};
		}
        
        protected override DbDataAdapter createAdapter(DbCommand aCmd) {
            return new OracleDataAdapter(aCmd as OracleCommand);
		}

		protected override string getSetDATEFORMATSentence() {
			return string.Empty;
		}

		// ----------------------------------------------------------------------------
		// PARAMETERS

		protected override DbParameter specificAddParam(DbCommand aCmd, string aName, string aType, int aSize, object aValue, ParameterDirection aParamDir ) {
            var cmd = aCmd as OracleCommand;
            var oracleCol = cmd.Parameters;

            // Oracle does not allow max length for varchar2
            if (aSize < -1)
                aSize = -1;

            // Any negative size ends up as 4000; -5 becomes -1, then 4000.
            if (aSize == -1)
                aSize = 4000;

            OracleParameter parameter;
            // The lookup and the Add both use the ":"-prefixed name, so a parameter is found again
            // on the next call.
            string nm = dbmsSpecs.paramPrefix + aName;

            // Si el parametro existe, puedo no crearlo de nuevo, para eso necesito validar size y actualizar si no coincide, type
            if (oracleCol.Contains(nm)) {
                parameter = oracleCol[nm];
                // Actualizar los valores
                OracleDbType aType2 = getOracleDbType(aType, aValue);
                if (parameter.OracleDbType != aType2)
                    parameter.OracleDbType = aType2;
                if (parameter.Size != aSize)
                    parameter.Size = aSize;
                if (parameter.Direction != aParamDir)
                    parameter.Direction = aParamDir;
            }
            else {
                parameter = oracleCol.Add(dbmsSpecs.paramPrefix + aName, getOracleDbType(aType, aValue), aSize);
                parameter.Direction  =  aParamDir;
                parameter.IsNullable =  true;
            }

            // Same null rule as MySQL, but a DateTime is passed as is, with no text conversion.
            if ((aValue != null) && (aValue.ToString() != "null"))
                parameter.Value = aValue;
            else
                parameter.Value = DBNull.Value;

            return parameter;
		}

        /// <summary>
        /// Copies Output and InputOutput values, except RefCursors, into a one-row table
        /// "BAXOUTPARAMS". Each column is named after its parameter, in parameter order. The table
        /// is added only when at least one column was created.
        /// </summary>
        protected override DataSet doProcessOutParams(TbaxDBCommandSpec cmd, DataSet ds) {
            List<object> parVal = new List<object>();
            
            bool addedOutPars = false;
            DataTable newTb = new DataTable {
                                                TableName = "BAXOUTPARAMS"
                                            };

            foreach (OracleParameter parameter in cmd.cmd.Parameters) {
                // Oracle's parameter direction according to https://docs.oracle.com/cloud/help/en/analytics-cloud/ACSDS/GUID-CEB7F02B-7C21-4E6D-A990-6FBE4968F3E8.htm#ACSDS-GUID-600A4D85-140F-436A-8F6A-C76E1A79687B
                if ((parameter.Direction == System.Data.ParameterDirection.InputOutput) || (parameter.Direction == ParameterDirection.Output)) {
                    if (parameter.OracleDbType != OracleDbType.RefCursor) {
                        // An output type missing from getTypeFromDbType, such as Blob, throws
                        // ArgumentOutOfRangeException.
                        DataColumn col = new DataColumn(parameter.ParameterName) { DataType = getTypeFromDbType(parameter.OracleDbType) };
                        newTb.Columns.Add(col);
                        addedOutPars = true;
                        parVal.Add(parameter.Value);
                    }
                }
            }
            newTb.Rows.Add(parVal.ToArray());

            if (addedOutPars)
                ds.Tables.Add(newTb);

            return ds;
        }

        private static Type getTypeFromDbType(OracleDbType aDbType) {
            switch (aDbType) {
                case OracleDbType.Char:                 return typeof(string);
                case OracleDbType.Varchar2:             return typeof(string);
                case OracleDbType.Byte:                 return typeof(byte);
                case OracleDbType.Long:                 return typeof(int);
                case OracleDbType.Date:                 return typeof(DateTime);
                case OracleDbType.TimeStamp:            return typeof(DateTime);
                case OracleDbType.Decimal:              return typeof(decimal);
                case OracleDbType.Double:               return typeof(double);
                case OracleDbType.Int16:                return typeof(short);
                case OracleDbType.Int32:                return typeof(int);
                case OracleDbType.Int64:                return typeof(long);
                case OracleDbType.Raw:                  return typeof(object);
                case OracleDbType.Single:               return typeof(float);
                case OracleDbType.Clob:                 return typeof(string);
                default: throw new ArgumentOutOfRangeException(nameof(aDbType));
            }
        }

        private static OracleDbType getOracleDbType(string aType, object aVal = null) {
			aType = aType.ToLower();

        	if (aType == "int")						return OracleDbType.Int32;
        	if (aType == "char")					return OracleDbType.Char;
			if (aType == "varchar")					return OracleDbType.Varchar2;
			// The value is trimmed and compared case-insensitively, so " ~RefCursor " matches.
			// With no value, the result is Varchar2.
			if (aType == "string")
                if (aVal != null && aVal.ToString().Trim().ToLower() == "~refcursor") 
                    return OracleDbType.RefCursor;
                else
                    return OracleDbType.Varchar2;
			if (aType == "datetime")				return OracleDbType.Date;
			// float, double and money all become Double. uniqueidentifier is sent as Varchar2
			// text.
			if (aType == "float")					return OracleDbType.Double;
			if (aType == "double")					return OracleDbType.Double;
			if (aType == "text")					return OracleDbType.Clob;
			if (aType == "bigint")					return OracleDbType.Int64;
			if (aType == "money")					return OracleDbType.Double;
			if (aType == "date")					return OracleDbType.Date;
			if (aType == "time")					return OracleDbType.Date;
			if (aType == "uniqueidentifier")		return OracleDbType.Varchar2;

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

DECLARE nCnt NUMBER;
BEGIN
SELECT count(*) into nCnt FROM user_tables where table_name = 'Z_LOG';
IF (nCnt = 0) THEN
   EXECUTE IMMEDIATE 	  'CREATE TABLE z_Log
	  (
	     Idz_Log      NUMBER NOT NULL
	    ,Id           varchar2(50)
	    ,AppName      varchar2(200)
	    ,EventDate    date
	    ,Ticks        NUMBER
	    ,Lapse        NUMBER
	    ,MsgType      varchar2(5)
	    ,IdSession    varchar2(50)
	    ,IdEventType  NUMBER
	    ,SessAccCount NUMBER
	    ,loginDate    varchar2(30)
	    ,ThreadId     varchar2(100)
	    ,ClientId     varchar2(200)
	    ,ReqOp        varchar2(100)
	    ,Origin       varchar2(3000)
	    ,OpParams     varchar2(3000)
	    ,UsID         varchar2(100)
	    ,IdUser       NUMBER
	    ,Role         varchar2(100)
	    ,IdRole       NUMBER
	    ,IdOpW        varchar2(100)
	    ,IdCls        varchar2(100)
	    ,IdAttr       varchar2(100)
	    ,OpW          varchar2(1000)
	    ,Cls          varchar2(1000)
	    ,Attr         varchar2(1000)
	    ,Msg          varchar2(4000)
	    ,MsgFull      CLOB
	    ,DateTimeC    date
	    
	    ,PRIMARY KEY (Idz_Log)
	  )';
   EXECUTE IMMEDIATE    'CREATE SEQUENCE z_LogSeq START WITH 1 INCREMENT BY 1';
   EXECUTE IMMEDIATE    'CREATE INDEX IdIdx ON Z_LOG(Id)';
END IF;
END;
" +
sydanoDefaults.OracleScriptSep + @"
   CREATE OR REPLACE TRIGGER z_LogTrgr 
          BEFORE INSERT ON z_Log 
          FOR EACH ROW 
   BEGIN 
     SELECT z_LogSeq.NEXTVAL 
     INTO   :new.Idz_Log 
     FROM dual; 
   END;
/***********************************************************************************/
" +
sydanoDefaults.OracleScriptSep + @"
";
		}

        protected override string log_GetSQLUpdateMsgsFull() {
			// Each Oracle statement ends with OracleScriptSep instead of a semicolon.
			return 
@"   UPDATE z_Log SET 
 MsgFull  = '{0}'
 WHERE Id = '{1}'" +
sydanoDefaults.OracleScriptSep + @"
";
		}

        protected override string log_GetSQLUpdateMsgs() {
			return 
@"   UPDATE z_Log SET 
 Msg      = '{0}'
 WHERE Id = '{1}'
" +
sydanoDefaults.OracleScriptSep + @"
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
 , {3}
 , {4} 
 , {5} 
 ,'{6}'
 /*****************************/
   {7} 
 /*****************************/
 ,SYSDATE 
)
" +
sydanoDefaults.OracleScriptSep + @"
";
		}
		#endregion

		// --------------------------------------------------
		#region ::: SECURITY METHODS

        public override string sec_GetsqlSELECT_zUserD() {
			return 
@" SELECT TOP 1 UD.d1, UD.d2, U.IdSecurityRole, U.IdUsuario " +
@" FROM " + sydanoDefaults.sql_zUserD_Table + " AS UD " +
@" LEFT JOIN Usuario AS U ON (U.IdUsuario = UD.IdUsuario) " +
@" WHERE (UD.IdUsuario = @IdU) OR (UD.d2 = @UID) ORDER BY UD.cd DESC";
		}

        public override string sec_GetsqlUPDATE_zUserD() {
			return @"EXEC z_SaveUIDD @IdUsuario, @d1, @d2, @d3";
		}

        protected override object getParameterValueFromNative(DbParameter aParam) {
            // OracleString values come back trimmed, so "ab   " is returned as "ab". Other values
            // are returned unchanged.
            return (aParam.Value is Oracle.ManagedDataAccess.Types.OracleString) 
                ? aParam.Value.ToString().Trim() 
                : aParam.Value;
        }
        #endregion
	
	}

}
