/*
 * Runs SQL text and stored procedures against an Oracle database through System.Data.OracleClient,
 * behind the TxpDBConnection interface. Each public operation calls Open before touching the
 * database and Close in a finally block, so a failure never skips the Close. One-shot calls such
 * as ExecSQL(string), LoadDataSet and FillDataSetWithSQL build their own command. Stored
 * procedures and parameterised text use the shared SQLCmd in a fixed order: PrepareSPToExecute or
 * PrepareSQLToExecute, then AddParam/AddOutParam, then ExecSP or ExecSQL(), and finally
 * GetParamValue. Provider errors are re-thrown with the SQL text added to the message.
 */
using System;
using System.Text.RegularExpressions;

using System.Data;
using System.Data.OracleClient;

using Brivivio.Foundation;
using Brivivio.BusinessMetaObjects;


namespace Brivivio.DAL
{
	public class TxpDBConnOracle : TxpDBConnection
	{
		/// <summary>
		/// The single connection that every command in this class runs on; the ConnectionString
		/// setter creates it.
		/// </summary>
		protected OracleConnection DBConn;
		/// <summary>
		/// The command shared across calls; each CreateOracleCommand call replaces it, dropping any
		/// parameters added to the previous one.
		/// </summary>
		protected OracleCommand SQLCmd;
		/// <summary>
		/// Transaction started by BeginTran and ended by Commit or Rollback.
		/// </summary>
		protected OracleTransaction SQLTran;
		protected OracleDataReader SQLDR = null;
		/// <summary>
		/// When not empty, GetExceptionMsg appends this text to every error message it builds.
		/// </summary>
		protected string SQLForDataReader = String.Empty;

		public TxpDBConnOracle(string aConnStr): base(aConnStr)
		{
			// Sets the DBMS name that the base class exposes.
			this.DBMS = "Oracle";
		}

        public override string ConnectionString
        {
        	get { return _ConnString; }
            set
            {
                _ConnString = value;
                // Removes each "database=...;" and "application name=...;" pair, ignoring case, up
                // to the first semicolon; "User Id=u;Database=x;Password=p;" becomes "User
                // Id=u;Password=p;". A pair at the end with no closing semicolon is kept.
                _ConnString = Regex.Replace(_ConnString, @"(database=.+?;|application name=.+?;)", string.Empty, RegexOptions.IgnoreCase);
                if(DBConn == null)
                {
                    DBConn = new OracleConnection(_ConnString);
                } else {
                    DBConn.ConnectionString = _ConnString;
                }
            }
        }
		
		public override Object DBConnectionObj 
		{
			get { return this.DBConn; }
		}

		/// <summary>
		/// String.Format puts the trimmed name into a {0} placeholder in the stored connection
		/// string; with no placeholder the string is reused unchanged.
		/// </summary>
		public override void SetWorkDatabaseName(string DBName)
		{
			DBName = DBName.Trim();
			// The connection is closed first so the new connection string can be assigned.
			if (DBConn.State == ConnectionState.Open)
				DBConn.Close();

			DBConn.ConnectionString = string.Format(_ConnString, DBName);
		}
		
		/// <summary>
		/// Builds the message text for the wrapping exceptions thrown by the execute and load
		/// methods.
		/// </summary>
		private string GetExceptionMsg(Exception aE, string aSQL)
		{
			string Result = "Error on exec: \n" + aSQL + "\nMessage: " + aE.Message;
			if (SQLForDataReader.Length > 0)
				Result = Result + "\n\nSQL for DataReader: \n\n" + SQLForDataReader;
			return Result;
		}

		
		/// <summary>
		/// Each LoadDataSet overload ends in the four-argument one; a null logger means retries are
		/// not logged.
		/// </summary>
		public override DataSet LoadDataSet(string aSQL)
		{
			return this.LoadDataSet( aSQL, null);
		}
		
		public override void LoadDataSet(DataSet aDataSet, string aSQL)
		{
			this.LoadDataSet( aDataSet, aSQL, null);
		}

		public override DataSet LoadDataSet(string aSQL, TxpAppLogger aAppLogger)
		{
			DataSet Result = new DataSet();
			this.LoadDataSet(Result, aSQL, aAppLogger);
			return Result;
		}
		
