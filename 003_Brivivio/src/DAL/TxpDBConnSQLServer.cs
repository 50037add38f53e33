using System;
using System.Data;
using System.Data.SqlClient;

namespace Brivivio.DAL
{
	/// <summary>
	///   Class for connect with SQL Server
	/// </summary>
	public class TxpDBConnSQLServer : TxpDBConnection
	{
		protected SqlConnection DBConn ;
		protected SqlCommand SQLCmd ;
		protected SqlDataReader SQLDR ;

		protected string SQLForDataReader = String.Empty;

		public TxpDBConnSQLServer( string aConnStr ) : base( aConnStr )
		{
			DBMS = "SQLServer";
			SQLDR = null;
		}

		public override string ConnectionString
		{
			get{ return _ConnString; }
			set
			{ 
				_ConnString = value; 
				// The first assignment creates the connection, and later ones only swap its
				// string. This keeps the object the same for anyone holding DBConnectionObj or
				// locking on it.
				if (DBConn == null)
					DBConn = new SqlConnection(_ConnString);
				else
					DBConn.ConnectionString = _ConnString;
			}
		}

		public override object DBConnectionObj
		{
			get{ return DBConn; }
		}

		/// <summary>
		///   Mudar o database de trabalho de acordo com o nome fornecido.
		/// </summary>
		/// <param name="DBName">Nome do database (formato: "DBDev" || "DBName || .. ").</param>
		public override void SetWorkDatabaseName( string DBName )
		{
			DBName = DBName.Trim();
			if (DBConn.State == ConnectionState.Open)
				DBConn.Close();

			// _ConnString is used as a format string, and {0} is replaced by the database name.
			// The connection is closed first because ConnectionString can only be changed while it
			// is closed.
			DBConn.ConnectionString  = String.Format(_ConnString, DBName);
		}

		private String GetExceptionMsg( Exception aE, String aSQL )
		{
			String lRet = "Error on exec: \n"
				+ aSQL
				+ "\nMessage: "
				+ aE.Message;

			// When SQLForDataReader is set, its text is added to every error message as extra
			// context.
			if ( SQLForDataReader.Length > 0 )
			{
				lRet += "\n\nSQL for DataReader: \n\n" + SQLForDataReader;
			}
			
			return lRet;
		}

		/// <summary>
		/// Executa SQL no DB, e retorna DataSet preenchido. ExecPK: 2004-10-15.
		/// </summary>
		/// <param name="aSQL">Comando SQL que sera enviado ao Banco, e usado como parametro do DataReader.</param>
		/// <returns>DataSet (System.Data.DataSet) com DataTables e DataRows preenchidos de acordo com o comando aSQL enviado m Banco.</returns>
		public override DataSet LoadDataSet( string aSQL )
		{
			return this.LoadDataSet(aSQL, null);
		}

		public override void LoadDataSet( DataSet aDataSet, string aSQL)
		{
			this.LoadDataSet(aDataSet, aSQL, null);
		}

		public override DataSet LoadDataSet( string aSQL, Brivivio.Foundation.TxpAppLogger aAppLogger )
		{
			DataSet lRet = new DataSet();

			this.LoadDataSet(lRet, aSQL, aAppLogger);

			return lRet;
		}

		public override void LoadDataSet( DataSet aDataSet, string aSQL, Brivivio.Foundation.TxpAppLogger aAppLogger)
		{ 
			//
			// Comand SQL para ser utilizado para buscar os dados das entidades do campo etc...
			//
			SqlCommand lItmCmd = new SqlCommand(aSQL); 
			lItmCmd.Connection = DBConn;
			SqlDataAdapter lDataAdapter = new SqlDataAdapter(lItmCmd);

			this.Open();
			try
			{
				// The connection is opened once before the loop and closed once after it, so every
				// retry reuses the same open connection.
				while ( true )
				{
					try
					{
						lDataAdapter.Fill(aDataSet);
						break;
					}
					catch(Exception e)
					{
						// Matching on the message text is the only test for the reader-still-open
						// error. Any other failure is wrapped with the SQL text, and this one
						// loops with no limit and no delay until Fill succeeds.
						if ( e.Message.IndexOf("open DataReader associated with this") == -1 )
						{
							throw new Exception( this.GetExceptionMsg(e, aSQL), e );
						}
						else
						{
							if (aAppLogger != null)
								aAppLogger.LogInfo("DataReader Error, trying again. Excep:" + e.Message);
						}
					}
				}
			}
			finally
			{
				this.Close();
			}
		}

