/*
 * Runs SQL text, stored procedures and dataset fills through System.Data.Odbc as the ODBC
 * implementation of TxpDBConnection. A single OdbcConnection, created or updated by the
 * ConnectionString setter, is shared by the executing methods, and each of them calls Open before
 * its work and Close in a finally block. Parameterised calls use the SQLCmd field as shared state
 * in a fixed order: PrepareSPToExecute or PrepareSQLToExecute builds it, AddParam and AddOutParam
 * attach parameters, ExecSP or ExecSQL() runs it, and GetParamValue reads results afterwards.
 * LoadDataSet, ExecSQL, ExecScalar and ExecSP rethrow driver errors as a new Exception whose
 * message carries the failing SQL, with the original kept as inner exception.
 */
using System;

using System.Data;
using System.Data.Odbc;

using Brivivio.Foundation;
using Brivivio.BusinessMetaObjects;


namespace Brivivio.DAL
{
	public class TxpDBConnODBC : TxpDBConnection
	{
		/// <summary>
		/// Null until the ConnectionString setter creates it; all commands built here are bound to
		/// this one connection.
		/// </summary>
		protected OdbcConnection DBConn;
		/// <summary>
		/// Holds the command prepared last. ExecScalar also rebuilds it through CreateOdbcCommand,
		/// which discards a command that is still being prepared, along with its parameters.
		/// </summary>
		protected OdbcCommand SQLCmd;
		protected OdbcDataReader SQLDR = null;
		/// <summary>
		/// When non-empty, GetExceptionMsg appends this text to every wrapped error message.
		/// </summary>
		protected string SQLForDataReader = String.Empty;

		public TxpDBConnODBC(string aConnStr): base(aConnStr)
		{
			this.DBMS = "ODBC";
		}