		public override void LoadDataSet(DataSet aDataSet, string aSQL, TxpAppLogger aAppLogger)
		{
			OracleCommand Cmd = new OracleCommand(aSQL);
			Cmd.Connection = DBConn;
			OracleDataAdapter DA = new OracleDataAdapter(Cmd);
			
			Open();
			try
			{
				// Fill is retried only while its error message contains the open-DataReader text;
				// any other error is wrapped and thrown. No counter limits the retries.
				while (true)
				{
					try
					{
						DA.Fill(aDataSet);
						break;
					}
					catch (Exception Ex)
					{
						// Hack to handle a very rare falure on datareader on loadDataset
						if (Ex.Message.IndexOf("open DataReader associated with this") == -1)
							throw new Exception(GetExceptionMsg(Ex, aSQL), Ex);
						else
						{
							if (aAppLogger != null)
								aAppLogger.LogInfo("DataReader Error, trying again. Excep:" + Ex.Message);
						}
					}
				}
			}
			finally
			{
				// Runs whether Fill succeeds or throws, so each Open here has a matching Close.
				Close();
			}
		}

		public override TxpSQLBuilder GetSQLBuilder(string aSessionID)
		{
			return new TxpSQLBuilderOracle(null, aSessionID);
		}

		private void CreateOracleCommand(CommandType aCmdType, string aSQL)
		{
			// A fresh command replaces SQLCmd, so parameters must be added after this call, not
			// before.
			this.SQLCmd = new OracleCommand();
			this.SQLCmd.Connection = DBConn;
			this.SQLCmd.CommandType = aCmdType;
			this.SQLCmd.CommandText = aSQL;
		}
		
		public override int ExecSQL(string aSQL)
		{
			// Uses a default timeout of 60 seconds.
			return this.ExecSQL(aSQL, 60);
		}
		
		public override int ExecSQL(string aSQL, int aTimeoutInSeconds)
		{
			// Blank or whitespace-only SQL returns -1 and never opens the connection.
			if (aSQL.Trim().Length == 0)
				return -1;
			
			int Result;
			OracleCommand Cmd = new OracleCommand();
			try
			{
				Cmd.Connection = DBConn;
				Cmd.CommandType = CommandType.Text;
				Cmd.CommandText = aSQL;
				Cmd.CommandTimeout = aTimeoutInSeconds;
				
				Open();
				try
				{
					// Returns the row count reported by ExecuteNonQuery; the exception wrapping
					// below adds the SQL to the error.
					Result = Cmd.ExecuteNonQuery();
				}
				catch(Exception E)
				{
					throw new Exception(GetExceptionMsg(E, aSQL), E);
				}
			}
			finally
			{
				Close();
			}
			return Result;
		}
		
		/// <summary>
		/// Runs the command built by PrepareSQLToExecute or PrepareSPToExecute, including any
		/// parameters added to it.
		/// </summary>
		public override int ExecSQL()
		{
			Open();
			try
			{
				try
				{
					if (!this.SQLCmd.CommandText.StartsWith("SET DATEFORMAT YMD"))
						this.ExecSQL("");
					return this.SQLCmd.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					throw new Exception(GetExceptionMsg(e, SQLCmd.CommandText), e);
				}
			}
			finally
			{
				Close();
			}
		}

		public override int ExecScalar(string aSQL)
		{
			Open();
			Object Result;
			try
			{
				// This replaces SQLCmd, so any prepared command and its parameters are lost after
				// ExecScalar.
				this.CreateOracleCommand(CommandType.Text, aSQL);
				try
				{
					Result = this.SQLCmd.ExecuteScalar();
				}
				catch (Exception e)
				{
					throw new Exception(GetExceptionMsg(e, aSQL), e);
				}
			}
			finally
			{
				Close();
			}

			// A NULL value or an empty result gives 0. Any other value goes through int.Parse of
			// its text, so "42" gives 42 and "4.5" throws FormatException.
			if ((Result == System.DBNull.Value) || (Result == null))
				return 0;
			else
				return int.Parse(Result.ToString());
		}

		public override int ExecSP()
		{
			return this.ExecSP(null);
		}
		
		/// <summary>
		/// Runs SQLCmd, which PrepareSPToExecute must have set up. A failure is retried in the same
		/// way as in LoadDataSet.
		/// </summary>
		public override int ExecSP(TxpAppLogger aAppLogger)
		{
			int Result;

			Open();
			try
			{
				while (true)
				{
					try
					{
						Result = this.SQLCmd.ExecuteNonQuery();
						break;
					}
					catch (Exception Ex)
					{
						// Hack to handle a very rare falure on datareader on loadDataset
						if (Ex.Message.IndexOf("open DataReader associated with this") == -1)
							throw new Exception(GetExceptionMsg(Ex, SQLCmd.CommandText), Ex);
						else
						{
							if (aAppLogger != null)
								aAppLogger.LogInfo("DataReader Error, trying again. Excep:" + Ex.Message);
						}
					}
				}
			} 
			finally 
			{
				Close();
			}
			return Result;
		}