		public override TxpSQLBuilder GetSQLBuilder(string aSessionID)
		{ 
			return new TxpSQLBuilderSQLServer(null, aSessionID);
		}

		private void CreateSQLCommand( CommandType aCmdType, string aSQL )
		{
			SQLCmd = new SqlCommand();

			SQLCmd.Connection = DBConn;

			SQLCmd.CommandType = aCmdType;
			// Only text commands get the SET DATEFORMAT YMD prefix, so date literals such as
			// '2020-03-04' read as year-month-day. A stored procedure name cannot take a prefixed
			// statement.
			if ( aCmdType != CommandType.StoredProcedure )
				SQLCmd.CommandText = "SET DATEFORMAT YMD\n " + aSQL;
			else
				SQLCmd.CommandText = aSQL;
		}

		/// <summary>
		/// Executa o SQL mandado atraves de parametro, e retorna a qta de registros modificados, insertados, e exluidos.
		/// </summary>
		/// <param name="aSQL">O SQL digitado (string).</param>
		/// <returns>Retorna o numero de registros modifiados com o comando ExecSQL(aSQL).</returns>
		public override int ExecSQL( string aSQL )
		{
			// The default timeout is 60 seconds.
			return this.ExecSQL(aSQL, 60);
		}

		public override int ExecSQL( string aSQL, int aTimeoutInSeconds )
		{
			int lQtaReg = 0;

			SqlCommand lSQLCmd = new SqlCommand();
			lock ( DBConn )
			{
				try
				{
					lSQLCmd.Connection = DBConn;
					lSQLCmd.CommandType = CommandType.Text;
					
					lSQLCmd.CommandText =  "SET DATEFORMAT YMD\n" + aSQL;

					this.Open();

					try
					{
						lSQLCmd.CommandTimeout = aTimeoutInSeconds;

						lQtaReg = lSQLCmd.ExecuteNonQuery();
					}
					catch( Exception e)
					{
						throw new Exception( this.GetExceptionMsg(e, aSQL), e );
					}
				}
				finally
				{
					this.Close();
					lSQLCmd = null;
				}
			}

			return lQtaReg;
		}

		/// <summary>
		///   Executa o SQL no SQLCommand utilizado o comando SQLExec.
		/// </summary>
		/// <remarks>Antes de usar este comando, utilize o SetSQLText para designar o SQL que sera executado.</remarks>
		/// <returns>Retorna o numero de linhas afetadas pelo comando</returns>
		public override int ExecSQL()
		{
			int lQtaReg = 0;

			this.Open();

			lock (SQLCmd.Connection)
			{ 
				try
				{
					// Text prepared through CreateSQLCommand already starts with the prefix. Text
					// set with SetSQLText may not, so a separate empty ExecSQL sends the date
					// format first.
					if ( ! SQLCmd.CommandText.StartsWith("SET DATEFORMAT YMD") )
						this.ExecSQL("");

					lQtaReg = SQLCmd.ExecuteNonQuery();
				}
				catch(Exception e)
				{
					throw new Exception( this.GetExceptionMsg(e, SQLCmd.CommandText), e );
				}
				finally
				{
					this.Close();
				}
			}

			return lQtaReg;
		}

		/// <summary>
		///   Executa o ExecSQL do SQLCommand utilizado o comando ExecSQL e busca o primeiro valor de retorno.
		/// </summary>
		/// <param name="aSQL">SQL a ser exxecutado, retornando o valor</param>
		/// <returns>Retorna o primeiro valor de retorno (Integer)</returns>
		public override int ExecScalar( String aSQL )
		{
			object lRet = null;

			this.Open();

			try
			{
				this.CreateSQLCommand( CommandType.Text, aSQL );
					
				lock (DBConn)
				{ 
					try
					{
						lRet = SQLCmd.ExecuteScalar();
					}
					catch(Exception e)
					{
						throw new Exception( this.GetExceptionMsg(e, aSQL), e );
					}
				}
			}
			finally
			{
				this.Close();
			}

			// A NULL result or no rows gives 0. Any other value goes through its text into
			// int.Parse, so a decimal or non-numeric result throws.
			if ( lRet == DBNull.Value || lRet == null )
				return 0;
			else
				return int.Parse( lRet.ToString() );
		}