        public override string ConnectionString
        {
        	get { return _ConnString; }
            // The first assignment creates the connection. Later assignments retarget that same
            // object, so a reference obtained from DBConnectionObj still points at the live
            // connection.
            set
            {
                _ConnString = value;
                if(DBConn == null)
                {
                    DBConn = new OdbcConnection(_ConnString);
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
		/// _ConnString acts as a format template with a {0} placeholder that receives the trimmed
		/// name, so "Database={0};" with " Sales " gives "Database=Sales;". The stored template is
		/// kept, so the method can be called again with another name. The connection is closed
		/// first because ADO.NET rejects a ConnectionString change while the connection is open.
		/// </summary>
		public override void SetWorkDatabaseName(string DBName)
		{
			DBName = DBName.Trim();
			if (DBConn.State == ConnectionState.Open)
				DBConn.Close();

			DBConn.ConnectionString = string.Format(_ConnString, DBName);
		}
		
		/// <summary>
		/// Builds the wrapped message: the SQL text, then the driver message, then SQLForDataReader
		/// when it holds text.
		/// </summary>
		private string GetExceptionMsg(Exception aE, string aSQL)
		{
			string Result = "Error on exec: \n" + aSQL + "\nMessage: " + aE.Message;
			if (SQLForDataReader.Length > 0)
				Result = Result + "\n\nSQL for DataReader: \n\n" + SQLForDataReader;
			return Result;
		}

		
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
		
		/// <summary>
		/// The three shorter overloads all end here, passing a null logger or a new DataSet. The
		/// adapter gives added tables its default names, starting with "Table".
		/// </summary>
		public override void LoadDataSet(DataSet aDataSet, string aSQL, TxpAppLogger aAppLogger)
		{
			OdbcCommand Cmd = new OdbcCommand(aSQL);
			Cmd.Connection = DBConn;
			OdbcDataAdapter DA = new OdbcDataAdapter(Cmd);
			
			Open();
			try
			{
				// Fill is repeated only when the error message contains "open DataReader
				// associated with this". That case is logged when a logger is given and then tried
				// again. Any other error leaves the loop as a wrapped exception.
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
				Close();
			}
		}

		/// <summary>
		/// Hands back a TxpSQLBuilderSQLServer with null as its first argument and the session ID
		/// passed through.
		/// </summary>
		public override TxpSQLBuilder GetSQLBuilder(string aSessionID)
		{
			return new TxpSQLBuilderSQLServer(null, aSessionID);
		}

		/// <summary>
		/// Replaces SQLCmd with a new command bound to DBConn, so parameters added to the previous
		/// command are dropped.
		/// </summary>
		private void CreateOdbcCommand(CommandType aCmdType, string aSQL)
		{
			this.SQLCmd = new OdbcCommand();
			this.SQLCmd.Connection = DBConn;
			this.SQLCmd.CommandType = aCmdType;
			this.SQLCmd.CommandText = aSQL;
		}
		
		public override int ExecSQL(string aSQL)
		{
			return this.ExecSQL(aSQL, 60);
		}
		
		/// <summary>
		/// Runs one statement on a separate command, leaving SQLCmd and its parameters untouched.
		/// Empty or whitespace-only SQL returns -1 without opening the connection. The one-argument
		/// overload passes a 60-second timeout.
		/// </summary>
		public override int ExecSQL(string aSQL, int aTimeoutInSeconds)
		{
			if (aSQL.Trim().Length == 0)
				return -1;
			
			int Result;
			OdbcCommand Cmd = new OdbcCommand();
			try
			{
				Cmd.Connection = DBConn;
				Cmd.CommandType = CommandType.Text;
				Cmd.CommandText = aSQL;
				Cmd.CommandTimeout = aTimeoutInSeconds;
				
				Open();
				try
				{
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
		/// Runs the command built by PrepareSQLToExecute or PrepareSPToExecute, with any parameters
		/// added since, and returns ExecuteNonQuery's value.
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

		/// <summary>
		/// Converts the first cell of the result to int: null or DBNull give 0, and anything else
		/// is parsed from its text. So 42 or "42" give 42, while "3.5" makes int.Parse throw a
		/// FormatException after the connection is already closed.
		/// </summary>
		public override int ExecScalar(string aSQL)
		{
			Open();
			Object Result;
			try
			{
				this.CreateOdbcCommand(CommandType.Text, aSQL);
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
		/// Executes the prepared SQLCmd under the same retry rule as LoadDataSet; output values are
		/// then read through GetParamValue.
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
			CreateOdbcCommand(CommandType.StoredProcedure, aSPName);
		}

		public override void PrepareSQLToExecute(string aSQL)
		{
			CreateOdbcCommand(CommandType.Text, aSQL);
		}
		
		/// <summary>
		/// Changes only the text of the prepared command; its command type and parameters are kept.
		/// </summary>
		public override void SetSQLText(string aSQL)
		{
			this.SQLCmd.CommandText = aSQL;
		}
	
		/// <summary>
		/// Matches the type name case-insensitively to an intermediate SqlDbType, which GetOdbcType
		/// then converts. "float" and "double" both give Float, and "date", "time" and "datetime"
		/// all give DateTime. Any unlisted name, such as "bit", falls back to Int.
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

		/// <summary>
		/// The type goes through two mappings, for example "Money" → SqlDbType.Money →
		/// OdbcType.Decimal. A null value, or one whose text is exactly "null" (case-sensitive),
		/// leaves Value unset. A DateTime overrides the mapped type and is sent as 30-character
		/// VarChar text in yyyy-MM-dd HH:mm:ss form.
		/// </summary>
		public override void AddParam(string aName, string aType, int aSize, object aValue)
		{
			OdbcParameter Param;
			Param = SQLCmd.Parameters.Add(aName, GetOdbcType(GetSqlDbType(aType)), aSize);
			if (aValue != null && aValue.ToString() != "null")
            {
                if (aValue is DateTime)
                {
                    Param.OdbcType = System.Data.Odbc.OdbcType.VarChar;
                    Param.Size = 30;
                    Param.Value = ((DateTime)aValue).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                    Param.Value = aValue;
            }
		}

		/// <summary>
		/// Float becomes Double and Money becomes Decimal; the default branch maps anything else to
		/// Int.
		/// </summary>
		private OdbcType GetOdbcType(SqlDbType aType)
		{
			switch (aType)
			{
				case SqlDbType.Int:
					return OdbcType.Int;
				case SqlDbType.Char:
					return OdbcType.Char;
				case SqlDbType.VarChar:
					return OdbcType.VarChar;
				case SqlDbType.DateTime:
					return OdbcType.DateTime;
				case SqlDbType.Float:
					return OdbcType.Double;
				case SqlDbType.Text:
					return OdbcType.Text;
				case SqlDbType.BigInt:
					return OdbcType.BigInt;
				case SqlDbType.Money:
					return OdbcType.Decimal;
				default:
					return OdbcType.Int;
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

		/// <summary>
		/// Passes the attribute's insert value through the null and DateTime handling of the
		/// four-argument overload.
		/// </summary>
		public override void AddParam(TxpAttribute aAttr)
		{
			this.AddParam(aAttr.FieldName, aAttr.DBTypeAsStr, aAttr.Size, aAttr.GetValue4Insert());
		}

		public override void AddOutParam(TxpAttribute aAttr)
		{
			this.AddOutParam(aAttr.FieldName, aAttr.DBTypeAsStr, aAttr.Size);
		}

		/// <summary>
		/// InputOutput direction means the value given here is also sent to the procedure. Here the
		/// "null" test ignores case, unlike AddParam, and sets Value to null. The shorter overloads
		/// arrive here with size 0 and/or a null value.
		/// </summary>
		public override void AddOutParam(string aName, string aType, int aSize, object aValue)
		{
			OdbcParameter Param;
			Param = SQLCmd.Parameters.Add(aName, GetOdbcType(GetSqlDbType(aType)), aSize);
			Param.Direction = ParameterDirection.InputOutput;
			if (aValue != null && aValue.ToString().ToLower() == "null")
				Param.Value = null;
			else
				Param.Value = aValue;
		}
		
		/// <summary>
		/// Returns null when no parameter has that name. String values are trimmed, so a padded "AB
		/// " comes back as "AB".
		/// </summary>
		public override object GetParamValue(string aName)
		{
			int P = SQLCmd.Parameters.IndexOf(aName);
			if (P > -1)
			{
				OdbcParameter Param = SQLCmd.Parameters[P];
				if (Param.Value is string)
					return Param.Value.ToString().Trim(); // Remove memo char padding
				else
					return Param.Value;
			}
			return null;
		}
		
		/// <summary>
		/// Result depends on column count. With one column, it returns the first cell, or "" when
		/// there are no rows. With several columns, it returns the first row as an array, or null
		/// when there are no rows.
		/// </summary>
		public override object GetSingleSELECTResult(string aSQL)
		{
			Open();
			try
			{
				// Only the first table of the loaded DataSet is examined; any later result sets
				// are ignored.
				DataSet DS = this.LoadDataSet(aSQL);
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
		/// Sends the keyword on its own command between Open and Close; Commit and Rollback follow
		/// the same pattern with their own keyword.
		/// </summary>
		public override void BeginTran()
		{
			OdbcCommand Cmd = new OdbcCommand();
			Cmd.Connection = DBConn;
			Cmd.CommandType = CommandType.Text;
			Cmd.CommandText = "BEGIN TRAN";
			try
			{
				this.Open();
				Cmd.ExecuteNonQuery();
			}
			finally
			{
				Close();
			}
		}
		
		public override void Commit()
		{
			OdbcCommand Cmd = new OdbcCommand();
			Cmd.Connection = DBConn;
			Cmd.CommandType = CommandType.Text;
			Cmd.CommandText = "COMMIT";
			try
			{
				this.Open();
				Cmd.ExecuteNonQuery();
			}
			finally
			{
				Close();
			}
		}

		public override void Rollback()
		{
			OdbcCommand Cmd = new OdbcCommand();
			Cmd.Connection = DBConn;
			Cmd.CommandType = CommandType.Text;
			Cmd.CommandText = "ROLLBACK";
			try
			{
				this.Open();
				Cmd.ExecuteNonQuery();
			}
			finally
			{
				Close();
			}
		}
		
		/// <summary>
		/// The "Table" mapping stores the first result under aTableName, for example
		/// Tables["Orders"], so repeated calls can fill one DataSet under distinct names. Unlike
		/// LoadDataSet, it has no retry and passes errors through unwrapped.
		/// </summary>
		public override void FillDataSetWithSQL(DataSet aDataSet, string aTableName, string aSQL)
		{
			OdbcDataAdapter DA = new OdbcDataAdapter();
			DA.TableMappings.Add("Table", aTableName);
			
			Open();
			try
			{
				OdbcCommand Cmd = new OdbcCommand(aSQL, this.DBConnectionObj as OdbcConnection);
				Cmd.CommandType = CommandType.Text;
				DA.SelectCommand = Cmd;
				DA.Fill(aDataSet) ;
			}
			finally
			{
				Close();
			}
		}
		
		/// <summary>
		/// aKeyNames[0] and aKeyNames[1] list semicolon-separated parent and detail columns, paired
		/// by position. For example, "Order", "Line" and {"Id;Ver", "OrderId;OrderVer"} add a
		/// two-column relation named "Order2Line". Both tables must already be in the DataSet, and
		/// DataRelation throws if the two column counts differ.
		/// </summary>
		public override void SetRelationInDataSet(DataSet aDataSet, string aTableNameParent, string aTableNameDetail, string [] aKeyNames) 
		{
			string [] PKNames = aKeyNames[0].Split(';');
			string [] DetPKNames = aKeyNames[1].Split(';');

			DataColumn [] PKColumns = new DataColumn[PKNames.Length];
			DataColumn [] DetPKColumns = new DataColumn[DetPKNames.Length];
			for (int I = 0; I < PKNames.Length; I++)
				PKColumns[I] = aDataSet.Tables[aTableNameParent].Columns[PKNames[I]];
			for (int I = 0; I < DetPKNames.Length; I++)
				DetPKColumns[I] = aDataSet.Tables[aTableNameDetail].Columns[DetPKNames[I]];
			DataRelation DR = new DataRelation(aTableNameParent + "2" + aTableNameDetail, PKColumns, DetPKColumns);
			aDataSet.Relations.Add(DR);
		}
	}
}