		public override void PrepareSPToExecute(string aSPName)
		{
			CreateOracleCommand(CommandType.StoredProcedure, aSPName);
		}

		public override void PrepareSQLToExecute(string aSQL)
		{
			CreateOracleCommand(CommandType.Text, aSQL);
		}
		
		/// <summary>
		/// Changes only the text and keeps the parameters. SQLCmd must already exist from a Prepare
		/// call.
		/// </summary>
		public override void SetSQLText(string aSQL)
		{
			this.SQLCmd.CommandText = aSQL;
		}
	
		/// <summary>
		/// The match ignores case. "double" maps to Float, "string" to VarChar, and "date" and
		/// "time" to DateTime. Unknown names such as "nvarchar" fall back to Int, which
		/// GetOracleType turns into Number.
		/// </summary>
		private SqlDbType GetSqlDbType(string aType)
		{
			aType = aType.ToLower();
			if (aType == "int")
				return SqlDbType.Int;
			if (aType == "char")
				return SqlDbType.Char;
			if (aType == "varchar")
				return SqlDbType.VarChar;
			if (aType == "string")
				return SqlDbType.VarChar;
			if (aType == "datetime")
				return SqlDbType.DateTime;
			if (aType == "float")
				return SqlDbType.Float;
			if (aType == "double")
				return SqlDbType.Float;			
			if (aType == "text")
				return SqlDbType.Text;
			if (aType == "bigint")
				return SqlDbType.BigInt;
			if (aType == "money")
				return SqlDbType.Money;
			if (aType == "date")
				return SqlDbType.DateTime;
			if (aType == "time")
				return SqlDbType.DateTime;
			return SqlDbType.Int;
		}

		public override void AddParam(string aName, string aType, int aSize, object aValue)
		{
			OracleParameter Param;
			// The type goes through two steps: a type name becomes an SqlDbType, which becomes an
			// OracleType.
			Param = SQLCmd.Parameters.Add(aName, GetOracleType(GetSqlDbType(aType)), aSize);
			Param.Direction = ParameterDirection.Input;
			Param.IsNullable = true;
			// A null value, or one whose text is exactly "null" (case-sensitive), leaves Value
			// unset.
			if (aValue != null && aValue.ToString() != "null")
			{
				if (aValue is DateTime) 
				{
					// A DateTime is sent as VarChar text of size 30, in the form yyyy-MM-dd
					// HH:mm:ss, instead of as an Oracle date.
					Param.OracleType = OracleType.VarChar;
					Param.Size = 30;
					Param.Value = ((DateTime)aValue).ToString("yyyy-MM-dd HH:mm:ss");
				} 
				else 
					Param.Value = aValue;
			}
		}

		/// <summary>
		/// Int, BigInt, Money and any type not listed all map to Number; Text maps to Clob.
		/// </summary>
		private OracleType GetOracleType(SqlDbType aType)
		{
			switch (aType)
			{
				case SqlDbType.Int:
					return OracleType.Number;
				case SqlDbType.Char:
					return OracleType.Char;
				case SqlDbType.VarChar:
					return OracleType.VarChar;
				case SqlDbType.DateTime:
					return OracleType.DateTime;
				case SqlDbType.Float:
					return OracleType.Float;
				case SqlDbType.Text:
					return OracleType.Clob;
				case SqlDbType.BigInt:
					return OracleType.Number;
				case SqlDbType.Money:
					return OracleType.Number;
				default:
					return OracleType.Number;
			}
		}
		
		public override void AddParam(string aName, string aType, object aValue)
		{
			AddParam(aName, aType, 0, aValue);
		}

		public override void AddOutParam(string aName, string aType, int aSize)
		{
			AddOutParam(aName, aType, aSize, null);
		}
		
		public override void AddOutParam(string aName, string aType)
		{
			AddOutParam(aName, aType, 0);
		}

		public override void AddOutParam(string aName, string aType, object aValue)
		{
			AddOutParam(aName, aType, 0, aValue);
		}

		public override void AddParam(TxpAttribute aAttr)
		{
			this.AddParam(aAttr.FieldName, aAttr.DBTypeAsStr, aAttr.Size, aAttr.GetValue4Insert());
		}

		public override void AddOutParam(TxpAttribute aAttr)
		{
			this.AddOutParam(aAttr.FieldName, aAttr.DBTypeAsStr, aAttr.Size);
		}