		/// <summary>
		/// Executa o Stored Procedure preparado com PrepareSPToExecute,
		/// e retorna o numero de registros processados.
		/// ExecPK : 2004-10-15
		/// </summary>
		/// <returns>Retorna o numero de registros modificados pela Stored Procedure.</returns>
		public override int ExecSP()
		{
			return ExecSP(null);
		}

		public override int ExecSP( Brivivio.Foundation.TxpAppLogger aAppLogger )
		{
			int lQtaReg = 0;

			this.Open();
			try
			{
				while (true)
				{
					try
					{
						// The blank ExecSQL opens and closes its own command, which sends SET
						// DATEFORMAT YMD before the stored procedure. SQLCmd itself carries no
						// prefix when it has CommandType.StoredProcedure.
						this.ExecSQL(" ");// Forca um comando de SET DATEFORMAT na classe SqlDataExec.
						
						lock (DBConn)
							lQtaReg = SQLCmd.ExecuteNonQuery();
						
						break;
					}
					catch( Exception e )
					{
						// Same retry rule as LoadDataSet: the open-reader error repeats the whole
						// step, including the DATEFORMAT call. Every other error ends the loop
						// with a wrapped exception.
						if ( e.Message.IndexOf("open DataReader associated with this") == -1 )
						{
							throw new Exception( this.GetExceptionMsg(e, SQLCmd.CommandText), e );
						}
						else
						{
							if (aAppLogger != null)
								aAppLogger.LogInfo("DataReader Error, trying again. Excep:" + e.Message);
						}
					}
				};
			}
			finally
			{
				this.Close();
			}

			return lQtaReg;
		}

		public override void PrepareSPToExecute( string aSPName )
		{
			CreateSQLCommand( CommandType.StoredProcedure, aSPName );
		}

		public override void PrepareSQLToExecute( string aSQL )
		{
			CreateSQLCommand( CommandType.Text, aSQL );
		}

		public override void SetSQLText( string aSQL )
		{
			SQLCmd.CommandText = aSQL;
		}

		private SqlDbType GetSqlDbType( string aType )
		{
			aType = aType.ToLower();
			if ( aType == "int")
				return SqlDbType.Int;
			if ( aType == "char")
				return SqlDbType.Char;
			if ( aType == "varchar")
				return SqlDbType.VarChar;
			if ( aType == "string")
				return SqlDbType.VarChar;
			if ( aType == "datetime")
				return SqlDbType.DateTime;
			if ( aType == "float")
				return SqlDbType.Float;
			if ( aType == "double")
				return SqlDbType.Float;
			if ( aType == "text")
				return SqlDbType.Text;
			if ( aType == "bigint")
				return SqlDbType.BigInt;
			if ( aType == "money")
				return SqlDbType.Money;
			if ( aType == "date")
				return SqlDbType.DateTime;
			if ( aType == "time")
				return SqlDbType.DateTime;
			// The names compare without case. Any name not listed, including an unknown one, maps
			// to Int. "date" and "time" map to DateTime.
			return SqlDbType.Int;
		}


		/// <summary>
		///   Adiciona um parametro em um Comando SQL antes de chamar uma Stored Procedure.
		/// </summary>
		/// <param name="aName">Nome do campo/parametro.</param>
		/// <param name="aType">Tipo do parametro.</param>
		/// <param name="aSize">Tamanho do parametro (caso seja uma string).</param>
		/// <param name="aValue">Valor do parametro passado.</param>
		public override void AddParam( string aName, string aType, int aSize, object aValue )
		{
			// "@" is prefixed here and in GetParamValue, so callers pass bare names. A size of 0
			// leaves the length to the provider.
			SqlParameter lParam = SQLCmd.Parameters.Add( "@"+ aName, GetSqlDbType( aType ), aSize);
			lParam.Direction = ParameterDirection.Input;
			lParam.IsNullable = true;
			// Null, or any value whose text is "null", leaves Value unset, so the procedure gets
			// its default or NULL. A DateTime is sent as text so it follows the session date
			// format, for example 2020-03-04 15:06:07.
			if ( aValue != null && aValue.ToString() != "null")
			{
				if (aValue is DateTime)
				{
					lParam.SqlDbType = SqlDbType.VarChar;
					lParam.Size = 30;
					lParam.Value = ((DateTime)aValue).ToString("yyyy-MM-dd HH:mm:ss");
				}
				else
					lParam.Value = aValue;
			}
		}

