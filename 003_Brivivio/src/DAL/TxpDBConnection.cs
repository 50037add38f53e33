namespace Brivivio.DAL
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using Brivivio.BusinessMetaObjects;
	using Brivivio.Foundation;

	//***************************************
	// аКЛЯЯ : TxpDBConnection
	//***************************************
	public abstract class TxpDBConnection : IDisposable
	{
		protected object syncRoot;  
		protected string _Name;			//-> Name of the connection
		public string DBMS;

		protected TxpDBConnectionHolder _DBCxHolder;
		protected string _ConnString;
		protected int _OpenCount;

		protected TxpAppLogger AppLogger;


		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		// Gets or sets the connection string
		public abstract string ConnectionString
		{
			get;set;
		}

		public TxpDBConnectionHolder DBCxHolder
		{
			get { return _DBCxHolder; }
			set { _DBCxHolder = value; }
		}
		
		public abstract object DBConnectionObj
		{
			get;
		}

		/// <summary>
		/// ConnectionString is abstract. The derived setter runs before the derived constructor
		/// body, and before syncRoot exists, so it must not rely on either.
		/// </summary>
		public TxpDBConnection(string aConnStr)
		{
			this.ConnectionString = aConnStr;
			_OpenCount = 0;
			syncRoot = new Object();
		}

		/// <summary>
		/// Dispose clears the holder, so the finalizer running after an explicit Dispose does not
		/// decrement the holder a second time.
		/// </summary>
		~TxpDBConnection()
		{
			this.Dispose();
		}

		public virtual void SetAppLogger(TxpAppLogger aAppLogger)
		{
			this.AppLogger = aAppLogger;
		}

		// Opens the connection if it's closed.  
		// If it's already open, it increments an open counter.
		public virtual void Open()
		{
			// The lock keeps the count and the real open/close state in step across threads.
			lock (syncRoot) 
			{
				if (this._OpenCount == 0)
				{
					((IDbConnection)this.DBConnectionObj).Open();
				}
				this._OpenCount++;
			}
		}

		// Closes the connection if OpenCount reaches 0
		public virtual void Close()
		{
			lock (syncRoot) 
			{
				// Extra Close calls leave the count at zero instead of going negative.
				if (this._OpenCount > 0)
				{
					this._OpenCount--;
				}
				if (this._OpenCount == 0)
				{
					((IDbConnection)this.DBConnectionObj).Close();
				}
			}
		}

		public abstract void SetWorkDatabaseName(string DBName);

		public abstract DataSet LoadDataSet(string aSQL);

		public abstract void LoadDataSet(DataSet aDataSet, string aSQL);


		public abstract DataSet LoadDataSet(string aSQL, TxpAppLogger aAppLogger);

		public abstract void LoadDataSet(DataSet aDataSet, string aSQL, TxpAppLogger aAppLogger);

		public abstract TxpSQLBuilder GetSQLBuilder(string aUserID);

		public abstract int ExecSQL(string aSQL);

		public abstract int ExecSQL(string aSQL, int aTimeoutInSeconds);

		public abstract int ExecSQL();

		public abstract int ExecSP();

		public abstract int ExecSP(TxpAppLogger aAppLogger);

		public abstract int ExecScalar(string aSQL);

		public abstract void PrepareSPToExecute(string aSPName);

		public abstract void PrepareSQLToExecute(string aSQL);

		public abstract void SetSQLText(string aSQL);

		public abstract void AddParam(string aName, string aType, int aSize, object aValue);

		public abstract void AddParam(string aName, string aType, object aValue);

		public abstract void AddParam(TxpAttribute aAttr);

		public abstract void AddOutParam(string aName, string aType, int aSize);

		public abstract void AddOutParam(string aName, string aType);

		public abstract void AddOutParam(string aName, string aType, object aValue);

		public abstract void AddOutParam(string aName, string aType, int aSize, object aValue);

		public abstract void AddOutParam(TxpAttribute aAttr);

		public abstract object GetParamValue(string aName);

		public abstract object GetSingleSELECTResult(string sql);

		public abstract void BeginTran();

		public abstract void Commit();

		public abstract void Rollback();

		public abstract void FillDataSetWithSQL(DataSet aDataSet, string aTableName, string aSQL);

		public abstract void SetRelationInDataSet(DataSet aDataSet, 
			string aTableNameParent, 
			string aTableNameDetail, 
			string[] aKeyNames);

		// IDisposable
		public void Dispose()
		{
			if (_DBCxHolder != null)
			{
				_DBCxHolder.DecNoOfCli();
			}
			this._DBCxHolder = null;
		}
	}
}