		public override void AddOutParam(string aName, string aType, int aSize, object aValue)
		{
			OracleParameter Param;
			Param = SQLCmd.Parameters.Add(aName, GetOracleType(GetSqlDbType(aType)), aSize);
			Param.Direction = ParameterDirection.Output;
			// Unlike AddParam, this test ignores case, so "NULL" and "Null" also set Value to
			// null.
			if (aValue != null && aValue.ToString().ToLower() == "null")
				Param.Value = null;
			else
				Param.Value = aValue;
		}
		
		public override object GetParamValue(string aName)
		{
			// IndexOf returns -1 for an unknown name, so the method returns null and does not
			// throw.
			int P = SQLCmd.Parameters.IndexOf(aName);
			if (P > -1)
			{
				OracleParameter Param = SQLCmd.Parameters[P];
				if (Param.Value is string)
					return Param.Value.ToString().Trim(); // Remove memo char padding
				else
					return Param.Value;
			}
			return null;
		}
		
		/// <summary>
		/// With one column, it returns the first cell, or "" when there are no rows. With several
		/// columns, it returns the first row as an array, or null when there are no rows.
		/// </summary>
		public override object GetSingleSELECTResult(string aSQL)
		{
			Open();
			try
			{
				DataSet DS = this.LoadDataSet(aSQL);
				// Only the first result table is read, and at most its first row.
				if (DS.Tables[0].Columns.Count == 1)
				{
					if (DS.Tables[0].Rows.Count == 0)
						return "";
					else
						return DS.Tables[0].Rows[0][0];
				}
				else 
				{
					if (DS.Tables[0].Rows.Count == 0)
						return null;
					object [] Result = new object[DS.Tables[0].Columns.Count];
					for (int I = 0; I < DS.Tables[0].Columns.Count; I++) 
						Result[I] = DS.Tables[0].Rows[0][I];
					return Result;
				}
			}
			finally
			{
				Close();
			}
		}
		
		/// <summary>
		/// Oracle has no statement that begins a transaction: it is started on the connection.
		/// Each call opens and closes the connection again around it.
		/// </summary>
		public override void BeginTran()
		{
			try
			{
				this.Open();
				// SQLTran is shared state: Commit and Rollback use it, so BeginTran must run
				// first.
				SQLTran = DBConn.BeginTransaction();
			}
			finally
			{
				Close();
			}
		}
		
		public override void Commit()
		{
			try
			{
				this.Open();
				SQLTran.Commit();
			}
			finally
			{
				Close();
			}
		}

		public override void Rollback()
		{
			try
			{
				this.Open();
				SQLTran.Rollback();
			}
			finally
			{
				Close();
			}
		}
		
		public override void FillDataSetWithSQL(DataSet aDataSet, string aTableName, string aSQL)
		{
			OracleDataAdapter DA = new OracleDataAdapter();
			// The adapter names its first result table "Table"; this mapping renames it to
			// aTableName. A second result set would keep the name "Table1".
			DA.TableMappings.Add("Table", aTableName);
			
			Open();
			try
			{
				OracleCommand Cmd = new OracleCommand(aSQL, this.DBConnectionObj as OracleConnection);
				Cmd.CommandType = CommandType.Text;
				DA.SelectCommand = Cmd;
				DA.Fill(aDataSet) ;
			}
			finally
			{
				Close();
			}
		}
		
		public override void SetRelationInDataSet(DataSet aDataSet, string aTableNameParent, string aTableNameDetail, string [] aKeyNames) 
		{
			// aKeyNames[0] lists the parent columns and aKeyNames[1] the detail columns, each
			// separated by semicolons. The two lists are paired by position, so they must have the
			// same length.
			string [] PKNames = aKeyNames[0].Split(';');
			string [] DetPKNames = aKeyNames[1].Split(';');

			DataColumn [] PKColumns = new DataColumn[PKNames.Length];
			DataColumn [] DetPKColumns = new DataColumn[DetPKNames.Length];
			for (int I = 0; I < PKNames.Length; I++)
				PKColumns[I] = aDataSet.Tables[aTableNameParent].Columns[PKNames[I]];
			for (int I = 0; I < DetPKNames.Length; I++)
				DetPKColumns[I] = aDataSet.Tables[aTableNameDetail].Columns[DetPKNames[I]];
			// The relation is named parent + "2" + detail, for example "Order2Line". Adding a
			// second relation with the same name makes Relations.Add throw.
			DataRelation DR = new DataRelation(aTableNameParent + "2" + aTableNameDetail, PKColumns, DetPKColumns);
			aDataSet.Relations.Add(DR);
		}
	}
}