		public override void AddParam( string aName, string aType, object aValue )
		{
			this.AddParam( aName, aType, 0, aValue );
		}

		public override void AddOutParam( string aName, string aType, int aSize )
		{
			this.AddOutParam( aName, aType, aSize, null );
		}

		public override void AddOutParam( string aName, string aType )
		{
			this.AddOutParam( aName, aType, 0 );
		}

		public override void AddOutParam( string aName, string aType, object aValue )
		{
			this.AddOutParam( aName, aType, 0, aValue );
		}

		/// <summary>
		///   Adiciona um parametro em um Comando SQL antes de chamar uma Stored Procedure, a partir de um atributo.
		/// </summary>
		/// <param name="aAttr">Atributo com nome, tipo, tamanho e valor do parametro.</param>
		public override void AddParam(Brivivio.BusinessMetaObjects.TxpAttribute aAttr)
		{
			AddParam(aAttr.FieldName, aAttr.DBTypeAsStr, aAttr.Size, aAttr.GetValue4Insert());
		}

		public override void AddOutParam(Brivivio.BusinessMetaObjects.TxpAttribute aAttr) 
		{
			AddOutParam(aAttr.FieldName, aAttr.DBTypeAsStr, aAttr.Size);
		}

		/// <summary>
		///   Adiciona um parametro em um Comando SQL antes de chamar uma Stored Procedure de outputs.
		/// </summary>
		/// <param name="aName">Nome do campo/parametro.</param>
		/// <param name="aType">Tipo do parametro.</param>
		/// <param name="aSize">Tamanho do parametro (caso seja uma string).</param>
		/// <param name="aValue">Valor inicial do parametro.</param>
		public override void AddOutParam( string aName, string aType, int aSize, object aValue )
		{
			SqlParameter lParam = SQLCmd.Parameters.Add( "@"+ aName, GetSqlDbType( aType ), aSize);
			lParam.Direction= ParameterDirection.Output;
			// Unlike AddParam, this text check ignores case, so "NULL" also clears the value.
			if (aValue != null && aValue.ToString().ToLower() == "null")
				lParam.Value = null;
			else
				lParam.Value = aValue;
		}

		/// <summary>
		/// Obtem o valor do parametro desejado.
		/// </summary>
		/// <param name="aName">Nome do campo/parametro.</param>
		/// <returns>Valor do parametro</returns>
		public override object GetParamValue( string aName )
		{
			// Returns null when no parameter has this name, which callers cannot tell apart from a
			// null value.
			int lIx = SQLCmd.Parameters.IndexOf( "@"+ aName );

			if (lIx > -1)
			{
				SqlParameter lP = SQLCmd.Parameters[ lIx ];
				// String outputs are trimmed, which removes the padding from fixed-length char
				// parameters.
				if ( lP.Value is string )
					return lP.Value.ToString().Trim();
				return lP.Value;
			}

			return null;
		}

		public override object GetSingleSELECTResult( string aSQL )
		{
			Open();
			try
			{
				DataSet lDS = this.LoadDataSet(aSQL);

				// A single column gives its first cell, or "" when there are no rows. Several
				// columns give the first row as an object array, or null when there are no rows.
				if (lDS.Tables[0].Columns.Count == 1)
				{
					if (lDS.Tables[0].Rows.Count != 0)
						return lDS.Tables[0].Rows[0][0];
					else
						return "";
				}
				else
				{
					if (lDS.Tables[0].Rows.Count == 0)
						return null;

					object[] result = new object[lDS.Tables[0].Columns.Count];

					for (int i = 0 ; i < lDS.Tables[0].Columns.Count ; i++)
						result[i] = lDS.Tables[0].Rows[0][i];

					return result;
				}
			}
			finally
			{
				Close();
			}
		}

		/// <summary>
		///   Inicia uma transacao SQL (BEGIN TRAN).
		/// </summary>
		public override void BeginTran()
		{
			// The transaction commands each open and close the connection themselves. For the
			// transaction to span later commands, the base Open and Close must keep the same
			// session between them.
			SqlCommand lSQLCmd = new SqlCommand();
			lSQLCmd.Connection = DBConn;
			lSQLCmd.CommandType = CommandType.Text;
			lSQLCmd.CommandText = "BEGIN TRAN";

			try
			{
				Open();
				lSQLCmd.ExecuteNonQuery();
			}
			finally
			{
				lSQLCmd = null;
				Close();
			}
		}

		/// <summary>
		///   Encerra uma transacao SQL (COMMIT).
		/// </summary>
		public override void Commit()
		{
			SqlCommand lSQLCmd = new SqlCommand();
			lSQLCmd.Connection = DBConn;
			lSQLCmd.CommandType = CommandType.Text;
			lSQLCmd.CommandText = "COMMIT";

			try
			{
				Open();
				lSQLCmd.ExecuteNonQuery();
			}
			finally
			{
				lSQLCmd = null;
				Close();
			}
		}

		/// <summary>
		///   Cancela uma transacao SQL (ROLLBACK).
		/// </summary>
		public override void Rollback()
		{
			SqlCommand lSQLCmd = new SqlCommand();
			lSQLCmd.Connection = DBConn;
			lSQLCmd.CommandType = CommandType.Text;
			lSQLCmd.CommandText = "ROLLBACK";

			try
			{
				Open();
				lSQLCmd.ExecuteNonQuery();
			}
			finally
			{
				lSQLCmd = null;
				Close();
			}
		}

		public override void FillDataSetWithSQL( DataSet aDataSet, String aTableName, string aSQL )
		{
			SqlDataAdapter lDA = new SqlDataAdapter();
			// "Table" is the adapter's default name for the first result set, so the rows land in
			// aTableName.
			lDA.TableMappings.Add("Table", aTableName);
			
			Open();
			try
			{
				SqlCommand lSQL = new SqlCommand(aSQL, this.DBConnectionObj as SqlConnection);
				lSQL.CommandType = CommandType.Text;
				lDA.SelectCommand = lSQL;
				lDA.Fill(aDataSet);
			}
			finally
			{
				Close();
			}
		}

		/// <summary>
		///   Cria um DataRelation em um DataSet
		/// </summary>
		/// <param name="aDataSet">DataSet onde deve ser criado o relacionamento.</param>
		/// <param name="aTableNameParent">Nome da tabela pai.</param>
		/// <param name="aTableNameDetail">Nome da tabela filha.</param>
		/// <param name="aKeyNames">Array de string que contem o nome das colunas que formam a chave e seu relacionamento.</param>
		public override void SetRelationInDataSet( DataSet aDataSet, string aTableNameParent, string aTableNameDetail, string[] aKeyNames)
		{	
			// aKeyNames[0] holds the parent columns and aKeyNames[1] the detail columns, each
			// joined by ';', for example "A;B". Both lists must have the same length.
			string[] aKeyNamesParent = aKeyNames[0].Split(';');
			string[] aKeyNamesDetail = aKeyNames[1].Split(';');

			DataColumn[] lKeyNamesParent = new DataColumn[ aKeyNamesParent.Length ];
			DataColumn[] lKeyNamesDetail = new DataColumn[ aKeyNamesDetail.Length ];

			for (int i = 0 ; i < aKeyNamesParent.Length ; i++)
				lKeyNamesParent[ i ] = aDataSet.Tables[aTableNameParent].Columns[ aKeyNamesParent[i] ];

			for (int i = 0 ; i < aKeyNamesDetail.Length ; i++)
				lKeyNamesDetail[ i ] = aDataSet.Tables[ aTableNameDetail ].Columns[ aKeyNamesDetail[i] ];

			// The relation is named Parent + "2" + Detail, so adding the same pair twice clashes
			// on the name.
			DataRelation lDR = new DataRelation( aTableNameParent + "2" + aTableNameDetail, lKeyNamesParent, lKeyNamesDetail );
			
			aDataSet.Relations.Add( lDR );
		}

	}

}
